/*
 * Describes a feedwater pump and its flow path as a set of parameters, along with the value types
 * that carry water mass, enthalpy and solids across a tank boundary. The parameters are copied
 * from a zonal configuration and give two derived quantities: a quadratic pump-curve coefficient
 * and a static head pressure. Validate checks each field against an inclusive finite range, then
 * checks that the fields agree with each other. Nothing in the factory validates automatically, so
 * callers run Validate after building an instance.
 */
using Sollania.Contracts.Zonal;
namespace Sollania.Engine.Simulation.Zonal.Feedwater;

public sealed record FeedwaterPumpingParameters
{
    public required double ReferenceWaterDensityKgPerCubicMetre { get; init; }
    public required double ShutoffDifferentialPressureKpa { get; init; }
    public required double RatedMassFlowKgPerSecond { get; init; }
    public required double RatedDifferentialPressureKpa { get; init; }
    public required double SuctionResistanceKpaPerMassFlowSquared { get; init; }
    public required double DischargeLineResistanceKpaPerMassFlowSquared { get; init; }
    public required double EconomizerResistanceKpaPerMassFlowSquared { get; init; }
    public required double ValveFullOpenResistanceKpaPerMassFlowSquared { get; init; }
    public required double StaticElevationMetres { get; init; }
    public required double CheckValveCrackingPressureKpa { get; init; }
    public required double StartRampSeconds { get; init; }
    public required double StopRampSeconds { get; init; }
    public required double PressureSufficientOnMarginKpa { get; init; }
    public required double PressureSufficientOffMarginKpa { get; init; }
    public required double HydraulicEfficiencyFraction { get; init; }
    public required double MotorEfficiencyFraction { get; init; }
    public required double ShutoffShaftPowerKw { get; init; }
    public required double MotorNoLoadLossFraction { get; init; }
    public required double MaximumModeledMassFlowKgPerSecond { get; init; }
    public required double MinimumLiquidSubcoolingKelvin { get; init; }
    /// <summary>
    /// Copies every configuration field one-to-one without calling Validate, so an inconsistent
    /// configuration passes through unchanged until Validate is invoked.
    /// </summary>
    public static FeedwaterPumpingParameters FromConfiguration(ZonalFeedwaterPumpingConfiguration value) => new()
    {
        ReferenceWaterDensityKgPerCubicMetre = value.ReferenceWaterDensityKgPerCubicMetre,
        ShutoffDifferentialPressureKpa = value.ShutoffDifferentialPressureKpa,
        RatedMassFlowKgPerSecond = value.RatedMassFlowKgPerSecond,
        RatedDifferentialPressureKpa = value.RatedDifferentialPressureKpa,
        SuctionResistanceKpaPerMassFlowSquared = value.SuctionResistanceKpaPerMassFlowSquared,
        DischargeLineResistanceKpaPerMassFlowSquared = value.DischargeLineResistanceKpaPerMassFlowSquared,
        EconomizerResistanceKpaPerMassFlowSquared = value.EconomizerResistanceKpaPerMassFlowSquared,
        ValveFullOpenResistanceKpaPerMassFlowSquared = value.ValveFullOpenResistanceKpaPerMassFlowSquared,
        StaticElevationMetres = value.StaticElevationMetres,
        CheckValveCrackingPressureKpa = value.CheckValveCrackingPressureKpa,
        StartRampSeconds = value.StartRampSeconds,
        StopRampSeconds = value.StopRampSeconds,
        PressureSufficientOnMarginKpa = value.PressureSufficientOnMarginKpa,
        PressureSufficientOffMarginKpa = value.PressureSufficientOffMarginKpa,
        HydraulicEfficiencyFraction = value.HydraulicEfficiencyFraction,
        MotorEfficiencyFraction = value.MotorEfficiencyFraction,
        ShutoffShaftPowerKw = value.ShutoffShaftPowerKw,
        MotorNoLoadLossFraction = value.MotorNoLoadLossFraction,
        MaximumModeledMassFlowKgPerSecond = value.MaximumModeledMassFlowKgPerSecond,
        MinimumLiquidSubcoolingKelvin = value.MinimumLiquidSubcoolingKelvin
    };
    /// <summary>
    /// This is the coefficient k for which shutoff minus k times flow squared equals the rated
    /// pressure at rated flow. For example, a shutoff of 1200 kPa and a rated 1000 kPa at 10 kg/s
    /// give 200 / 100 = 2 kPa per (kg/s)². Validate keeps this positive by requiring rated pressure
    /// below shutoff and a rated flow above zero.
    /// </summary>
    public double CurveResistance => (ShutoffDifferentialPressureKpa - RatedDifferentialPressureKpa)
        / (RatedMassFlowKgPerSecond * RatedMassFlowKgPerSecond);
    /// <summary>
    /// Computes density times standard gravity times elevation, which gives pascals, then divides
    /// by 1000 to get kPa. For example, 1000 kg/m³ at 10 m gives 98.0665 kPa.
    /// </summary>
    public double StaticPressureKpa => ReferenceWaterDensityKgPerCubicMetre * 9.80665
        * StaticElevationMetres / 1000d;
    /// <summary>
    /// Runs the per-field ranges first, so the later division by density and hydraulic efficiency
    /// always has operands of at least 100 and 0.01.
    /// </summary>
    public void Validate()
    {
        Range(ReferenceWaterDensityKgPerCubicMetre, 100d, 2000d,
            nameof(ReferenceWaterDensityKgPerCubicMetre));
        Range(ShutoffDifferentialPressureKpa, 1e-6d, 19999d,
            nameof(ShutoffDifferentialPressureKpa));
        Range(RatedMassFlowKgPerSecond, 1e-6d, 1000d,
            nameof(RatedMassFlowKgPerSecond));
        Range(RatedDifferentialPressureKpa, 1e-6d, 19999d,
            nameof(RatedDifferentialPressureKpa));
        Range(SuctionResistanceKpaPerMassFlowSquared, 0d, 1_000_000d,
            nameof(SuctionResistanceKpaPerMassFlowSquared));
        Range(DischargeLineResistanceKpaPerMassFlowSquared, 0d, 1_000_000d,
            nameof(DischargeLineResistanceKpaPerMassFlowSquared));
        Range(EconomizerResistanceKpaPerMassFlowSquared, 0d, 1_000_000d,
            nameof(EconomizerResistanceKpaPerMassFlowSquared));
        Range(ValveFullOpenResistanceKpaPerMassFlowSquared, 1e-9d, 1_000_000d,
            nameof(ValveFullOpenResistanceKpaPerMassFlowSquared));
        Range(StaticElevationMetres, 0d, 1000d, nameof(StaticElevationMetres));
        Range(CheckValveCrackingPressureKpa, 0d, 10000d,
            nameof(CheckValveCrackingPressureKpa));
        Range(StartRampSeconds, 0.001d, 3600d,
            nameof(StartRampSeconds));
        Range(StopRampSeconds, 0.001d, 3600d,
            nameof(StopRampSeconds));
        Range(PressureSufficientOffMarginKpa, 0d, 19999d,
            nameof(PressureSufficientOffMarginKpa));
        Range(PressureSufficientOnMarginKpa, 1e-6d, 20000d,
            nameof(PressureSufficientOnMarginKpa));
        Range(HydraulicEfficiencyFraction, 0.01d, 1d, nameof(HydraulicEfficiencyFraction));
        Range(MotorEfficiencyFraction, 0.01d, 1d, nameof(MotorEfficiencyFraction));
        Range(ShutoffShaftPowerKw, 1e-6d, 100_000_000d,
            nameof(ShutoffShaftPowerKw));
        Range(MotorNoLoadLossFraction, 0.01d, 0.99d, nameof(MotorNoLoadLossFraction));
        Range(MaximumModeledMassFlowKgPerSecond, 1e-6d, 1000d,
            nameof(MaximumModeledMassFlowKgPerSecond));
        Range(MinimumLiquidSubcoolingKelvin, 0.001d, 100d,
            nameof(MinimumLiquidSubcoolingKelvin));
        // The cross-checks need three things: a falling curve from shutoff to the rated point, a
        // rated flow inside the modelled flow domain, and an on margin strictly above the off
        // margin so the two thresholds form a real hysteresis band.
        if (RatedDifferentialPressureKpa >= ShutoffDifferentialPressureKpa
            || RatedMassFlowKgPerSecond > MaximumModeledMassFlowKgPerSecond
            || PressureSufficientOnMarginKpa <= PressureSufficientOffMarginKpa)
        {
            throw new ArgumentException("Pump curve, pressure domain, rated flow or hysteresis thresholds are inconsistent.");
        }
        // Computes rated shaft power in kW: kg/s divided by kg/m³ gives m³/s, m³/s times kPa gives
        // kW, and dividing by hydraulic efficiency gives shaft power. For example, 10 kg/s, 1000
        // kg/m³, 500 kPa and 0.5 give 0.01 × 500 / 0.5 = 10 kW.
        var zero = RatedMassFlowKgPerSecond / ReferenceWaterDensityKgPerCubicMetre
            * RatedDifferentialPressureKpa / HydraulicEfficiencyFraction;
        if (ShutoffShaftPowerKw > zero)
            throw new ArgumentException("Zero-flow shaft power must not exceed rated shaft power.",
                nameof(ShutoffShaftPowerKw));
    }
    /// <summary>
    /// Both bounds are inclusive. The IsFinite test rejects NaN and infinities, which would
    /// otherwise slip past both comparisons in NaN's case. The "R" format prints the bounds so they
    /// round-trip exactly.
    /// </summary>
    internal static void Range(double value, double minimum, double maximum, string name)
    {
        if (!double.IsFinite(value) || value < minimum || value > maximum)
            throw new ArgumentOutOfRangeException(name, value,
                $"Value must be finite and in [{minimum:R}, {maximum:R}].");
    }
}
/// <summary>
/// Groups one quantity of transferred water as its mass, total enthalpy and dissolved or suspended
/// solids mass, in kg, kJ and kg.
/// </summary>
public readonly record struct FeedwaterTransfer(double MassKg, double EnthalpyKj, double SolidsKg);
/// <summary>
/// Pairs the returned water with its pressure, a reserved volume in cubic metres and a flag that
/// turns off makeup.
/// </summary>
public readonly record struct FeedwaterTankBoundary(
    FeedwaterTransfer Return,
    double ReturnPressureKpa,
    double ReservedVolumeCubicMetres,
    bool DisableMakeup);
