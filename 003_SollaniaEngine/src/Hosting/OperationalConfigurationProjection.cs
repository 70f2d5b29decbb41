/*
 * Builds a new Configuration from a ZonalPlantConfiguration by copying or unit-converting fields
 * one by one. It starts from the object Configuration.Normalize returns for null, so every field
 * not assigned here keeps that value. Create handles the scalar fields itself. It hands each fuel
 * block to ProjectFuel, which mixes physical moisture with operational display settings. It hands
 * the two automatic scenario ranges to ProjectRange, which fills either the consumption or the
 * moisture fields of the same ActivitySim object. No state is kept between calls, and each call
 * returns a fresh object.
 */
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Hosting;

public static class OperationalConfigurationProjection
{
    /// <summary>
    /// Divisor from kilopascals to bar; for example, 101.325 kPa absolute becomes 1.01325 bar.
    /// </summary>
    private const double KilopascalsPerBar = 100.0;

    public static Configuration Create(ZonalPlantConfiguration source)
    {
        // Throws ArgumentNullException before any field is read.
        ArgumentNullException.ThrowIfNull(source);
        var operational = source.Operational;
        // Calling Normalize with null gives the base object, and it supplies every field that is
        // not copied below.
        var converted = Configuration.Normalize(null);
        // Absolute pressure in kPa is stored in bar; for example, 100 kPa gives 1.0.
        converted.Atmosphere.Pressure = source.Environment.AtmosphericPressureKpaAbsolute / KilopascalsPerBar;
        converted.Atmosphere.Temperature = ThermalUnitConversions.KelvinToCelsius(source.Environment.AmbientTemperatureKelvin);
        converted.Boiler.ReservoirVolume = source.SteamWaterSystem.DrumVolumeCubicMetres;
        converted.Boiler.WaterMass = source.SteamWaterSystem.InitialWaterMassKg;
        // Maximum drum pressure uses the same absolute kPa to bar scaling as atmospheric pressure.
        converted.Boiler.MaxPressure = source.SteamWaterSystem.MaximumPressureKpaAbsolute / KilopascalsPerBar;
        converted.Boiler.MaxSteamFlow = source.Instrumentation.SteamFlowMaximumKgPerSecond;
        converted.Boiler.MaxWaterFeed = source.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond;
        converted.Boiler.MaxWaterPurge = source.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond;
        // Each fuel slot gets a newly created FuelConfig. Any FuelConfig field other than the four
        // set in ProjectFuel therefore takes the type's own default, not what Normalize produced.
        converted.Fuel = ProjectFuel(source.Combustion.BaseFuel, operational.BaseFuel);
        converted.FuelAssist = ProjectFuel(source.Combustion.AssistFuel, operational.AssistFuel);
        converted.Burner.CoFiringEnabled = operational.StartupControls.CoFiringEnabled;
        converted.Burner.LambdaAtZero = operational.BaseFuel.MinimumLoadExcessAirRatio;
        converted.Burner.LambdaAtFull = operational.BaseFuel.FullLoadExcessAirRatio;
        // The biomass full-load ratio reuses the base fuel's full-load ratio, and its gain is
        // fixed at zero, so the source has no separate biomass setting for these two fields.
        converted.Burner.LambdaAtFull_biomass_base = operational.BaseFuel.FullLoadExcessAirRatio;
        converted.Burner.LambdaAtFull_biomass_gain = 0.0;
        converted.Burner.TauActBase = operational.BaseFuel.ActuatorPrimaryTimeConstantSeconds;
        converted.Burner.TauActBase2 = operational.BaseFuel.ActuatorSecondaryTimeConstantSeconds;
        converted.Burner.SlewPerSecBase = operational.BaseFuel.ActuatorSlewPerSecond;
        converted.Burner.TauActAssist = operational.AssistFuel.ActuatorPrimaryTimeConstantSeconds;
        converted.Burner.TauActAssist2 = operational.AssistFuel.ActuatorSecondaryTimeConstantSeconds;
        converted.Burner.SlewPerSecAssist = operational.AssistFuel.ActuatorSlewPerSecond;
        converted.PidControl.WaterKp = operational.Controllers.WaterLevel.ProportionalGain;
        converted.PidControl.WaterKi = operational.Controllers.WaterLevel.IntegralGain;
        converted.PidControl.WaterKd = operational.Controllers.WaterLevel.DerivativeGain;
        converted.PidControl.WaterKb = operational.Controllers.WaterLevel.AntiWindupGain;
        converted.PidControl.PressureKp = operational.Controllers.Pressure.ProportionalGain;
        converted.PidControl.PressureKi = operational.Controllers.Pressure.IntegralGain;
        converted.PidControl.PressureKd = operational.Controllers.Pressure.DerivativeGain;
        converted.PidControl.PressureKb = operational.Controllers.Pressure.AntiWindupGain;
        converted.WaterFeed.TauAct = operational.Feedwater.ActuatorPrimaryTimeConstantSeconds;
        converted.WaterFeed.TauAct2 = operational.Feedwater.ActuatorSecondaryTimeConstantSeconds;
        converted.Dome.Volume = source.DrumLevelDynamics.DomeVolumeCubicMetres;
        converted.Dome.Area = source.DrumLevelDynamics.DomeAreaSquareMetres;
        converted.Dome.InventoryFrac = source.DrumLevelDynamics.InventoryFraction;
        converted.Dome.FlashImpactFrac = source.DrumLevelDynamics.FlashImpactFraction;
        converted.Dome.FeedImpactFrac = source.DrumLevelDynamics.FeedImpactFraction;
        converted.Dome.FalseMax = source.DrumLevelDynamics.MaximumFalseLevelMetres;
        converted.Dome.TauFalse = source.DrumLevelDynamics.FalseLevelTimeConstantSeconds;
        converted.Dome.ZetaFlash = source.DrumLevelDynamics.FlashGain;
        converted.Dome.ZetaFeed = source.DrumLevelDynamics.FeedGain;
        converted.Dome.DTrefFeed = source.DrumLevelDynamics.FeedSubcoolingReferenceKelvin;
        converted.Tds.Pid = operational.StartupControls.TdsPidEnabled;
        converted.Tds.Intermittent = operational.Tds.IntermittentBlowdownEnabled;
        converted.Tds.IntermBdownTime = operational.Tds.MinimumOpenTimeSeconds;
        converted.Tds.Setpoint = operational.Tds.SetpointPpm;
        converted.Tds.Band = operational.Tds.DeadbandPpm;
        converted.Tds.Kp = operational.Tds.ProportionalGain;
        converted.Tds.Ki = operational.Tds.IntegralGain;
        converted.Tds.ValveTau = operational.Tds.ValveTimeConstantSeconds;
        converted.Tds.ValveSlew = operational.Tds.ValveSlewPerSecond;
        // Both ranges land in the same ActivitySim object, and the flag picks which field group is
        // written, so the two calls do not overwrite each other.
        ProjectRange(operational.AutomaticScenarios.SteamConsumption, converted.ActivitySim, false);
        ProjectRange(operational.AutomaticScenarios.FuelMoistureVariationPercent, converted.ActivitySim, true);
        converted.General.TargetGlobalQuality = source.Instrumentation.GlobalQualityMaximumFraction;
        converted.General.LiquidWaterLevelCenter = source.DrumLevelDynamics.CenterLevelFraction;
        converted.General.LiquidWaterLevelSpan = source.ControlDynamics.WaterLevelControlSpanFraction;
        // Alarm limits are copied unscaled: water level stays in millimetres and pressure in bar
        // gauge, unlike the absolute kPa fields above that are divided into bar.
        converted.General.WaterLevelAlarmMin = operational.Alarms.WaterLevelMinimumMillimetres;
        converted.General.WaterLevelAlarmMax = operational.Alarms.WaterLevelMaximumMillimetres;
        converted.General.PressureAlarmMin = operational.Alarms.PressureMinimumBarGauge;
        converted.General.PressureAlarmMax = operational.Alarms.PressureMaximumBarGauge;
        converted.General.PressGauDisplayMin = source.Instrumentation.PressureGaugeDisplayMinimumBarGauge;
        converted.General.PressGauDisplayMax = source.Instrumentation.PressureGaugeDisplayMaximumBarGauge;
        converted.General.PressGauMajorTicks = source.Instrumentation.PressureGaugeMajorTickCount;
        converted.General.PressGauMinorTicks = source.Instrumentation.PressureGaugeMinorTicksPerMajor;
        converted.General.PressGauGreenStart = source.Instrumentation.PressureGaugeGreenRangeStartBarGauge;
        converted.General.PressGauGreenEnd = source.Instrumentation.PressureGaugeGreenRangeEndBarGauge;
        converted.General.PressGauRedStart = source.Instrumentation.PressureGaugeRedRangeStartBarGauge;
        converted.General.PressGauRedEnd = source.Instrumentation.PressureGaugeRedRangeEndBarGauge;
        converted.Information.CustomerName = operational.Information.CustomerName;
        converted.Information.BoilerId = operational.Information.BoilerId;
        // A creation date string that fails to parse falls back to today's date instead of
        // throwing. DateTime.TryParse uses the current culture, so the same text can parse
        // differently under another culture setting.
        converted.Information.CreationDate = DateTime.TryParse(operational.Information.CreationDate, out var creation) ? creation : DateTime.Today;
        return converted;
    }

