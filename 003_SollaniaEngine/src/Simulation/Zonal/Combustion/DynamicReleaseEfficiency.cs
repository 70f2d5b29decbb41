/*
 * Immutable value types hold the release-efficiency state and results for a two-fuel combustion
 * step, with one base fuel and one assist fuel. A per-fuel result checks its efficiencies and
 * chemical power, then derives released and unreleased power from them. The combined result pairs
 * one base-fuel result with one assist-fuel result and checks that each slot holds the matching
 * fuel identity. From the pair it derives totals, power-weighted efficiencies and a single
 * dominant limiting factor. StateAfter on each result keeps only the fuel identity and dynamic
 * efficiency, giving the state value the result leaves behind.
 */
using System;
using System.Text;
using Sollania.Contracts.Thermal;

namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Per-fuel state that carries only the fuel identity and its current dynamic release efficiency.
/// </summary>
internal readonly record struct FuelDynamicReleaseEfficiencyState : IEquatable<FuelDynamicReleaseEfficiencyState>
{
    public FuelDynamicReleaseEfficiencyState(
        CombustionFuelId fuelId,
        double dynamicReleaseEfficiency)
    {
        // Both checks run before any property is set, so this constructor never yields an instance
        // with an unsupported fuel or an out-of-range efficiency.
        RequireSupportedFuelId(fuelId);
        RequireEfficiency(dynamicReleaseEfficiency, nameof(dynamicReleaseEfficiency));
        FuelId = fuelId;
        DynamicReleaseEfficiency = dynamicReleaseEfficiency;
    }

    public CombustionFuelId FuelId { get; }

    public double DynamicReleaseEfficiency { get; }

    private static void RequireSupportedFuelId(CombustionFuelId fuelId)
    {
        // The condition is true only when the value is neither BaseFuel nor AssistFuel, so an
        // undeclared number cast to the enum is also rejected.
        if (fuelId is not CombustionFuelId.BaseFuel and not CombustionFuelId.AssistFuel)
            throw new ArgumentOutOfRangeException(
                nameof(fuelId),
                fuelId,
                "Unsupported combustion fuel identity.");
    }

    private static void RequireEfficiency(double value, string parameterName)
    {
        // NaN fails IsFinite and is rejected here, even though NaN < 0 and NaN > 1 are both false.
        // The bounds are inclusive: 0 and 1.0 pass, but 1.0000001 throws.
        if (!double.IsFinite(value) || value < 0d || value > 1d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Release efficiency must be finite and between zero and one inclusive.");
        }
    }

    /// <summary>
    /// Gives text such as "FuelDynamicReleaseEfficiencyState { FuelId = BaseFuel,
    /// DynamicReleaseEfficiency = 0.8 }". PrintMembers always returns true, so the space before the
    /// closing brace is always written.
    /// </summary>
    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("FuelDynamicReleaseEfficiencyState");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("FuelId = ");
        builder.Append(FuelId);
        builder.Append(", DynamicReleaseEfficiency = ");
        // Append(double) formats with the current culture, so the decimal separator in the output
        // depends on the thread culture.
        builder.Append(DynamicReleaseEfficiency);
        return true;
    }
}

