namespace Sollania.Engine.Simulation.Zonal.Streams;

/// <summary>
/// Immutable steady hot-gas stream. <see cref="MassFlowKgPerSecond"/> is absolute
/// and therefore includes all entrained solids. A stream whose mass flow is at or
/// below the inactive threshold is normalized to zero flow at the enthalpy
/// reference temperature; the threshold defaults to zero.
/// </summary>
public sealed record HotGasStream
{
    /// <summary>
    /// Maximum Newton/bisection iterations when inverting an enthalpy flow.
    /// </summary>
    private const int MaximumEnthalpySolveIterations = 48;

    /// <summary>
    /// Relative enthalpy-flow residual at which the inversion is accepted.
    /// </summary>
    private const double EnthalpySolveRelativeTolerance = 1e-12;

    /// <summary>
    /// Root convergence also has a state-resolution stop in kelvin: once the
    /// temperature bracket is no wider than one nanokelvin, the inversion stops.
    /// </summary>
    private const double EnthalpySolveTemperatureToleranceKelvin = 1e-9;

    /// <summary>
    /// Relative tolerance for accepting a floating-point enthalpy endpoint at a
    /// material's lower or upper validity bound.
    /// </summary>
    private const double EnthalpyBoundaryRelativeTolerance = 1e-12;

    /// <summary>
    /// T_ref for every sensible-enthalpy term (K), so 25 °C maps to 0 kJ/kg.
    /// </summary>
    public const double EnthalpyReferenceTemperatureKelvin = 298.15d;

    /// <summary>
    /// Lower validity bound for materials containing H₂O, SO₂, CO₂ or ash (K).
    /// Liquid phase transition is not modelled.
    /// </summary>
    public const double MinimumTemperatureKelvin = 298.15d;

    /// <summary>
    /// Upper validity bound (K) of the gas thermodynamic correlations.
    /// </summary>
    public const double MaximumTemperatureKelvin = 2500.0;

    /// <summary>
    /// Enthalpy convention used by every enthalpy value of the stream.
    /// </summary>
    public const string EnthalpyReference =
        "Sensible ideal-gas enthalpy relative to the same composition at 298.15 K; chemical formation energy, phase changes and entrained-ash energy are excluded.";

    public HotGasStream(
        double massFlowKgPerSecond,
        double temperatureKelvin,
        GasComposition composition,
        double inactiveMassFlowThresholdKgPerSecond = 0d)
    {
        if (!double.IsFinite(massFlowKgPerSecond) || massFlowKgPerSecond < 0.0)
            throw new ArgumentOutOfRangeException(
                nameof(massFlowKgPerSecond), massFlowKgPerSecond,
                "Mass flow must be finite and non-negative.");

        // MinimumFor runs before the null check, so a null composition surfaces from its own
        // ThrowIfNull.
        if (!double.IsFinite(temperatureKelvin) ||
            temperatureKelvin < MinimumFor(composition) ||
            temperatureKelvin > MaximumTemperatureKelvin)
            throw new ArgumentOutOfRangeException(
                nameof(temperatureKelvin), temperatureKelvin,
                $"Temperature must be finite and between {MinimumFor(composition):G} K and " +
                $"{MaximumTemperatureKelvin:G} K.");

        ArgumentNullException.ThrowIfNull(composition);
        if (!double.IsFinite(inactiveMassFlowThresholdKgPerSecond) ||
            inactiveMassFlowThresholdKgPerSecond < 0d)
            throw new ArgumentOutOfRangeException(
                nameof(inactiveMassFlowThresholdKgPerSecond),
                inactiveMassFlowThresholdKgPerSecond,
                "Inactive mass-flow threshold must be finite and non-negative.");

        // Uses <=, so with the default threshold of zero a zero flow is inactive and any positive
        // flow is active.
        var inactive = massFlowKgPerSecond <= inactiveMassFlowThresholdKgPerSecond;
        var normalizedMass = inactive ? 0d : massFlowKgPerSecond;
        // Inactive streams are pinned to the reference temperature, where sensible enthalpy is
        // zero. The caller's temperature is still range-checked first.
        var normalizedTemperature = inactive
            ? EnthalpyReferenceTemperatureKelvin
            : temperatureKelvin;
        var specificEnthalpy =
            ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(
                composition, normalizedTemperature);
        var specificHeat =
            ShomateIdealGasThermodynamics.GetMixtureSpecificHeatCapacityKjPerKgKelvin(
                composition, normalizedTemperature);
        var enthalpyFlow = normalizedMass * specificEnthalpy;
        var heatCapacityRate = normalizedMass * specificHeat;
        // Flow is multiplied by specific values; a very large flow can overflow to infinity even
        // when the specific values are finite.
        if (!double.IsFinite(specificEnthalpy) ||
            !double.IsFinite(specificHeat) ||
            !double.IsFinite(enthalpyFlow) ||
            !double.IsFinite(heatCapacityRate))
            throw new ArgumentOutOfRangeException(
                nameof(massFlowKgPerSecond), massFlowKgPerSecond,
                "The resulting thermodynamic stream must remain finite.");

        MassFlowKgPerSecond = normalizedMass;
        // Example: 10 kg/s with 0.02 ash gives 9.8 kg/s gas and 0.2 kg/s ash.
        GasMassFlowKgPerSecond = normalizedMass * composition.GasMassFraction;
        EntrainedAshMassFlowKgPerSecond = normalizedMass * composition.EntrainedAshMassFraction;
        TemperatureKelvin = normalizedTemperature;
        Composition = composition;
        InactiveMassFlowThresholdKgPerSecond = inactiveMassFlowThresholdKgPerSecond;
        SpecificEnthalpyKjPerKg = specificEnthalpy;
        SpecificHeatCapacityKjPerKgKelvin = specificHeat;
        EnthalpyFlowKw = enthalpyFlow;
        HeatCapacityRateKwPerKelvin = heatCapacityRate;
    }

