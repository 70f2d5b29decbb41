/*
 * Builds a fixed table of telemetry field descriptors that turn an attemperator snapshot and a
 * feedwater pumping snapshot into named numeric or text values. Each entry pairs a dotted display
 * name, a snake_case metric name and a unit with one reader delegate. Callers pass both snapshots,
 * either of which may be null, to the reader. A missing snapshot or missing nested part yields
 * null rather than throwing, because every reader reaches its value through null-conditional
 * access. Booleans come out as 1 or 0 and enumerations as their ToString text, so a consumer can
 * iterate the list once and emit values uniformly.
 */
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

/// <summary>
/// Static and stateless apart from the one list built by the type initializer, so every caller that
/// reads Fields sees the same descriptors in the same order. Attemperator entries come first, then
/// its control, inlet steam and outlet steam entries, and the feedwater pump entries come last.
/// Attemperator readers use only their first argument and pump readers only their second, so a
/// caller with just one snapshot still gets values for that side and nulls for the other.
/// </summary>
public static class AttemperatorTelemetry
{
    /// <summary>
    /// Creates a numeric descriptor by passing the reader as the numeric delegate and null as the
    /// text delegate, so exactly one reader is set on the result. The boolean flag marks entries
    /// whose reader yields 0 or 1 instead of a measured quantity. Every such entry in the table
    /// passes "-" as its unit. Count entries pass "count" and are not flagged. For example,
    /// Attemperator.EnabledCommand with true reads as 1.0, with false reads as 0.0, and with a null
    /// snapshot reads as null.
    /// </summary>
    private static AttemperatorTelemetryField Number(
        string name,
        string metric,
        string unit,
        bool boolean,
        Func<AttemperatorSnapshot?, FeedwaterPumpingSnapshot?, double?> read) => new(name, metric, unit, boolean, read, null);

    /// <summary>
    /// Creates a text descriptor with the unit fixed to "-", the boolean flag false and a null
    /// numeric reader, so consumers can tell text entries apart by which delegate is present. Text
    /// readers return either a string carried on the snapshot, such as the restriction or limit
    /// text, or the ToString form of a control value such as State, ActiveLimit or SetpointStatus.
    /// When the snapshot or Control is null, the whole chain short-circuits and the reader returns
    /// null instead of calling ToString.
    /// </summary>
    private static AttemperatorTelemetryField Text(
        string name,
        string metric,
        Func<AttemperatorSnapshot?, FeedwaterPumpingSnapshot?, string?> read) =>
        new(name, metric, "-", false, null, read);