/// <summary>
/// Per-fuel outcome holding the nominal, target and dynamic efficiencies, the chemical power, and
/// which factor limited release most.
/// </summary>
internal readonly record struct FuelDynamicReleaseEfficiencyResult
    : IEquatable<FuelDynamicReleaseEfficiencyResult>
{
    public FuelDynamicReleaseEfficiencyResult(
        CombustionFuelId fuelId,
        double nominalReleaseEfficiency,
        double targetReleaseEfficiency,
        double dynamicReleaseEfficiency,
        double chemicalPowerKw,
        ReleaseEfficiencyLimitingFactor dominantLimitingFactor)
    {
        RequireSupportedFuelId(fuelId);
        RequireEfficiency(nominalReleaseEfficiency, nameof(nominalReleaseEfficiency));
        RequireEfficiency(targetReleaseEfficiency, nameof(targetReleaseEfficiency));
        RequireEfficiency(dynamicReleaseEfficiency, nameof(dynamicReleaseEfficiency));
        // Zero chemical power is allowed and gives zero released and zero unreleased power.
        RequireNonNegativeFinite(chemicalPowerKw, nameof(chemicalPowerKw));
        // Enum.IsDefined rejects any numeric value cast to the enum that has no declared member.
        if (!Enum.IsDefined(dominantLimitingFactor))
        {
            throw new ArgumentOutOfRangeException(
                nameof(dominantLimitingFactor),
                dominantLimitingFactor,
                "Unsupported release-efficiency limiting factor.");
        }

        FuelId = fuelId;
        NominalReleaseEfficiency = nominalReleaseEfficiency;
        TargetReleaseEfficiency = targetReleaseEfficiency;
        DynamicReleaseEfficiency = dynamicReleaseEfficiency;
        ChemicalPowerKw = chemicalPowerKw;
        // Derived once here and not stored from the caller. For example, efficiency 0.75 on 40 kW
        // gives 30 kW released and 10 kW unreleased. Because the efficiency lies in [0, 1],
        // released power stays between zero and the chemical power.
        ReleasedPowerKw = dynamicReleaseEfficiency * chemicalPowerKw;
        UnreleasedPowerKw = chemicalPowerKw - ReleasedPowerKw;
        DominantLimitingFactor = dominantLimitingFactor;
    }

    public CombustionFuelId FuelId { get; }

    public double NominalReleaseEfficiency { get; }

    public double TargetReleaseEfficiency { get; }

    public double DynamicReleaseEfficiency { get; }

    public double ChemicalPowerKw { get; }

    public double ReleasedPowerKw { get; }

    public double UnreleasedPowerKw { get; }

    public ReleaseEfficiencyLimitingFactor DominantLimitingFactor { get; }

    /// <summary>
    /// Drops the nominal and target efficiencies and both power figures. The state constructor
    /// checks the same things this constructor already checked, so building the state here does not
    /// throw.
    /// </summary>
    public FuelDynamicReleaseEfficiencyState StateAfter =>
        new(FuelId, DynamicReleaseEfficiency);

    /// <summary>
    /// These helpers repeat the checks in the state type; that sameness is what lets StateAfter be
    /// built without failing.
    /// </summary>
    private static void RequireSupportedFuelId(CombustionFuelId fuelId)
    {
        if (fuelId is not CombustionFuelId.BaseFuel and not CombustionFuelId.AssistFuel)
            throw new ArgumentOutOfRangeException(
                nameof(fuelId),
                fuelId,
                "Unsupported combustion fuel identity.");
    }

    private static void RequireEfficiency(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d || value > 1d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Release efficiency must be finite and between zero and one inclusive.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Power must be finite and non-negative.");
        }
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("FuelDynamicReleaseEfficiencyResult");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("FuelId = ");
        builder.Append(FuelId);
        builder.Append(", NominalReleaseEfficiency = ");
        builder.Append(NominalReleaseEfficiency);
        builder.Append(", TargetReleaseEfficiency = ");
        builder.Append(TargetReleaseEfficiency);
        builder.Append(", DynamicReleaseEfficiency = ");
        builder.Append(DynamicReleaseEfficiency);
        builder.Append(", ChemicalPowerKw = ");
        builder.Append(ChemicalPowerKw);
        builder.Append(", ReleasedPowerKw = ");
        builder.Append(ReleasedPowerKw);
        builder.Append(", UnreleasedPowerKw = ");
        builder.Append(UnreleasedPowerKw);
        builder.Append(", DominantLimitingFactor = ");
        builder.Append(DominantLimitingFactor);
        builder.Append(", StateAfter = ");
        // The nested state prints through its own ToString, so this output contains a second
        // braced block.
        builder.Append(StateAfter);
        return true;
    }
}