    /// <summary>
    /// Lower thermodynamic validity bound. A composition of only N₂ and O₂ is
    /// valid down to 200 K; any CO₂, H₂O, SO₂ or ash limits it to 298.15 K.
    /// </summary>
    internal static double MinimumFor(GasComposition composition)
    {
        ArgumentNullException.ThrowIfNull(composition);
        // Exact zero comparisons: any trace of CO2, H2O, SO2 or ash, however small, raises the
        // floor to 298.15 K.
        return composition.CarbonDioxideMassFraction == 0d &&
            composition.WaterVaporMassFraction == 0d &&
            composition.SulfurDioxideMassFraction == 0d &&
            composition.EntrainedAshMassFraction == 0d
            ? 200d
            : EnthalpyReferenceTemperatureKelvin;
    }

    /// <summary>
    /// Lower temperature bound of this stream's composition, see
    /// <see cref="MinimumFor"/>.
    /// </summary>
    internal double MinimumMaterialTemperatureKelvin => MinimumFor(Composition);

    /// <summary>
    /// Zero for N2/O2-only streams, whose floor is the reference temperature. Negative for
    /// N2/O2-only streams, whose 200 K floor lies below the reference.
    /// </summary>
    internal double MinimumEnthalpyFlowKw =>
        MassFlowKgPerSecond *
        ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(
            Composition, MinimumMaterialTemperatureKelvin);

    /// <summary>
    /// Clamped at zero so rounding can never report a negative available cooling.
    /// </summary>
    internal double MaximumCoolingPowerKw =>
        Math.Max(0d, EnthalpyFlowKw - MinimumEnthalpyFlowKw);
    public double MassFlowKgPerSecond { get; }

    /// <summary>
    /// The gaseous sub-flow: <see cref="MassFlowKgPerSecond"/> multiplied by
    /// <see cref="GasComposition.GasMassFraction"/>. Equals
    /// <see cref="MassFlowKgPerSecond"/> when the stream carries no entrained ash.
    /// </summary>
    public double GasMassFlowKgPerSecond { get; }

