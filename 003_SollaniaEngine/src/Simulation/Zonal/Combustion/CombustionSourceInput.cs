namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Gas-side flow and conversion inputs for the first zonal combustion and staging slice.
/// </summary>
public readonly record struct CombustionSourceInput
{
    /// <summary>
    /// Ambient air temperature in Kelvin. Shorter overloads use it for both the inlet and the
    /// delivered air temperature, which means no preheat.
    /// </summary>
    private const double DefaultCombustionAirTemperatureKelvin = 298.15D;

    /// <summary>
    /// Initializes combustion-source input with non-negative flows and a positive excess-air ratio.
    /// </summary>
    /// <param name="baseFuelMassFlowKgPerSecond">Non-negative mass released by the base-fuel stream.</param>
    /// <param name="assistFuelMassFlowKgPerSecond">Non-negative mass released by the assist-fuel stream.</param>
    /// <param name="excessAirRatio">Positive ratio of supplied oxygen to theoretical oxygen demand.</param>
    public CombustionSourceInput(
        double baseFuelMassFlowKgPerSecond,
        double assistFuelMassFlowKgPerSecond,
        double excessAirRatio)
        : this(
            baseFuelMassFlowKgPerSecond,
            assistFuelMassFlowKgPerSecond,
            excessAirRatio,
            excessAirRatio,
            DefaultCombustionAirTemperatureKelvin,
            DefaultCombustionAirTemperatureKelvin)
    {
    }

    /// <summary>
    /// Initializes combustion-source input with independently mixed fuel streams.
    /// </summary>
    /// <param name="baseFuelMassFlowKgPerSecond">Non-negative mass released by the base-fuel stream.</param>
    /// <param name="assistFuelMassFlowKgPerSecond">Non-negative mass released by the assist-fuel stream.</param>
    /// <param name="baseFuelExcessAirRatio">Positive supplied-to-theoretical oxygen ratio for the base-fuel stream.</param>
    /// <param name="assistFuelExcessAirRatio">Positive supplied-to-theoretical oxygen ratio for the assist-fuel stream.</param>
    public CombustionSourceInput(
        double baseFuelMassFlowKgPerSecond,
        double assistFuelMassFlowKgPerSecond,
        double baseFuelExcessAirRatio,
        double assistFuelExcessAirRatio)
        : this(
            baseFuelMassFlowKgPerSecond,
            assistFuelMassFlowKgPerSecond,
            baseFuelExcessAirRatio,
            assistFuelExcessAirRatio,
            DefaultCombustionAirTemperatureKelvin,
            DefaultCombustionAirTemperatureKelvin)
    {
    }

    /// <summary>
    /// Initializes combustion-source input with stream-specific oxidizer-preheat boundary temperatures.
    /// </summary>
    /// <param name="baseFuelMassFlowKgPerSecond">Non-negative mass released by the base-fuel stream.</param>
    /// <param name="assistFuelMassFlowKgPerSecond">Non-negative mass released by the assist-fuel stream.</param>
    /// <param name="baseFuelExcessAirRatio">Positive supplied-to-theoretical oxygen ratio for the base-fuel stream.</param>
    /// <param name="assistFuelExcessAirRatio">Positive supplied-to-theoretical oxygen ratio for the assist-fuel stream.</param>
    /// <param name="combustionAirInletTemperatureKelvin">Positive upstream oxidizer temperature before stream-specific preheat effort.</param>
    /// <param name="combustionAirTemperatureKelvin">Positive effective oxidizer temperature delivered before flame exposure.</param>
    public CombustionSourceInput(
        double baseFuelMassFlowKgPerSecond,
        double assistFuelMassFlowKgPerSecond,
        double baseFuelExcessAirRatio,
        double assistFuelExcessAirRatio,
        double combustionAirInletTemperatureKelvin,
        double combustionAirTemperatureKelvin)
        : this(
            baseFuelMassFlowKgPerSecond,
            assistFuelMassFlowKgPerSecond,
            baseFuelExcessAirRatio,
            assistFuelExcessAirRatio,
            combustionAirInletTemperatureKelvin,
            combustionAirTemperatureKelvin,
            baseFuelMoistureMassFraction: null,
            assistFuelMoistureMassFraction: null)
    {
    }

    /// <summary>
    /// Initializes combustion-source input with optional independently mixed fuel moisture fractions.
    /// </summary>
    /// <param name="baseFuelMassFlowKgPerSecond">Non-negative mass released by the base-fuel stream.</param>
    /// <param name="assistFuelMassFlowKgPerSecond">Non-negative mass released by the assist-fuel stream.</param>
    /// <param name="baseFuelExcessAirRatio">Positive supplied-to-theoretical oxygen ratio for the base-fuel stream.</param>
    /// <param name="assistFuelExcessAirRatio">Positive supplied-to-theoretical oxygen ratio for the assist-fuel stream.</param>
    /// <param name="combustionAirInletTemperatureKelvin">Positive upstream oxidizer temperature before stream-specific preheat effort.</param>
    /// <param name="combustionAirTemperatureKelvin">Positive effective oxidizer temperature delivered before flame exposure.</param>
    /// <param name="baseFuelMoistureMassFraction">Base-fuel water mass fraction, or null when no explicit input is supplied.</param>
    /// <param name="assistFuelMoistureMassFraction">Assist-fuel water mass fraction, or null when no explicit input is supplied.</param>
    public CombustionSourceInput(
        double baseFuelMassFlowKgPerSecond,
        double assistFuelMassFlowKgPerSecond,
        double baseFuelExcessAirRatio,
        double assistFuelExcessAirRatio,
        double combustionAirInletTemperatureKelvin,
        double combustionAirTemperatureKelvin,
        double? baseFuelMoistureMassFraction,
        double? assistFuelMoistureMassFraction)
    {
        // All eight arguments are validated before any property is assigned. The first failure
        // throws with that parameter's name, and no instance is produced.
        RequireNonNegativeFinite(
            baseFuelMassFlowKgPerSecond,
            nameof(baseFuelMassFlowKgPerSecond));
        RequireNonNegativeFinite(
            assistFuelMassFlowKgPerSecond,
            nameof(assistFuelMassFlowKgPerSecond));
        // Excess-air ratios must be strictly positive, because a ratio of zero would mean no
        // oxidizer at all. The three-argument overload passes the same ratio for both streams.
        RequirePositiveFinite(
            baseFuelExcessAirRatio,
            nameof(baseFuelExcessAirRatio));
        RequirePositiveFinite(
            assistFuelExcessAirRatio,
            nameof(assistFuelExcessAirRatio));
        // Both air temperatures must be strictly positive and finite on the Kelvin scale. This
        // check does not compare them, so the delivered temperature may be below the inlet
        // temperature.
        RequirePositiveFinite(
            combustionAirInletTemperatureKelvin,
            nameof(combustionAirInletTemperatureKelvin));
        RequirePositiveFinite(
            combustionAirTemperatureKelvin,
            nameof(combustionAirTemperatureKelvin));
        // Moisture is optional, and null means no explicit input. Null is stored as it is rather
        // than being replaced with zero.
        RequireOptionalMoistureFraction(
            baseFuelMoistureMassFraction,
            nameof(baseFuelMoistureMassFraction));
        RequireOptionalMoistureFraction(
            assistFuelMoistureMassFraction,
            nameof(assistFuelMoistureMassFraction));

        BaseFuelMassFlowKgPerSecond = baseFuelMassFlowKgPerSecond;
        AssistFuelMassFlowKgPerSecond = assistFuelMassFlowKgPerSecond;
        BaseFuelExcessAirRatio = baseFuelExcessAirRatio;
        AssistFuelExcessAirRatio = assistFuelExcessAirRatio;
        CombustionAirInletTemperatureKelvin = combustionAirInletTemperatureKelvin;
        CombustionAirTemperatureKelvin = combustionAirTemperatureKelvin;
        BaseFuelMoistureMassFraction = baseFuelMoistureMassFraction;
        AssistFuelMoistureMassFraction = assistFuelMoistureMassFraction;
    }

    /// <summary>Gets the kilograms-per-second mass originating from the base-fuel stream.</summary>
    public double BaseFuelMassFlowKgPerSecond { get; }

    /// <summary>Gets the kilograms-per-second mass originating from the assist-fuel stream.</summary>
    public double AssistFuelMassFlowKgPerSecond { get; }

    /// <summary>Gets the dimensionless base-fuel supplied oxygen divided by theoretical oxygen demand.</summary>
    public double BaseFuelExcessAirRatio { get; }

    /// <summary>Gets the dimensionless assist-fuel supplied oxygen divided by theoretical oxygen demand.</summary>
    public double AssistFuelExcessAirRatio { get; }

    /// <summary>Gets the Kelvin oxidizer temperature before stream-specific preheat effort.</summary>
    public double CombustionAirInletTemperatureKelvin { get; }

    /// <summary>Gets the Kelvin oxidizer temperature delivered before flame exposure.</summary>
    public double CombustionAirTemperatureKelvin { get; }

    /// <summary>Gets the dimensionless water mass fraction for the base-fuel stream, or null when no explicit input is supplied.</summary>
    public double? BaseFuelMoistureMassFraction { get; }

    /// <summary>Gets the dimensionless water mass fraction for the assist-fuel stream, or null when no explicit input is supplied.</summary>
    public double? AssistFuelMoistureMassFraction { get; }

    /// <summary>
    /// Null passes unchecked. A present value must be finite and in the range 0 to 0.95 inclusive,
    /// so fuel can never be all water.
    /// </summary>
    private static void RequireOptionalMoistureFraction(
        double? value,
        string parameterName)
    {
        if (!value.HasValue)
        {
            return;
        }

        // GetValueOrDefault is safe here because the HasValue check above has already returned for
        // null.
        var moistureMassFraction = value.GetValueOrDefault();
        // The upper bound of 0.95 is inclusive. For example, 0.95 passes and 0.951 throws.
        if (double.IsFinite(moistureMassFraction)
            && moistureMassFraction >= 0.0D
            && moistureMassFraction <= 0.95D)
        {
            return;
        }

        throw new ArgumentOutOfRangeException(
            parameterName,
            moistureMassFraction,
            "Fuel moisture must be finite and between zero and 0.95 mass fraction.");
    }

    /// <summary>
    /// Zero is allowed, while NaN, infinities and negative values throw.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (double.IsFinite(value) && value >= 0.0D)
        {
            return;
        }

        throw new ArgumentOutOfRangeException(
            parameterName,
            value,
            "Mass flow must be finite and non-negative.");
    }

    /// <summary>
    /// Zero is rejected here, unlike the mass-flow check, because both the ratios and the Kelvin
    /// temperatures it guards must be strictly above zero.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (double.IsFinite(value) && value > 0.0D)
        {
            return;
        }

        throw new ArgumentOutOfRangeException(
            parameterName,
            value,
            "Excess-air ratio must be finite and greater than zero.");
    }
}