/// <summary>
/// Combined state for both fuels; each slot must hold the state of its own fuel identity.
/// </summary>
internal readonly record struct DynamicReleaseEfficiencyState : IEquatable<DynamicReleaseEfficiencyState>
{
    public DynamicReleaseEfficiencyState(
        FuelDynamicReleaseEfficiencyState baseFuel,
        FuelDynamicReleaseEfficiencyState assistFuel)
    {
        // Passing the two states in swapped order throws ArgumentException and not
        // ArgumentOutOfRangeException.
        if (baseFuel.FuelId != CombustionFuelId.BaseFuel)
            throw new ArgumentException("Base-fuel state identity is invalid.", nameof(baseFuel));
        if (assistFuel.FuelId != CombustionFuelId.AssistFuel)
            throw new ArgumentException("Assist-fuel state identity is invalid.", nameof(assistFuel));
        BaseFuel = baseFuel;
        AssistFuel = assistFuel;
    }

    public FuelDynamicReleaseEfficiencyState BaseFuel { get; }

    public FuelDynamicReleaseEfficiencyState AssistFuel { get; }

    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("DynamicReleaseEfficiencyState");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("BaseFuel = ");
        builder.Append(BaseFuel);
        builder.Append(", AssistFuel = ");
        builder.Append(AssistFuel);
        return true;
    }
}

