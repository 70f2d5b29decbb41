/*
 * Three immutable settings records hold numbers for a fan, a flow resistance and a control loop.
 * Every property is required and init-only, so each one must be set in the object initializer, and
 * records compare by value. Each property carries a ZonalConfigurationField attribute. The
 * attribute gives a unit tag, ResetRequired mutability, two numeric limits with the smaller first,
 * and a source note.
 */
namespace Sollania.Contracts.Zonal;

using Sollania.Contracts.Thermal;

public sealed record ZonalAirGasFanConfiguration
{
    /// <summary>
    /// The constant is private, so the identical note in the other two records is a separate
    /// constant. Editing one leaves the others unchanged.
    /// </summary>
    private const string Source =
        "Assumed aerodynamic/control data, 2026-09-18; uncalibrated.";

    [ZonalConfigurationField(ThermalQuantityUnit.PascalsDifference,
        ZonalConfigurationMutability.ResetRequired, 1.0, 10_000.0, Source)]
    public required double ShutoffTotalPressurePa { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.None,
        ZonalConfigurationMutability.ResetRequired, 0.000001, 10_000.0, Source)]
    public required double QuadraticPaPerVolumeFlowSquared { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerCubicMetre,
        ZonalConfigurationMutability.ResetRequired, 0.01, 10.0, Source)]
    public required double ReferenceDensityKgPerCubicMetre { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.CubicMetresPerSecond,
        ZonalConfigurationMutability.ResetRequired, 0.001, 10_000.0, Source)]
    public required double MaximumReferenceVolumeFlow { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired, 0.001, 1.0, Source)]
    public required double MinimumRunningSpeedRatio { get; init; }

    /// <summary>
    /// This field has its own source note instead of the shared constant. Its upper limit of 2.0 is
    /// above the 1.0 upper limit set for MinimumRunningSpeedRatio.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired, 0.001, 2.0,
        "Assumed automatic standby minimum; 2026-09-20; validated with captured restart, not plant calibration.")]
    public required double MinimumAutomaticSpeedRatio { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired, 0.1, 2.0, Source)]
    public required double MaximumSpeedRatio { get; init; }

    /// <summary>
    /// The lower limit is 0.0, so a zero coefficient is allowed, unlike most fan values, whose
    /// lower limits are above zero.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired, 0.0, 10_000.0, Source)]
    public required double StoppedLossCoefficient { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired, 0.01, 1.0, Source)]
    public required double FanEfficiency { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired, 0.01, 1.0, Source)]
    public required double MotorEfficiency { get; init; }
}

public sealed record ZonalAirGasResistanceConfiguration
{
    private const string Source =
        "Assumed aerodynamic/control data, 2026-09-18; uncalibrated.";

    /// <summary>
    /// Both area limits start at 0.001, so zero is not an allowed setting for either area.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.SquareMetres,
        ZonalConfigurationMutability.ResetRequired, 0.001, 1_000.0, Source)]
    public required double InletAreaSquareMetres { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.SquareMetres,
        ZonalConfigurationMutability.ResetRequired, 0.001, 1_000.0, Source)]
    public required double OutletAreaSquareMetres { get; init; }

    /// <summary>
    /// Zero is within the limits for both the linear term and the loss coefficient below.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None,
        ZonalConfigurationMutability.ResetRequired, 0.0, 10_000.0, Source)]
    public required double LinearPaPerKgPerSecond { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired, 0.0, 10_000.0, Source)]
    public required double LossCoefficient { get; init; }
}

public sealed record ZonalAirGasLoopConfiguration
{
    private const string Source =
        "Assumed aerodynamic/control data, 2026-09-18; uncalibrated.";

    /// <summary>
    /// Both gains accept 0.0, so either term can be set to zero without leaving the limits.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired, 0.0, 100.0, Source)]
    public required double ProportionalGain { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.PerSecond,
        ZonalConfigurationMutability.ResetRequired, 0.0, 100.0, Source)]
    public required double IntegralGainPerSecond { get; init; }

    /// <summary>
    /// The lower limit of 0.001 keeps zero out of the allowed range for ErrorScale.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None,
        ZonalConfigurationMutability.ResetRequired, 0.001, 10_000.0, Source)]
    public required double ErrorScale { get; init; }

    /// <summary>
    /// The limits run from 0.001 to 10.0, so zero is not an allowed setting.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.PerSecond,
        ZonalConfigurationMutability.ResetRequired, 0.001, 10.0, Source)]
    public required double MaximumRatePerSecond { get; init; }
}
