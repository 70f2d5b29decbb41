/*
 * Validates and holds the mass fractions of five flue-gas species plus entrained ash, rejecting
 * any set that is not finite, within 0 to 1, summing to one within MassFractionSumTolerance, and
 * leaving some gas. FromSpeciesMasses turns raw masses into fractions by dividing by their sum,
 * then passes them through the same constructor checks. The constructor stores the measured sum
 * and the derived gas share next to the six inputs, so callers such as HotGasStream can split a
 * flow into gas and ash without re-adding fractions.
 */
namespace Sollania.Engine.Simulation.Zonal.Streams;

/// <summary>
/// Immutable mass composition of a boiler flue gas. The five gaseous
/// species and entrained ash have explicit, independently inspectable mass
/// fractions. Their total must equal one within the declared tolerance; the
/// gaseous fraction is derived rather than stored as a second copy of
/// the composition.
/// </summary>
public sealed record GasComposition
{
    /// <summary>
    /// Serves both as the allowed gap between the sum and one and as the smallest gaseous share
    /// accepted.
    /// </summary>
    public const double MassFractionSumTolerance = 1e-9;

    public GasComposition(
        double carbonDioxideMassFraction,
        double waterVaporMassFraction,
        double nitrogenMassFraction,
        double oxygenMassFraction,
        double sulfurDioxideMassFraction,
        double entrainedAshMassFraction)
    {
        // Each fraction is range-checked on its own first, so a negative value cannot hide inside
        // a sum that still reaches one.
        ValidateMassFraction(carbonDioxideMassFraction, nameof(carbonDioxideMassFraction));
        ValidateMassFraction(waterVaporMassFraction, nameof(waterVaporMassFraction));
        ValidateMassFraction(nitrogenMassFraction, nameof(nitrogenMassFraction));
        ValidateMassFraction(oxygenMassFraction, nameof(oxygenMassFraction));
        ValidateMassFraction(sulfurDioxideMassFraction, nameof(sulfurDioxideMassFraction));
        ValidateMassFraction(entrainedAshMassFraction, nameof(entrainedAshMassFraction));

        var total =
            carbonDioxideMassFraction + waterVaporMassFraction + nitrogenMassFraction +
            oxygenMassFraction + sulfurDioxideMassFraction + entrainedAshMassFraction;
        // The error names the carbon dioxide parameter even though the whole sum is at fault; a
        // non-finite total is rejected explicitly.
        if (!double.IsFinite(total) ||
            Math.Abs(total - 1.0) > MassFractionSumTolerance)
            throw new ArgumentException(
                $"Gas composition mass fractions must sum to 1 within {MassFractionSumTolerance:G}.",
                nameof(carbonDioxideMassFraction));

        // For example, fractions 0.2, 0.1, 0.6, 0.05, 0 and 0.05 give gasTotal 0.95; a pure-ash
        // set (ash 1) gives 0 and throws below.
        var gasTotal = total - entrainedAshMassFraction;
        if (gasTotal <= MassFractionSumTolerance)
            throw new ArgumentException(
                "Gas composition must contain a positive gaseous mass fraction.",
                nameof(entrainedAshMassFraction));

        CarbonDioxideMassFraction = carbonDioxideMassFraction;
        WaterVaporMassFraction = waterVaporMassFraction;
        NitrogenMassFraction = nitrogenMassFraction;
        OxygenMassFraction = oxygenMassFraction;
        SulfurDioxideMassFraction = sulfurDioxideMassFraction;
        EntrainedAshMassFraction = entrainedAshMassFraction;
        // Keeps the actual sum, which may differ from exactly 1 by up to the tolerance.
        TotalMassFraction = total;
        GasMassFraction = gasTotal;
    }

    public double CarbonDioxideMassFraction { get; }
    public double WaterVaporMassFraction { get; }
    public double NitrogenMassFraction { get; }
    public double OxygenMassFraction { get; }
    public double SulfurDioxideMassFraction { get; }
    public double EntrainedAshMassFraction { get; }
    public double TotalMassFraction { get; }
    public double GasMassFraction { get; }

    /// <summary>
    /// Construct a composition from six explicit species/ash mass rates. The
    /// rates may use any single unit as long as all values share that
    /// unit; the composition stores only normalized mass fractions.
    /// </summary>
    public static GasComposition FromSpeciesMasses(
        double carbonDioxideMass,
        double waterVaporMass,
        double nitrogenMass,
        double oxygenMass,
        double sulfurDioxideMass,
        double entrainedAshMass)
    {
        // Masses have no upper bound, only finiteness and a floor of zero.
        ValidateSpeciesMass(carbonDioxideMass, nameof(carbonDioxideMass));
        ValidateSpeciesMass(waterVaporMass, nameof(waterVaporMass));
        ValidateSpeciesMass(nitrogenMass, nameof(nitrogenMass));
        ValidateSpeciesMass(oxygenMass, nameof(oxygenMass));
        ValidateSpeciesMass(sulfurDioxideMass, nameof(sulfurDioxideMass));
        ValidateSpeciesMass(entrainedAshMass, nameof(entrainedAshMass));

        var total = carbonDioxideMass + waterVaporMass + nitrogenMass +
            oxygenMass + sulfurDioxideMass + entrainedAshMass;
        // Individually finite masses can still overflow to an infinite sum, and an all-zero sum
        // would make every division below undefined.
        if (!double.IsFinite(total) || total <= 0d)
            throw new ArgumentOutOfRangeException(
                nameof(carbonDioxideMass),
                total,
                "The sum of species masses must be finite and greater than zero.");

        // Masses 2, 1, 6, 0.5, 0 and 0.5 sum to 10 and become 0.2, 0.1, 0.6, 0.05, 0 and 0.05; the
        // constructor then re-applies every check, so all-ash masses still throw.
        return new GasComposition(
            carbonDioxideMass / total,
            waterVaporMass / total,
            nitrogenMass / total,
            oxygenMass / total,
            sulfurDioxideMass / total,
            entrainedAshMass / total);
    }

    /// <summary>
    /// Used only by the constructor.
    /// </summary>
    private static void ValidateMassFraction(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0 || value > 1.0)
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Mass fraction must be finite and between 0 and 1.");
    }

    /// <summary>
    /// Used only by FromSpeciesMasses, before normalization.
    /// </summary>
    private static void ValidateSpeciesMass(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0)
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Species mass must be finite and non-negative.");
    }
}