/// <summary>
/// Combined outcome for both fuels; its totals are computed again from the two per-fuel results on
/// each access.
/// </summary>
internal readonly record struct DynamicReleaseEfficiencyResult
    : IEquatable<DynamicReleaseEfficiencyResult>
{
    public DynamicReleaseEfficiencyResult(
        FuelDynamicReleaseEfficiencyResult baseFuel,
        FuelDynamicReleaseEfficiencyResult assistFuel,
        double confirmedThermalReadinessTemperatureKelvin)
    {
        if (baseFuel.FuelId != CombustionFuelId.BaseFuel)
            throw new ArgumentException("Base-fuel result identity is invalid.", nameof(baseFuel));
        if (assistFuel.FuelId != CombustionFuelId.AssistFuel)
            throw new ArgumentException("Assist-fuel result identity is invalid.", nameof(assistFuel));
        // The temperature must be finite and above zero, so 0 K is rejected. It is stored here but
        // no derived total in this type uses it.
        if (!double.IsFinite(confirmedThermalReadinessTemperatureKelvin) ||
            confirmedThermalReadinessTemperatureKelvin <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(confirmedThermalReadinessTemperatureKelvin),
                confirmedThermalReadinessTemperatureKelvin,
                "Confirmed thermal-readiness temperature must be finite and greater than zero.");
        }

        BaseFuel = baseFuel;
        AssistFuel = assistFuel;
        ConfirmedThermalReadinessTemperatureKelvin =
            confirmedThermalReadinessTemperatureKelvin;
    }

    public FuelDynamicReleaseEfficiencyResult BaseFuel { get; }

    public FuelDynamicReleaseEfficiencyResult AssistFuel { get; }

    public double ConfirmedThermalReadinessTemperatureKelvin { get; }

    public double TotalChemicalPowerKw =>
        BaseFuel.ChemicalPowerKw + AssistFuel.ChemicalPowerKw;

    public double TotalReleasedPowerKw =>
        BaseFuel.ReleasedPowerKw + AssistFuel.ReleasedPowerKw;

    /// <summary>
    /// Equals the sum of the two per-fuel unreleased powers and is non-negative within
    /// floating-point rounding.
    /// </summary>
    public double TotalUnreleasedPowerKw => TotalChemicalPowerKw - TotalReleasedPowerKw;

    /// <summary>
    /// Null when both chemical powers are zero, not a division by zero.
    /// </summary>
    public double? TotalNominalReleaseEfficiency =>
        WeightedEfficiency(
            BaseFuel.NominalReleaseEfficiency,
            AssistFuel.NominalReleaseEfficiency);

    public double? TotalTargetReleaseEfficiency =>
        WeightedEfficiency(
            BaseFuel.TargetReleaseEfficiency,
            AssistFuel.TargetReleaseEfficiency);

    /// <summary>
    /// Division of total released by total chemical power gives the power-weighted dynamic
    /// efficiency, because each released power is its efficiency times its chemical power. For
    /// example, base 0.9 at 60 kW and assist 0.5 at 40 kW give 54 + 20 = 74 kW released, so the
    /// total is 0.74.
    /// </summary>
    public double? TotalDynamicReleaseEfficiency =>
        TotalChemicalPowerKw > 0d
            ? TotalReleasedPowerKw / TotalChemicalPowerKw
            : null;

    public ReleaseEfficiencyLimitingFactor TotalDominantLimitingFactor
    {
        get
        {
            // The deficit is the shortfall of target below nominal, clamped at zero and scaled by
            // chemical power. For example, nominal 0.95 and target 0.85 at 60 kW give 6 kW.
            double baseDeficit = BaseFuel.ChemicalPowerKw *
                Math.Max(
                    0d,
                    BaseFuel.NominalReleaseEfficiency -
                    BaseFuel.TargetReleaseEfficiency);
            double assistDeficit = AssistFuel.ChemicalPowerKw *
                Math.Max(
                    0d,
                    AssistFuel.NominalReleaseEfficiency -
                    AssistFuel.TargetReleaseEfficiency);
            // Math.Max returns exactly 0 when there is no shortfall, so the exact comparison is
            // sound. The result is None when neither fuel has power or neither target falls below
            // its nominal.
            if (baseDeficit == 0d && assistDeficit == 0d)
                return ReleaseEfficiencyLimitingFactor.None;

            // A tie goes to the base fuel. The choice follows the nominal-target gap weighted by
            // power, not the dynamic efficiency.
            return baseDeficit >= assistDeficit
                ? BaseFuel.DominantLimitingFactor
                : AssistFuel.DominantLimitingFactor;
        }
    }

    public DynamicReleaseEfficiencyState StateAfter =>
        new(BaseFuel.StateAfter, AssistFuel.StateAfter);

    private double? WeightedEfficiency(double baseEfficiency, double assistEfficiency)
    {
        // Powers are non-negative, so a total at or below zero means both fuels have zero power.
        if (TotalChemicalPowerKw <= 0d)
            return null;

        // For example, base 0.95 at 60 kW and assist 0.8 at 40 kW give (57 + 32) / 100 = 0.89.
        return (BaseFuel.ChemicalPowerKw * baseEfficiency +
                AssistFuel.ChemicalPowerKw * assistEfficiency) /
            TotalChemicalPowerKw;
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("DynamicReleaseEfficiencyResult");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("BaseFuel = ");
        builder.Append(BaseFuel);
        builder.Append(", AssistFuel = ");
        builder.Append(AssistFuel);
        builder.Append(", ConfirmedThermalReadinessTemperatureKelvin = ");
        builder.Append(ConfirmedThermalReadinessTemperatureKelvin);
        builder.Append(", TotalChemicalPowerKw = ");
        builder.Append(TotalChemicalPowerKw);
        builder.Append(", TotalReleasedPowerKw = ");
        builder.Append(TotalReleasedPowerKw);
        builder.Append(", TotalUnreleasedPowerKw = ");
        builder.Append(TotalUnreleasedPowerKw);
        builder.Append(", TotalNominalReleaseEfficiency = ");
        // A null total goes through Append(object) and writes nothing, so the text after the
        // equals sign is empty.
        builder.Append(TotalNominalReleaseEfficiency);
        builder.Append(", TotalTargetReleaseEfficiency = ");
        builder.Append(TotalTargetReleaseEfficiency);
        builder.Append(", TotalDynamicReleaseEfficiency = ");
        builder.Append(TotalDynamicReleaseEfficiency);
        builder.Append(", TotalDominantLimitingFactor = ");
        // Reading this property recomputes both deficits, just as a direct read does.
        builder.Append(TotalDominantLimitingFactor);
        builder.Append(", StateAfter = ");
        builder.Append(StateAfter);
        return true;
    }
}
