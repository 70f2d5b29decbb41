/*
 * Checks and stores the fixed numbers for a steam outlet model: a process valve with an actuator
 * lag and an opening range, a header of given volume with pressure and temperature bounds, and a
 * factory line with linear and quadratic resistance toward a sink pressure. The constructor
 * validates every argument before it assigns any property, so a rejected set of values never
 * yields an instance. Each rejection throws ArgumentOutOfRangeException naming the parameter.
 * FromConfiguration builds an instance from a zonal plant configuration, drawing on its outlet,
 * environment, steam/water and numerics sections. Two private helpers hold the finite-and-positive
 * and finite-and-non-negative checks.
 */
using System;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

/// <summary>
/// As a record, two instances with equal property values compare equal. The properties have only
/// getters, so the constructor is the one place that sets them.
/// </summary>
public sealed record SteamOutletParameters
{
    /// <summary>
    /// The trailing optional parameters default to an opening range of 0 to 1, header pressure
    /// bounds of 1 to 22000 kPa absolute, 80 coupling iterations and a relative tolerance of 1e-9.
    /// </summary>
    public SteamOutletParameters(
        double processValveMaximumAreaSquareMetres,
        ValveCharacteristic processValveCharacteristic,
        double processValveDischargeCoefficient,
        double processValveHeatCapacityRatio,
        double steamSpecificGasConstantKjPerKgKelvin,
        double processValveActuatorTimeConstantSeconds,
        double initialHeaderPressureKpaAbsolute,
        double factorySinkPressureKpaAbsolute,
        double quadraticLineResistanceKpaPerKgPerSecondSquared,
        double linearLineResistanceKpaPerKgPerSecond,
        double headerVolumeCubicMetres,
        double ambientTemperatureKelvin,
        double atmosphericPressureKpaAbsolute,
        double equalPercentageRange,
        double minimumOpening = 0d,
        double maximumOpening = 1d,
        double minimumHeaderPressureKpaAbsolute = 1d,
        double maximumHeaderPressureKpaAbsolute = 22000d,
        double maximumHeaderTemperatureKelvin = 1073.15d,
        int maximumCouplingIterations = 80,
        double couplingRelativeTolerance = 1e-9)
    {
        RequirePositiveFinite(
            processValveMaximumAreaSquareMetres,
            nameof(processValveMaximumAreaSquareMetres));

        // Enum.IsDefined rejects integers cast to ValveCharacteristic that match no named member.
        if (!Enum.IsDefined(processValveCharacteristic))
        {
            throw new ArgumentOutOfRangeException(nameof(processValveCharacteristic));
        }

        RequirePositiveFinite(
            processValveDischargeCoefficient,
            nameof(processValveDischargeCoefficient));

        // Together with the positive check above, this limits the coefficient to the range (0, 1],
        // so 1.0 passes and 1.01 throws.
        if (processValveDischargeCoefficient > 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(processValveDischargeCoefficient));
        }