    /// <summary>
    /// Array.AsReadOnly wraps the array, so consumers cannot add, remove or replace entries through
    /// the returned list. Each metric name in the table is the snake_case form of its dotted name,
    /// for example Attemperator.Control.ErrorKelvin becomes attemperator_control_error_kelvin. The
    /// boolean readers use `is { } v ? (v ? 1d : 0d) : null` so a null flag stays null instead of
    /// becoming 0. The count readers use `is { } v ? v : null` to unwrap the nullable count before
    /// it widens to double. FinalSteamTemperatureKelvin is reported only when
    /// SteamOut.HasMaterialFlow is true: with no outlet flow it reads as null even though the
    /// snapshot holds a temperature.
    /// </summary>
    public static IReadOnlyList<AttemperatorTelemetryField> Fields { get; } = Array.AsReadOnly(new[]
    {
        Number("Attemperator.EnabledCommand", "attemperator_enabled_command", "-", true,
            (a, p) => a?.EnabledCommand is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.IsOperational", "attemperator_is_operational", "-", true,
            (a, p) => a?.IsOperational is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.RequestedOpeningFraction", "attemperator_requested_opening_fraction", "fraction", false,
            (a, p) => a?.RequestedOpeningFraction),
        Number("Attemperator.EffectiveOpeningFraction", "attemperator_effective_opening_fraction", "fraction", false,
            (a, p) => a?.EffectiveOpeningFraction),
        Number("Attemperator.AttemptedWaterMassFlowKgPerSecond", "attemperator_attempted_water_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => a?.AttemptedWaterMassFlowKgPerSecond),
        Number("Attemperator.AdmittedWaterMassFlowKgPerSecond", "attemperator_admitted_water_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => a?.AdmittedWaterMassFlowKgPerSecond),
        Number("Attemperator.WaterSpecificEnthalpyKjPerKg", "attemperator_water_specific_enthalpy_kj_per_kg", "kJ/kg", false,
            (a, p) => a?.WaterSpecificEnthalpyKjPerKg),
        Number("Attemperator.WaterEnthalpyFlowKw", "attemperator_water_enthalpy_flow_kw", "kW", false,
            (a, p) => a?.WaterEnthalpyFlowKw),
        Number("Attemperator.FinalSteamTemperatureKelvin", "attemperator_final_steam_temperature_kelvin", "K", false,
            (a, p) => a?.SteamOut.HasMaterialFlow == true ? a.FinalSteamTemperatureKelvin : null),
        Number("Attemperator.MinimumOutletTemperatureKelvin", "attemperator_minimum_outlet_temperature_kelvin", "K", false,
            (a, p) => a?.MinimumOutletTemperatureKelvin),
        Number("Attemperator.MaximumThermalWaterMassFlowKgPerSecond", "attemperator_maximum_thermal_water_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => a?.MaximumThermalWaterMassFlowKgPerSecond),
        Number("Attemperator.NozzlePressureSufficient", "attemperator_nozzle_pressure_sufficient", "-", true,
            (a, p) => a?.NozzlePressureSufficient is { } v ? (v ? 1d : 0d) : null),
        Text("Attemperator.Restrictions", "attemperator_restrictions", (a, p) => a?.Restrictions),
        Number("Attemperator.AdmissionEvaluationCount", "attemperator_admission_evaluation_count", "count", false,
            (a, p) => a?.AdmissionEvaluationCount is { } v ? v : null),
        Number("Attemperator.TotalHydraulicEvaluationCount", "attemperator_total_hydraulic_evaluation_count", "count", false,
            (a, p) => a?.TotalHydraulicEvaluationCount is { } v ? v : null),
        Number("Attemperator.MassResidualKgPerSecond", "attemperator_mass_residual_kg_per_second", "kg/s", false,
            (a, p) => a?.MassResidualKgPerSecond),
        Number("Attemperator.EnergyResidualKw", "attemperator_energy_residual_kw", "kW", false,
            (a, p) => a?.EnergyResidualKw),
        Number("Attemperator.PressureResidualKpa", "attemperator_pressure_residual_kpa", "kPa", false,
            (a, p) => a?.PressureResidualKpa),
        Number("Attemperator.Control.PidEnabledCommand", "attemperator_control_pid_enabled_command", "-", true,
            (a, p) => a?.Control?.PidEnabledCommand is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.Control.ManualOpeningCommandFraction", "attemperator_control_manual_opening_command_fraction", "fraction", false,
            (a, p) => a?.Control?.ManualOpeningCommandFraction),
        Number("Attemperator.Control.TemperatureSetpointKelvin", "attemperator_control_temperature_setpoint_kelvin", "K", false,
            (a, p) => a?.Control?.TemperatureSetpointKelvin),
        Number("Attemperator.Control.RequestedOpeningFraction", "attemperator_control_requested_opening_fraction", "fraction", false,
            (a, p) => a?.Control?.RequestedOpeningFraction),
        Number("Attemperator.Control.DynamicOpeningFraction", "attemperator_control_dynamic_opening_fraction", "fraction", false,
            (a, p) => a?.Control?.DynamicOpeningFraction),
        Number("Attemperator.Control.MeasurementAvailable", "attemperator_control_measurement_available", "-", true,
            (a, p) => a?.Control?.MeasurementAvailable is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.Control.MeasurementTemperatureKelvin", "attemperator_control_measurement_temperature_kelvin", "K", false,
            (a, p) => a?.Control?.MeasurementTemperatureKelvin),
        Number("Attemperator.Control.FilteredTemperatureKelvin", "attemperator_control_filtered_temperature_kelvin", "K", false,
            (a, p) => a?.Control?.FilteredTemperatureKelvin),
        Number("Attemperator.Control.ErrorKelvin", "attemperator_control_error_kelvin", "K difference", false,
            (a, p) => a?.Control?.ErrorKelvin),
        Number("Attemperator.Control.IntegralContributionFraction", "attemperator_control_integral_contribution_fraction", "fraction", false,
            (a, p) => a?.Control?.IntegralContributionFraction),
        Number("Attemperator.Control.IntegralActionEnabled", "attemperator_control_integral_action_enabled", "-", true,
            (a, p) => a?.Control?.IntegralActionEnabled is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.Control.TrackingActive", "attemperator_control_tracking_active", "-", true,
            (a, p) => a?.Control?.TrackingActive is { } v ? (v ? 1d : 0d) : null),
        Text("Attemperator.Control.State", "attemperator_control_state", (a, p) => a?.Control?.State.ToString()),
        Text("Attemperator.Control.ActiveLimit", "attemperator_control_active_limit", (a, p) => a?.Control?.ActiveLimit.ToString()),
        Text("Attemperator.Control.SetpointStatus", "attemperator_control_setpoint_status", (a, p) => a?.Control?.SetpointStatus.ToString()),
        Number("Attemperator.Control.PhysicalEvidenceRetained", "attemperator_control_physical_evidence_retained", "-", true,
            (a, p) => a?.Control?.PhysicalEvidenceRetained is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.SteamIn.MassFlowKgPerSecond", "attemperator_steam_in_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => a?.SteamIn?.MassFlowKgPerSecond),
        Number("Attemperator.SteamIn.HasMaterialFlow", "attemperator_steam_in_has_material_flow", "-", true,
            (a, p) => a?.SteamIn?.HasMaterialFlow is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.SteamIn.PressureKpaAbsolute", "attemperator_steam_in_pressure_kpa_absolute", "kPa(a)", false,
            (a, p) => a?.SteamIn?.PressureKpaAbsolute),
        Number("Attemperator.SteamIn.ObservableTemperatureKelvin", "attemperator_steam_in_observable_temperature_kelvin", "K", false,
            (a, p) => a?.SteamIn?.ObservableTemperatureKelvin),
        Number("Attemperator.SteamIn.SpecificEnthalpyKjPerKg", "attemperator_steam_in_specific_enthalpy_kj_per_kg", "kJ/kg", false,
            (a, p) => a?.SteamIn?.SpecificEnthalpyKjPerKg),
        Number("Attemperator.SteamIn.VaporQualityFraction", "attemperator_steam_in_vapor_quality_fraction", "fraction", false,
            (a, p) => a?.SteamIn?.VaporQualityFraction),
        Number("Attemperator.SteamOut.MassFlowKgPerSecond", "attemperator_steam_out_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => a?.SteamOut?.MassFlowKgPerSecond),
        Number("Attemperator.SteamOut.HasMaterialFlow", "attemperator_steam_out_has_material_flow", "-", true,
            (a, p) => a?.SteamOut?.HasMaterialFlow is { } v ? (v ? 1d : 0d) : null),
        Number("Attemperator.SteamOut.PressureKpaAbsolute", "attemperator_steam_out_pressure_kpa_absolute", "kPa(a)", false,
            (a, p) => a?.SteamOut?.PressureKpaAbsolute),
        Number("Attemperator.SteamOut.ObservableTemperatureKelvin", "attemperator_steam_out_observable_temperature_kelvin", "K", false,
            (a, p) => a?.SteamOut?.ObservableTemperatureKelvin),
        Number("Attemperator.SteamOut.SpecificEnthalpyKjPerKg", "attemperator_steam_out_specific_enthalpy_kj_per_kg", "kJ/kg", false,
            (a, p) => a?.SteamOut?.SpecificEnthalpyKjPerKg),
        Number("Attemperator.SteamOut.VaporQualityFraction", "attemperator_steam_out_vapor_quality_fraction", "fraction", false,
            (a, p) => a?.SteamOut?.VaporQualityFraction),
        Number("FeedwaterPump.PumpedMassKg", "feedwater_pump_pumped_mass_kg", "kg", false,
            (a, p) => p?.PumpedMassKg),
        Number("FeedwaterPump.SprayedMassKg", "feedwater_pump_sprayed_mass_kg", "kg", false,
            (a, p) => p?.SprayedMassKg),
        Number("FeedwaterPump.Hydraulics.TotalMassFlowKgPerSecond", "feedwater_pump_hydraulics_total_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => p?.Hydraulics?.TotalMassFlowKgPerSecond),
        Number("FeedwaterPump.Hydraulics.CollectorPressureKpaAbsolute", "feedwater_pump_hydraulics_collector_pressure_kpa_absolute", "kPa(a)", false,
            (a, p) => p?.Hydraulics?.CollectorPressureKpaAbsolute),
        Number("FeedwaterPump.Hydraulics.SolverEvaluationCount", "feedwater_pump_hydraulics_solver_evaluation_count", "count", false,
            (a, p) => p?.Hydraulics?.SolverEvaluationCount is { } v ? v : null),
        Number("FeedwaterPump.Hydraulics.HydraulicSolveCount", "feedwater_pump_hydraulics_hydraulic_solve_count", "count", false,
            (a, p) => p?.Hydraulics?.HydraulicSolveCount is { } v ? v : null),
        Number("FeedwaterPump.Hydraulics.Spray.RequestedOpeningFraction", "feedwater_pump_hydraulics_spray_requested_opening_fraction", "fraction", false,
            (a, p) => p?.Hydraulics.Spray?.RequestedOpeningFraction),
        Number("FeedwaterPump.Hydraulics.Spray.EffectiveOpeningFraction", "feedwater_pump_hydraulics_spray_effective_opening_fraction", "fraction", false,
            (a, p) => p?.Hydraulics.Spray?.EffectiveOpeningFraction),
        Number("FeedwaterPump.Hydraulics.Spray.AttemptedMassFlowKgPerSecond", "feedwater_pump_hydraulics_spray_attempted_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => p?.Hydraulics.Spray?.AttemptedMassFlowKgPerSecond),
        Number("FeedwaterPump.Hydraulics.Spray.MassFlowKgPerSecond", "feedwater_pump_hydraulics_spray_mass_flow_kg_per_second", "kg/s", false,
            (a, p) => p?.Hydraulics.Spray?.MassFlowKgPerSecond),
        Number("FeedwaterPump.Hydraulics.Spray.BackPressureKpaAbsolute", "feedwater_pump_hydraulics_spray_back_pressure_kpa_absolute", "kPa(a)", false,
            (a, p) => p?.Hydraulics.Spray?.BackPressureKpaAbsolute),
        Number("FeedwaterPump.Hydraulics.Spray.LineLossKpa", "feedwater_pump_hydraulics_spray_line_loss_kpa", "kPa", false,
            (a, p) => p?.Hydraulics.Spray?.LineLossKpa),
        Number("FeedwaterPump.Hydraulics.Spray.RegulationLossKpa", "feedwater_pump_hydraulics_spray_regulation_loss_kpa", "kPa", false,
            (a, p) => p?.Hydraulics.Spray?.RegulationLossKpa),
        Number("FeedwaterPump.Hydraulics.Spray.NozzleLossKpa", "feedwater_pump_hydraulics_spray_nozzle_loss_kpa", "kPa", false,
            (a, p) => p?.Hydraulics.Spray?.NozzleLossKpa),
        Number("FeedwaterPump.Hydraulics.Spray.CheckValveLossKpa", "feedwater_pump_hydraulics_spray_check_valve_loss_kpa", "kPa", false,
            (a, p) => p?.Hydraulics.Spray?.CheckValveLossKpa),
        Number("FeedwaterPump.Hydraulics.Spray.StaticElevationKpa", "feedwater_pump_hydraulics_spray_static_elevation_kpa", "kPa", false,
            (a, p) => p?.Hydraulics.Spray?.StaticElevationKpa),
        Number("FeedwaterPump.Hydraulics.Spray.NozzleInletPressureKpaAbsolute", "feedwater_pump_hydraulics_spray_nozzle_inlet_pressure_kpa_absolute", "kPa(a)", false,
            (a, p) => p?.Hydraulics.Spray?.NozzleInletPressureKpaAbsolute),
        Number("FeedwaterPump.Hydraulics.Spray.NozzleInletTemperatureKelvin", "feedwater_pump_hydraulics_spray_nozzle_inlet_temperature_kelvin", "K", false,
            (a, p) => p?.Hydraulics.Spray?.NozzleInletTemperatureKelvin),
        Number("FeedwaterPump.Hydraulics.Spray.SpecificEnthalpyKjPerKg", "feedwater_pump_hydraulics_spray_specific_enthalpy_kj_per_kg", "kJ/kg", false,
            (a, p) => p?.Hydraulics.Spray?.SpecificEnthalpyKjPerKg),
        Number("FeedwaterPump.Hydraulics.Spray.HydraulicResidualKpa", "feedwater_pump_hydraulics_spray_hydraulic_residual_kpa", "kPa", false,
            (a, p) => p?.Hydraulics.Spray?.HydraulicResidualKpa),
        Number("FeedwaterPump.Hydraulics.Spray.NozzlePressureSufficient", "feedwater_pump_hydraulics_spray_nozzle_pressure_sufficient", "-", true,
            (a, p) => p?.Hydraulics.Spray?.NozzlePressureSufficient is { } v ? (v ? 1d : 0d) : null),
        Text("FeedwaterPump.Hydraulics.Spray.Limits", "feedwater_pump_hydraulics_spray_limits", (a, p) => p?.Hydraulics.Spray?.Limits),
    });
}