    /// <summary>
    /// Display unit, density and fuel kind come from the operational block, while wet-basis
    /// moisture comes from the physical combustion block.
    /// </summary>
    private static Configuration.FuelConfig ProjectFuel(ZonalFuelConfiguration physical, ZonalFuelOperationConfiguration operation) => new()
    {
        FuelFlowUnit = operation.DisplayFlowUnit,
        Density = operation.DisplayDensityKgPerCubicMetre,
        Kind = operation.Kind,
        Moisture_wb = physical.MoistureMassFractionAsReceived
    };

    /// <summary>
    /// When moisture is true, this writes the four Moisture fields and returns early. When false,
    /// it writes the four Consumption fields. Either way, the other group is left untouched.
    /// </summary>
    private static void ProjectRange(ZonalAutomaticRangeConfiguration source, Configuration.ActivitySimConfig target, bool moisture)
    {
        if (moisture) { target.MoistureMinVal = source.MinimumValue; target.MoistureMaxVal = source.MaximumValue; target.MoistureMinSeg = source.MinimumSegmentSeconds; target.MoistureMaxSeg = source.MaximumSegmentSeconds; return; }
        target.ConsumptionMinVal = source.MinimumValue; target.ConsumptionMaxVal = source.MaximumValue; target.ConsumptionMinSeg = source.MinimumSegmentSeconds; target.ConsumptionMaxSeg = source.MaximumSegmentSeconds;
    }
}