        // The ratio must be finite and strictly above 1. For example, 1.3 passes, while 1.0, NaN
        // and infinity throw.
        if (!double.IsFinite(processValveHeatCapacityRatio) ||
            processValveHeatCapacityRatio <= 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(processValveHeatCapacityRatio));
        }

        RequirePositiveFinite(
            steamSpecificGasConstantKjPerKgKelvin,
            nameof(steamSpecificGasConstantKjPerKgKelvin));
        RequirePositiveFinite(
            processValveActuatorTimeConstantSeconds,
            nameof(processValveActuatorTimeConstantSeconds));
        RequirePositiveFinite(
            initialHeaderPressureKpaAbsolute,
            nameof(initialHeaderPressureKpaAbsolute));
        RequirePositiveFinite(
            factorySinkPressureKpaAbsolute,
            nameof(factorySinkPressureKpaAbsolute));

        RequireNonNegativeFinite(
            quadraticLineResistanceKpaPerKgPerSecondSquared,
            nameof(quadraticLineResistanceKpaPerKgPerSecondSquared));
        RequireNonNegativeFinite(
            linearLineResistanceKpaPerKgPerSecond,
            nameof(linearLineResistanceKpaPerKgPerSecond));

        // Either resistance term may be zero on its own, but not both. For example, quadratic 0
        // with linear 0.5 is accepted, while 0 with 0 throws, naming the quadratic parameter.
        if (quadraticLineResistanceKpaPerKgPerSecondSquared == 0d &&
            linearLineResistanceKpaPerKgPerSecond == 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(quadraticLineResistanceKpaPerKgPerSecondSquared),
                "At least one factory-line resistance term must be positive.");
        }

        RequirePositiveFinite(headerVolumeCubicMetres, nameof(headerVolumeCubicMetres));
        RequirePositiveFinite(ambientTemperatureKelvin, nameof(ambientTemperatureKelvin));
        RequirePositiveFinite(
            atmosphericPressureKpaAbsolute,
            nameof(atmosphericPressureKpaAbsolute));

        // The minimum opening lies in [0, 1), and the maximum must be strictly above it and at
        // most 1. With a minimum of 0.2, a maximum of 0.2 throws and 0.3 passes.
        if (!double.IsFinite(minimumOpening) || minimumOpening < 0d || minimumOpening >= 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(minimumOpening));
        }

        if (!double.IsFinite(maximumOpening) ||
            maximumOpening <= minimumOpening ||
            maximumOpening > 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumOpening));
        }

        // The range must be finite and strictly greater than 1.
        if (!double.IsFinite(equalPercentageRange) || equalPercentageRange <= 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(equalPercentageRange));
        }

        RequirePositiveFinite(
            minimumHeaderPressureKpaAbsolute,
            nameof(minimumHeaderPressureKpaAbsolute));

        // No sign check is needed here, because the maximum must exceed a minimum already proven
        // positive.
        if (!double.IsFinite(maximumHeaderPressureKpaAbsolute) ||
            maximumHeaderPressureKpaAbsolute <= minimumHeaderPressureKpaAbsolute)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumHeaderPressureKpaAbsolute));
        }

        // The bounds are inclusive, so an initial pressure equal to the minimum or maximum passes.
        // This check must stay after both bounds are validated, or it would compare against
        // unchecked values.
        if (initialHeaderPressureKpaAbsolute < minimumHeaderPressureKpaAbsolute ||
            initialHeaderPressureKpaAbsolute > maximumHeaderPressureKpaAbsolute)
        {
            throw new ArgumentOutOfRangeException(nameof(initialHeaderPressureKpaAbsolute));
        }

        // The sink pressure is bounded only from above. A sink of 101 kPa passes even when the
        // header minimum is 200 kPa, and it may sit above the initial header pressure.
        if (factorySinkPressureKpaAbsolute > maximumHeaderPressureKpaAbsolute)
        {
            throw new ArgumentOutOfRangeException(nameof(factorySinkPressureKpaAbsolute));
        }

        RequirePositiveFinite(
            maximumHeaderTemperatureKelvin,
            nameof(maximumHeaderTemperatureKelvin));

        // As an int, this value needs no finiteness check. Zero and negative counts throw.
        if (maximumCouplingIterations <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumCouplingIterations));
        }

        RequirePositiveFinite(couplingRelativeTolerance, nameof(couplingRelativeTolerance));

        // Assignment starts only after every check has passed, so no property is set for arguments
        // that are rejected.
        ProcessValveMaximumAreaSquareMetres = processValveMaximumAreaSquareMetres;
        ProcessValveCharacteristic = processValveCharacteristic;
        ProcessValveDischargeCoefficient = processValveDischargeCoefficient;
        ProcessValveHeatCapacityRatio = processValveHeatCapacityRatio;
        SteamSpecificGasConstantKjPerKgKelvin = steamSpecificGasConstantKjPerKgKelvin;
        ProcessValveActuatorTimeConstantSeconds = processValveActuatorTimeConstantSeconds;
        InitialHeaderPressureKpaAbsolute = initialHeaderPressureKpaAbsolute;
        FactorySinkPressureKpaAbsolute = factorySinkPressureKpaAbsolute;
        QuadraticLineResistanceKpaPerKgPerSecondSquared =
            quadraticLineResistanceKpaPerKgPerSecondSquared;
        LinearLineResistanceKpaPerKgPerSecond = linearLineResistanceKpaPerKgPerSecond;
        HeaderVolumeCubicMetres = headerVolumeCubicMetres;
        AmbientTemperatureKelvin = ambientTemperatureKelvin;
        AtmosphericPressureKpaAbsolute = atmosphericPressureKpaAbsolute;
        MinimumOpening = minimumOpening;
        MaximumOpening = maximumOpening;
        EqualPercentageRange = equalPercentageRange;
        MinimumHeaderPressureKpaAbsolute = minimumHeaderPressureKpaAbsolute;
        // This value is derived as the smaller of the header minimum and 1 kPa, so it always lies
        // in (0, 1]. A minimum of 0.5 gives 0.5, while 1 or 50 gives 1.
        MinimumWaterPartialPressureKpaAbsolute = Math.Min(
            minimumHeaderPressureKpaAbsolute,
            1d);
        MaximumHeaderPressureKpaAbsolute = maximumHeaderPressureKpaAbsolute;
        MaximumHeaderTemperatureKelvin = maximumHeaderTemperatureKelvin;
        MaximumCouplingIterations = maximumCouplingIterations;
        CouplingRelativeTolerance = couplingRelativeTolerance;
    }

    public double ProcessValveMaximumAreaSquareMetres { get; }

    public ValveCharacteristic ProcessValveCharacteristic { get; }

    public double ProcessValveDischargeCoefficient { get; }

    public double ProcessValveHeatCapacityRatio { get; }

    public double SteamSpecificGasConstantKjPerKgKelvin { get; }

    public double ProcessValveActuatorTimeConstantSeconds { get; }

    public double InitialHeaderPressureKpaAbsolute { get; }

    public double FactorySinkPressureKpaAbsolute { get; }

    public double QuadraticLineResistanceKpaPerKgPerSecondSquared { get; }

    public double LinearLineResistanceKpaPerKgPerSecond { get; }

    public double HeaderVolumeCubicMetres { get; }

    public double AmbientTemperatureKelvin { get; }

    public double AtmosphericPressureKpaAbsolute { get; }

    public double MinimumOpening { get; }

    public double MaximumOpening { get; }

    public double EqualPercentageRange { get; }

    public double MinimumHeaderPressureKpaAbsolute { get; }

    public double MinimumWaterPartialPressureKpaAbsolute { get; }

    public double MaximumHeaderPressureKpaAbsolute { get; }

    public double MaximumHeaderTemperatureKelvin { get; }

    public int MaximumCouplingIterations { get; }

    public double CouplingRelativeTolerance { get; }

    /// <summary>
    /// A null configuration throws ArgumentNullException. An out-of-range configured value reaches
    /// the caller as the constructor's ArgumentOutOfRangeException for that parameter. Most values
    /// come from the outlet section, but ambient conditions come from Environment, the pressure
    /// ceiling from SteamWaterSystem, and the coupling limits from Numerics.
    /// </summary>
    public static SteamOutletParameters FromConfiguration(ZonalPlantConfiguration zonal)
    {
        ArgumentNullException.ThrowIfNull(zonal);
        // The outlet section is read once here and reused for the valve, header and factory line
        // arguments.
        ZonalSteamOutletSystemConfiguration outlet = zonal.SteamOutletSystem;

        return new SteamOutletParameters(
            processValveMaximumAreaSquareMetres: outlet.ProcessValve.MaximumAreaSquareMetres,
            processValveCharacteristic: outlet.ProcessValve.Characteristic,
            processValveDischargeCoefficient: outlet.ProcessValve.DischargeCoefficient,
            processValveHeatCapacityRatio: outlet.ProcessValve.HeatCapacityRatio,

            // Fixed by the current water/steam property model.
            steamSpecificGasConstantKjPerKgKelvin: 0.4615d,

            processValveActuatorTimeConstantSeconds:
                outlet.ProcessValve.ActuatorTimeConstantSeconds,
            initialHeaderPressureKpaAbsolute: outlet.Header.InitialPressureKpaAbsolute,
            factorySinkPressureKpaAbsolute: outlet.FactoryLine.SinkPressureKpaAbsolute,
            quadraticLineResistanceKpaPerKgPerSecondSquared:
                outlet.FactoryLine.QuadraticResistanceKpaPerKgPerSecondSquared,
            linearLineResistanceKpaPerKgPerSecond:
                outlet.FactoryLine.LinearResistanceKpaPerKgPerSecond,
            headerVolumeCubicMetres: outlet.Header.VolumeCubicMetres,
            ambientTemperatureKelvin: zonal.Environment.AmbientTemperatureKelvin,
            atmosphericPressureKpaAbsolute: zonal.Environment.AtmosphericPressureKpaAbsolute,
            equalPercentageRange: outlet.ProcessValve.EqualPercentageRange,
            minimumHeaderPressureKpaAbsolute: outlet.Header.MinimumPressureKpaAbsolute,

            // The physical mixing model requires the process-gas partial pressure not
            // to exceed the header pressure. Its upper guard is therefore the shared
            // steam-state pressure guard rather than an independent executable constant.
            maximumHeaderPressureKpaAbsolute: zonal.SteamWaterSystem.MaximumPressureKpaAbsolute,

            maximumHeaderTemperatureKelvin: outlet.Header.MaximumTemperatureKelvin,
            maximumCouplingIterations: zonal.Numerics.MaximumSteamOutletCouplingIterations,
            couplingRelativeTolerance: zonal.Numerics.SteamOutletCouplingRelativeTolerance);
    }

    /// <summary>
    /// The IsFinite test is needed because a comparison with NaN is always false, so NaN &lt;= 0
    /// alone would let NaN through. Infinity is also rejected, and 0 fails the positive test.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "Value must be finite and positive.");
        }
    }

    /// <summary>
    /// Zero passes this check, unlike RequirePositiveFinite. NaN, either infinity and negative
    /// values throw.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "Value must be finite and non-negative.");
        }
    }
}