    /// <summary>
    /// The entrained-ash sub-flow: <see cref="MassFlowKgPerSecond"/> multiplied by
    /// <see cref="GasComposition.EntrainedAshMassFraction"/>.
    /// </summary>
    public double EntrainedAshMassFlowKgPerSecond { get; }
    public double TemperatureKelvin { get; }
    public double SpecificEnthalpyKjPerKg { get; }
    public double SpecificHeatCapacityKjPerKgKelvin { get; }
    public double EnthalpyFlowKw { get; }
    public double HeatCapacityRateKwPerKelvin { get; }
    public GasComposition Composition { get; }
    public double InactiveMassFlowThresholdKgPerSecond { get; }
    public bool IsActive => MassFlowKgPerSecond > 0.0;

    /// <summary>
    /// Construct a stream from six explicit species/ash mass-flow rates in kg/s.
    /// The composition stores only normalized mass fractions, and
    /// <see cref="MassFlowKgPerSecond"/> is their sum.
    /// </summary>
    public static HotGasStream FromSpeciesMassFlows(
        double temperatureKelvin,
        double carbonDioxideMassFlowKgPerSecond,
        double waterVaporMassFlowKgPerSecond,
        double nitrogenMassFlowKgPerSecond,
        double oxygenMassFlowKgPerSecond,
        double sulfurDioxideMassFlowKgPerSecond,
        double entrainedAshMassFlowKgPerSecond,
        double inactiveMassFlowThresholdKgPerSecond = 0d)
    {
        var composition = GasComposition.FromSpeciesMasses(
            carbonDioxideMassFlowKgPerSecond,
            waterVaporMassFlowKgPerSecond,
            nitrogenMassFlowKgPerSecond,
            oxygenMassFlowKgPerSecond,
            sulfurDioxideMassFlowKgPerSecond,
            entrainedAshMassFlowKgPerSecond);
        // Recomputed from the raw flows because the composition keeps only fractions.
        // FromSpeciesMasses has already rejected a zero or non-finite sum.
        var total = carbonDioxideMassFlowKgPerSecond + waterVaporMassFlowKgPerSecond +
            nitrogenMassFlowKgPerSecond + oxygenMassFlowKgPerSecond +
            sulfurDioxideMassFlowKgPerSecond + entrainedAshMassFlowKgPerSecond;
        return new HotGasStream(total, temperatureKelvin, composition, inactiveMassFlowThresholdKgPerSecond);
    }

    /// <summary>
    /// Inactive streams return unchanged and skip validation, keeping them at the reference
    /// temperature.
    /// </summary>
    public HotGasStream WithTemperatureKelvin(double temperatureKelvin) =>
        IsActive
            ? new HotGasStream(
                MassFlowKgPerSecond,
                temperatureKelvin,
                Composition,
                InactiveMassFlowThresholdKgPerSecond)
            : this;

    /// <summary>
    /// Always rebuilds, so a flow at or below the threshold turns the stream inactive and resets
    /// its temperature.
    /// </summary>
    public HotGasStream WithMassFlowKgPerSecond(double massFlowKgPerSecond) =>
        new(
            massFlowKgPerSecond,
            TemperatureKelvin,
            Composition,
            InactiveMassFlowThresholdKgPerSecond);

