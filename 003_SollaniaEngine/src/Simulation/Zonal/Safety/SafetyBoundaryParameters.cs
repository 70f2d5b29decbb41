/*
 * Turns one safety-valve configuration into an immutable calibration record for
 * SafetyBoundaryModel. FromConfiguration checks each numeric field against a fixed range and each
 * enum against its declared members, and only then calls the private constructor, which copies the
 * fields unchanged. The model reads these values on every Evaluate call, and the reseat pressure
 * is derived from the set pressure and blowdown each time it is read.
 */
using Sollania.Contracts.Zonal;
using static Sollania.Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters;

namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// Validated calibration of one safety valve. The sink pressure is not held here; it arrives with
/// each source.
/// </summary>
public sealed record SafetyBoundaryParameters
{
    /// <summary>
    /// Performs no checks of its own. It is reachable only through FromConfiguration, so every
    /// instance has passed all of the range checks.
    /// </summary>
    private SafetyBoundaryParameters(ZonalSafetyValveConfiguration c)
    {
        MaximumAreaSquareMetres = c.MaximumAreaSquareMetres;
        Characteristic = c.Characteristic;
        DischargeCoefficient = c.DischargeCoefficient;
        HeatCapacityRatio = c.HeatCapacityRatio;
        ActuatorTimeConstantSeconds = c.ActuatorTimeConstantSeconds;
        Mode = c.Mode;
        SetPressureKpaAbsolute = c.SetPressureKpaAbsolute;
        BlowdownFraction = c.BlowdownFraction;
        MaximumLiftFraction = c.MaximumLiftFraction;
        LiftMidpointOverpressureFraction = c.LiftMidpointOverpressureFraction;
        LiftSlope = c.LiftSlope;
        EqualPercentageRange = c.EqualPercentageRange;
    }

    public double MaximumAreaSquareMetres { get; }
    public ValveCharacteristic Characteristic { get; }
    public double DischargeCoefficient { get; }
    public double HeatCapacityRatio { get; }
    public double ActuatorTimeConstantSeconds { get; }
    public SafetyMode Mode { get; }
    public double SetPressureKpaAbsolute { get; }
    public double BlowdownFraction { get; }
    public double MaximumLiftFraction { get; }
    public double LiftMidpointOverpressureFraction { get; }
    public double LiftSlope { get; }
    public double EqualPercentageRange { get; }

    /// <summary>
    /// The valve reseats once pressure falls to the set pressure reduced by the blowdown fraction,
    /// e.g. 5600 kPa with 0.25 gives 4200 kPa.
    /// </summary>
    public double ReseatPressureKpaAbsolute => SetPressureKpaAbsolute * (1.0 - BlowdownFraction);

    /// <summary>
    /// Bounds follow the configuration field attributes; each failure throws
    /// ArgumentOutOfRangeException naming the field.
    /// </summary>
    public static SafetyBoundaryParameters FromConfiguration(ZonalSafetyValveConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        Range(configuration.MaximumAreaSquareMetres, 0.00001, 1.0, nameof(configuration.MaximumAreaSquareMetres));
        // Enum.IsDefined rejects integers cast to the enum that match no declared member, so the
        // model's characteristic switch never reaches its throwing default with a validated value.
        if (!Enum.IsDefined(configuration.Characteristic))
            throw new ArgumentOutOfRangeException(nameof(configuration.Characteristic));
        Range(configuration.DischargeCoefficient, 0.01, 1.0, nameof(configuration.DischargeCoefficient));
        // A lower bound of 1.01 keeps k − 1 positive, so the exponents k/(k−1) used in the flow
        // calculation stay finite. For example, k = 1.3 gives a critical pressure ratio of
        // (2/2.3)^(1.3/0.3) ≈ 0.546.
        Range(configuration.HeatCapacityRatio, 1.01, 2.0, nameof(configuration.HeatCapacityRatio));
        // A positive time constant keeps the model's step/τ division finite.
        Range(configuration.ActuatorTimeConstantSeconds, 0.001, 60.0, nameof(configuration.ActuatorTimeConstantSeconds));
        if (!Enum.IsDefined(configuration.Mode))
            throw new ArgumentOutOfRangeException(nameof(configuration.Mode));
        // The lift law divides by the set pressure to form the overpressure fraction, so a
        // positive minimum is required.
        Range(configuration.SetPressureKpaAbsolute, 1.0, 22000.0, nameof(configuration.SetPressureKpaAbsolute));
        // Capping the blowdown at 0.99 keeps the reseat pressure above zero, for example 1000 kPa
        // reseats at 10 kPa. A blowdown of 0 puts the reseat pressure at the set pressure.
        Range(configuration.BlowdownFraction, 0.0, 0.99, nameof(configuration.BlowdownFraction));
        Range(configuration.MaximumLiftFraction, 0.01, 1.0, nameof(configuration.MaximumLiftFraction));
        Range(configuration.LiftMidpointOverpressureFraction, 0.0, 1.0, nameof(configuration.LiftMidpointOverpressureFraction));
        Range(configuration.LiftSlope, 0.01, 10000.0, nameof(configuration.LiftSlope));
        // A value above 1 keeps R − 1 non-zero in the equal-percentage area law. For example, R =
        // 50 at half opening gives (√50 − 1)/49 ≈ 0.124 of the maximum area.
        Range(configuration.EqualPercentageRange, 1.01, 1000.0, nameof(configuration.EqualPercentageRange));
        return new SafetyBoundaryParameters(configuration);
    }
}