    /// <summary>Copy this stream with a new absolute sensible enthalpy-flow rate.</summary>
    public HotGasStream WithEnthalpyFlowKw(double enthalpyFlowKw)
    {
        if (!double.IsFinite(enthalpyFlowKw))
            throw new ArgumentOutOfRangeException(
                nameof(enthalpyFlowKw), enthalpyFlowKw,
                "Enthalpy flow must be finite.");
        // An inactive stream has zero flow, so only a zero enthalpy flow can be represented.
        if (!IsActive)
        {
            if (enthalpyFlowKw == 0d) return this;
            throw new ArgumentOutOfRangeException(
                nameof(enthalpyFlowKw), enthalpyFlowKw,
                "An inactive stream cannot carry non-zero sensible enthalpy.");
        }

        var maximumSpecificEnthalpy =
            ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(
                Composition, MaximumTemperatureKelvin);
        var maximumEnthalpyFlow = MassFlowKgPerSecond * maximumSpecificEnthalpy;
        // The tolerance scales with the larger magnitude, so endpoint values that are off by
        // rounding are still accepted.
        var relativeTolerance = EnthalpyBoundaryRelativeTolerance *
            Math.Max(Math.Abs(enthalpyFlowKw), maximumEnthalpyFlow);
        if (enthalpyFlowKw < MinimumEnthalpyFlowKw - relativeTolerance ||
            enthalpyFlowKw > maximumEnthalpyFlow + relativeTolerance)
            throw new ArgumentOutOfRangeException(
                nameof(enthalpyFlowKw), enthalpyFlowKw,
                $"Enthalpy flow exceeds the {maximumEnthalpyFlow:R} kW capacity at " +
                $"{MaximumTemperatureKelvin:R} K.");

        // After the tolerance check, clamping snaps near-boundary requests onto the exact
        // endpoints handled below.
        var normalizedEnthalpyFlow = Math.Clamp(
            enthalpyFlowKw, MinimumEnthalpyFlowKw, maximumEnthalpyFlow);
        // Exact equality avoids a solve and keeps the current temperature bit for bit.
        if (normalizedEnthalpyFlow == EnthalpyFlowKw)
            return this;
        // Zero sensible enthalpy corresponds to the reference temperature, which the constructor
        // reproduces exactly.
        if (normalizedEnthalpyFlow == 0d)
            return new HotGasStream(
                MassFlowKgPerSecond,
                EnthalpyReferenceTemperatureKelvin,
                Composition,
                InactiveMassFlowThresholdKgPerSecond);
        // Returns the bound directly, because the solver's open bracket never returns a guess
        // exactly at the bound.
        if (normalizedEnthalpyFlow == maximumEnthalpyFlow)
            return new HotGasStream(
                MassFlowKgPerSecond,
                MaximumTemperatureKelvin,
                Composition,
                InactiveMassFlowThresholdKgPerSecond);

        var low = MinimumMaterialTemperatureKelvin;
        var high = MaximumTemperatureKelvin;
        // Linear interpolation of the enthalpy flow between the bounds gives a starting point
        // inside the bracket. Example: a target halfway between the flows gives 298.15 + 0.5 ×
        // 2201.85 ≈ 1399 K.
        var guess = low +
            (high - low) *
            (normalizedEnthalpyFlow - MinimumEnthalpyFlowKw) /
            (maximumEnthalpyFlow - MinimumEnthalpyFlowKw);
        for (var iteration = 0; iteration < MaximumEnthalpySolveIterations; iteration++)
        {
            var enthalpy = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(
                Composition, guess);
            var enthalpyFlow = MassFlowKgPerSecond * enthalpy;
            var specificHeat = ShomateIdealGasThermodynamics.GetMixtureSpecificHeatCapacityKjPerKgKelvin(
                Composition, guess);
            var heatCapacityRate = MassFlowKgPerSecond * specificHeat;
            var residual = enthalpyFlow - normalizedEnthalpyFlow;
            var resolution = Math.Max(
                Math.Abs(normalizedEnthalpyFlow), Math.Abs(enthalpyFlow));
            // Converges on either a relative residual or a bracket narrower than 1 nK, whichever
            // comes first. The nK test stops endless iteration where rounding prevents the
            // residual from reaching 1e-12.
            if (Math.Abs(residual) <= EnthalpySolveRelativeTolerance * resolution ||
                high - low <= EnthalpySolveTemperatureToleranceKelvin)
                return new HotGasStream(
                    MassFlowKgPerSecond,
                    guess,
                    Composition,
                    InactiveMassFlowThresholdKgPerSecond);

            // Enthalpy rises with temperature, so the sign of the residual tells which side of the
            // root the guess lies on.
            if (enthalpyFlow < normalizedEnthalpyFlow) low = guess;
            else high = guess;

            // A Newton step is taken only if it is finite and strictly inside the current bracket;
            // otherwise bisection is used. This guards against a zero heat-capacity rate and
            // against overshoot.
            var newtonGuess = guess - residual / heatCapacityRate;
            guess = double.IsFinite(newtonGuess) &&
                newtonGuess > low && newtonGuess < high
                ? newtonGuess
                : 0.5 * (low + high);
        }

        // Reached only if 48 iterations produce neither tolerance. Bisection alone would shrink
        // the 2200 K bracket below 1 nK within about 42 steps.
        throw new InvalidOperationException("Gas enthalpy inversion did not converge.");
    }
}
