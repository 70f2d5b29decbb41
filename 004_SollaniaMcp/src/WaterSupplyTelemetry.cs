/*
 * Publishes a fixed catalogue of telemetry fields that read values from an attemperator snapshot
 * and a sweetwater condenser snapshot, covering the attemperator's water supply, its
 * pressurization stage and the condenser. Each entry pairs a dotted name that mirrors the snapshot
 * property path with a snake_case metric name, a unit string, a flag for values that encode
 * booleans, and a reader delegate. Callers pass both snapshots to every reader, and either may be
 * null; each reader looks at just one of them and yields null when that one is missing. Number and
 * Text build the entries, so each field carries exactly one reader: numeric or text.
 */
using System;
using System.Collections.Generic;
using Sollania.Contracts.Zonal;
namespace Sollania.Mcp;
/// <summary>
/// Static holder for the field catalogue. It keeps no per-call state: the list is built once, when
/// the type is first initialized, and each reader works only on the snapshots passed to it, so the
/// same list serves every caller and every snapshot pair.
/// </summary>
public static class WaterSupplyTelemetry
{
    public static IReadOnlyList<WaterSupplyTelemetryField> Fields { get; } = Array.AsReadOnly(new[]
    {
        Text(
            "Attemperator.WaterSupply.Source",
            "attemperator_water_supply_source",
            (a, _) => a?.WaterSupply.Source.ToString()),
        Number(
            "Attemperator.WaterSupply.AdmittedMassFlowKgPerSecond",
            "attemperator_water_supply_admitted_mass_flow_kg_per_second",
            "kg/s",
            false,
            (a, _) => a?.WaterSupply.AdmittedMassFlowKgPerSecond),
        Number(
            "Attemperator.WaterSupply.NozzleInletPressureKpaAbsolute",
            "attemperator_water_supply_nozzle_inlet_pressure_kpa_absolute",
            "kPa(a)",
            false,
            (a, _) => a?.WaterSupply.NozzleInletPressureKpaAbsolute),
        Number(
            "Attemperator.WaterSupply.NozzleInletTemperatureKelvin",
            "attemperator_water_supply_nozzle_inlet_temperature_kelvin",
            "K",
            false,
            (a, _) => a?.WaterSupply.NozzleInletTemperatureKelvin),
        Number(
            "Attemperator.WaterSupply.SpecificEnthalpyKjPerKg",
            "attemperator_water_supply_specific_enthalpy_kj_per_kg",
            "kJ/kg",
            false,
            (a, _) => a?.WaterSupply.SpecificEnthalpyKjPerKg),
        Number(
            "Attemperator.WaterSupply.NozzlePressureSufficient",
            "attemperator_water_supply_nozzle_pressure_sufficient",
            "-",
            true,
            (a, _) => a?.WaterSupply.NozzlePressureSufficient is { } sufficient ? (sufficient ? 1.0 : 0.0) : null),
        Text(
            "Attemperator.WaterSupply.Restrictions",
            "attemperator_water_supply_restrictions",
            (a, _) => a?.WaterSupply.Restrictions.ToString()),
        Text(
            "Attemperator.WaterSupply.PurityBasis",
            "attemperator_water_supply_purity_basis",
            (a, _) => a?.WaterSupply.PurityBasis),
        Text(
            "Attemperator.WaterSupply.ChemicalQualification",
            "attemperator_water_supply_chemical_qualification",
            (a, _) => a?.WaterSupply.ChemicalQualification),
        Text(
            "Attemperator.WaterSupply.PressurizationBasis",
            "attemperator_water_supply_pressurization_basis",
            (a, _) => a?.WaterSupply.PressurizationBasis),
        Number(
            "Attemperator.WaterSupply.Pressurization.IsActive",
            "attemperator_water_supply_pressurization_is_active",
            "-",
            true,
            (a, _) => a?.WaterSupply.Pressurization.IsActive is { } active ? (active ? 1.0 : 0.0) : null),
        Number(
            "Attemperator.WaterSupply.Pressurization.IsAvailable",
            "attemperator_water_supply_pressurization_is_available",
            "-",
            true,
            (a, _) => a?.WaterSupply.Pressurization.IsAvailable is { } available ? (available ? 1.0 : 0.0) : null),
        Number(
            "Attemperator.WaterSupply.Pressurization.MassFlowKgPerSecond",
            "attemperator_water_supply_pressurization_mass_flow_kg_per_second",
            "kg/s",
            false,
            (a, _) => a?.WaterSupply.Pressurization.MassFlowKgPerSecond),
        Number(
            "Attemperator.WaterSupply.Pressurization.SuctionPressureKpaAbsolute",
            "attemperator_water_supply_pressurization_suction_pressure_kpa_absolute",
            "kPa(a)",
            false,
            (a, _) => a?.WaterSupply.Pressurization.SuctionPressureKpaAbsolute),
        Number(
            "Attemperator.WaterSupply.Pressurization.DischargePressureKpaAbsolute",
            "attemperator_water_supply_pressurization_discharge_pressure_kpa_absolute",
            "kPa(a)",
            false,
            (a, _) => a?.WaterSupply.Pressurization.DischargePressureKpaAbsolute),
        Number(
            "Attemperator.WaterSupply.Pressurization.DifferentialPressureKpa",
            "attemperator_water_supply_pressurization_differential_pressure_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.DifferentialPressureKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.SuctionTemperatureKelvin",
            "attemperator_water_supply_pressurization_suction_temperature_kelvin",
            "K",
            false,
            (a, _) => a?.WaterSupply.Pressurization.SuctionTemperatureKelvin),
        Number(
            "Attemperator.WaterSupply.Pressurization.NozzleInletPressureKpaAbsolute",
            "attemperator_water_supply_pressurization_nozzle_inlet_pressure_kpa_absolute",
            "kPa(a)",
            false,
            (a, _) => a?.WaterSupply.Pressurization.NozzleInletPressureKpaAbsolute),
        Number(
            "Attemperator.WaterSupply.Pressurization.NozzleInletTemperatureKelvin",
            "attemperator_water_supply_pressurization_nozzle_inlet_temperature_kelvin",
            "K",
            false,
            (a, _) => a?.WaterSupply.Pressurization.NozzleInletTemperatureKelvin),
        Number(
            "Attemperator.WaterSupply.Pressurization.SpraySpecificEnthalpyKjPerKg",
            "attemperator_water_supply_pressurization_spray_specific_enthalpy_kj_per_kg",
            "kJ/kg",
            false,
            (a, _) => a?.WaterSupply.Pressurization.SpraySpecificEnthalpyKjPerKg),
        Number(
            "Attemperator.WaterSupply.Pressurization.InletLossKpa",
            "attemperator_water_supply_pressurization_inlet_loss_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.InletLossKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.LineLossKpa",
            "attemperator_water_supply_pressurization_line_loss_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.LineLossKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.RegulationLossKpa",
            "attemperator_water_supply_pressurization_regulation_loss_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.RegulationLossKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.NozzleLossKpa",
            "attemperator_water_supply_pressurization_nozzle_loss_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.NozzleLossKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.CheckValveLossKpa",
            "attemperator_water_supply_pressurization_check_valve_loss_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.CheckValveLossKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.ElevationPressureKpa",
            "attemperator_water_supply_pressurization_elevation_pressure_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.ElevationPressureKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.HydraulicResidualKpa",
            "attemperator_water_supply_pressurization_hydraulic_residual_kpa",
            "kPa",
            false,
            (a, _) => a?.WaterSupply.Pressurization.HydraulicResidualKpa),
        Number(
            "Attemperator.WaterSupply.Pressurization.WaterEnergyResidualKw",
            "attemperator_water_supply_pressurization_water_energy_residual_kw",
            "kW",
            false,
            (a, _) => a?.WaterSupply.Pressurization.WaterEnergyResidualKw),
        Number(
            "Attemperator.WaterSupply.Pressurization.ElectricalResidualKw",
            "attemperator_water_supply_pressurization_electrical_residual_kw",
            "kW",
            false,
            (a, _) => a?.WaterSupply.Pressurization.ElectricalResidualKw),
        Number(
            "Attemperator.WaterSupply.Pressurization.HydraulicPowerKw",
            "attemperator_water_supply_pressurization_hydraulic_power_kw",
            "kW",
            false,
            (a, _) => a?.WaterSupply.Pressurization.HydraulicPowerKw),
        Number(
            "Attemperator.WaterSupply.Pressurization.WaterPowerKw",
            "attemperator_water_supply_pressurization_water_power_kw",
            "kW",
            false,
            (a, _) => a?.WaterSupply.Pressurization.WaterPowerKw),
        Number(
            "Attemperator.WaterSupply.Pressurization.ElectricalPowerKw",
            "attemperator_water_supply_pressurization_electrical_power_kw",
            "kW",
            false,
            (a, _) => a?.WaterSupply.Pressurization.ElectricalPowerKw),
        Number(
            "Attemperator.WaterSupply.Pressurization.MotorLossPowerKw",
            "attemperator_water_supply_pressurization_motor_loss_power_kw",
            "kW",
            false,
            (a, _) => a?.WaterSupply.Pressurization.MotorLossPowerKw),
        Number(
            "Attemperator.WaterSupply.Pressurization.ElevationPowerKw",
            "attemperator_water_supply_pressurization_elevation_power_kw",
            "kW",
            false,
            (a, _) => a?.WaterSupply.Pressurization.ElevationPowerKw),
        Number(
            "Attemperator.WaterSupply.Pressurization.SuppliedMassKg",
            "attemperator_water_supply_pressurization_supplied_mass_kg",
            "kg",
            false,
            (a, _) => a?.WaterSupply.Pressurization.SuppliedMassKg),
        Number(
            "Attemperator.WaterSupply.Pressurization.HydraulicEnergyKj",
            "attemperator_water_supply_pressurization_hydraulic_energy_kj",
            "kJ",
            false,
            (a, _) => a?.WaterSupply.Pressurization.HydraulicEnergyKj),
        Number(
            "Attemperator.WaterSupply.Pressurization.WaterEnergyKj",
            "attemperator_water_supply_pressurization_water_energy_kj",
            "kJ",
            false,
            (a, _) => a?.WaterSupply.Pressurization.WaterEnergyKj),
        Number(
            "Attemperator.WaterSupply.Pressurization.ElectricalEnergyKj",
            "attemperator_water_supply_pressurization_electrical_energy_kj",
            "kJ",
            false,
            (a, _) => a?.WaterSupply.Pressurization.ElectricalEnergyKj),
        Number(
            "Attemperator.WaterSupply.Pressurization.MotorLossEnergyKj",
            "attemperator_water_supply_pressurization_motor_loss_energy_kj",
            "kJ",
            false,
            (a, _) => a?.WaterSupply.Pressurization.MotorLossEnergyKj),
        Number(
            "Attemperator.WaterSupply.Pressurization.ElevationEnergyKj",
            "attemperator_water_supply_pressurization_elevation_energy_kj",
            "kJ",
            false,
            (a, _) => a?.WaterSupply.Pressurization.ElevationEnergyKj),
        Text(
            "Attemperator.WaterSupply.Pressurization.Restrictions",
            "attemperator_water_supply_pressurization_restrictions",
            (a, _) => a?.WaterSupply.Pressurization.Restrictions.ToString()),
        Number(
            "SweetwaterCondenser.IsActive",
            "sweetwater_condenser_is_active",
            "-",
            true,
            (_, c) => c?.IsActive is { } active ? (active ? 1.0 : 0.0) : null),
        Text(
            "SweetwaterCondenser.Restrictions",
            "sweetwater_condenser_restrictions",
            (_, c) => c?.Restrictions.ToString()),
        Number(
            "SweetwaterCondenser.DrumPressureKpaAbsolute",
            "sweetwater_condenser_drum_pressure_kpa_absolute",
            "kPa(a)",
            false,
            (_, c) => c?.DrumPressureKpaAbsolute),
        Number(
            "SweetwaterCondenser.CondenserPressureKpaAbsolute",
            "sweetwater_condenser_condenser_pressure_kpa_absolute",
            "kPa(a)",
            false,
            (_, c) => c?.CondenserPressureKpaAbsolute),
        Number(
            "SweetwaterCondenser.AvailableDrumSteamMassFlowKgPerSecond",
            "sweetwater_condenser_available_drum_steam_mass_flow_kg_per_second",
            "kg/s",
            false,
            (_, c) => c?.AvailableDrumSteamMassFlowKgPerSecond),
        Number(
            "SweetwaterCondenser.ExtractedSteamMassFlowKgPerSecond",
            "sweetwater_condenser_extracted_steam_mass_flow_kg_per_second",
            "kg/s",
            false,
            (_, c) => c?.ExtractedSteamMassFlowKgPerSecond),
        Number(
            "SweetwaterCondenser.CondensateMassFlowKgPerSecond",
            "sweetwater_condenser_condensate_mass_flow_kg_per_second",
            "kg/s",
            false,
            (_, c) => c?.CondensateMassFlowKgPerSecond),
        Number(
            "SweetwaterCondenser.ExtractedSteamSpecificEnthalpyKjPerKg",
            "sweetwater_condenser_extracted_steam_specific_enthalpy_kj_per_kg",
            "kJ/kg",
            false,
            (_, c) => c?.ExtractedSteamSpecificEnthalpyKjPerKg),
        Number(
            "SweetwaterCondenser.HotInletTemperatureKelvin",
            "sweetwater_condenser_hot_inlet_temperature_kelvin",
            "K",
            false,
            (_, c) => c?.HotInletTemperatureKelvin),
        Number(
            "SweetwaterCondenser.HotInletVaporQuality",
            "sweetwater_condenser_hot_inlet_vapor_quality",
            "fraction",
            false,
            (_, c) => c?.HotInletVaporQuality),
        Number(
            "SweetwaterCondenser.CondensateSpecificEnthalpyKjPerKg",
            "sweetwater_condenser_condensate_specific_enthalpy_kj_per_kg",
            "kJ/kg",
            false,
            (_, c) => c?.CondensateSpecificEnthalpyKjPerKg),
        Number(
            "SweetwaterCondenser.CondensateTemperatureKelvin",
            "sweetwater_condenser_condensate_temperature_kelvin",
            "K",
            false,
            (_, c) => c?.CondensateTemperatureKelvin),
        Number(
            "SweetwaterCondenser.FeedwaterInletTemperatureKelvin",
            "sweetwater_condenser_feedwater_inlet_temperature_kelvin",
            "K",
            false,
            (_, c) => c?.FeedwaterInletTemperatureKelvin),
        Number(
            "SweetwaterCondenser.FeedwaterOutletTemperatureKelvin",
            "sweetwater_condenser_feedwater_outlet_temperature_kelvin",
            "K",
            false,
            (_, c) => c?.FeedwaterOutletTemperatureKelvin),
        Number(
            "SweetwaterCondenser.MinimumApproachKelvin",
            "sweetwater_condenser_minimum_approach_kelvin",
            "K",
            false,
            (_, c) => c?.MinimumApproachKelvin),
        Number(
            "SweetwaterCondenser.FeedwaterMassFlowKgPerSecond",
            "sweetwater_condenser_feedwater_mass_flow_kg_per_second",
            "kg/s",
            false,
            (_, c) => c?.FeedwaterMassFlowKgPerSecond),
        Number(
            "SweetwaterCondenser.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg",
            "sweetwater_condenser_post_economizer_feedwater_specific_enthalpy_kj_per_kg",
            "kJ/kg",
            false,
            (_, c) => c?.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg),
        Number(
            "SweetwaterCondenser.PostCondenserFeedwaterSpecificEnthalpyKjPerKg",
            "sweetwater_condenser_post_condenser_feedwater_specific_enthalpy_kj_per_kg",
            "kJ/kg",
            false,
            (_, c) => c?.PostCondenserFeedwaterSpecificEnthalpyKjPerKg),
        Number(
            "SweetwaterCondenser.HeatToFeedwaterKw",
            "sweetwater_condenser_heat_to_feedwater_kw",
            "kW",
            false,
            (_, c) => c?.HeatToFeedwaterKw),
        Number(
            "SweetwaterCondenser.AvailableConductanceKwPerKelvin",
            "sweetwater_condenser_available_conductance_kw_per_kelvin",
            "kW/K",
            false,
            (_, c) => c?.AvailableConductanceKwPerKelvin),
        Number(
            "SweetwaterCondenser.RequiredConductanceKwPerKelvin",
            "sweetwater_condenser_required_conductance_kw_per_kelvin",
            "kW/K",
            false,
            (_, c) => c?.RequiredConductanceKwPerKelvin),
        Number(
            "SweetwaterCondenser.ColdSidePressureLossKpa",
            "sweetwater_condenser_cold_side_pressure_loss_kpa",
            "kPa",
            false,
            (_, c) => c?.ColdSidePressureLossKpa),
        Number(
            "SweetwaterCondenser.MassResidualKgPerSecond",
            "sweetwater_condenser_mass_residual_kg_per_second",
            "kg/s",
            false,
            (_, c) => c?.MassResidualKgPerSecond),
        Number(
            "SweetwaterCondenser.ColdSideEnergyResidualKw",
            "sweetwater_condenser_cold_side_energy_residual_kw",
            "kW",
            false,
            (_, c) => c?.ColdSideEnergyResidualKw),
        Number(
            "SweetwaterCondenser.HotSideEnergyResidualKw",
            "sweetwater_condenser_hot_side_energy_residual_kw",
            "kW",
            false,
            (_, c) => c?.HotSideEnergyResidualKw),
        Number(
            "SweetwaterCondenser.ExtractionEnergyResidualKw",
            "sweetwater_condenser_extraction_energy_residual_kw",
            "kW",
            false,
            (_, c) => c?.ExtractionEnergyResidualKw)
    });

    /// <summary>
    /// Builds a numeric field: name, metric, unit and boolean flag are passed straight through, the
    /// delegate goes in the numeric reader slot, and the text reader slot is null. The boolean flag
    /// is supplied by the caller, and only the entries whose readers map a bool to 1.0 or 0.0 set
    /// it to true. A reader may return null, which stands for "no value", such as when the snapshot
    /// it reads is absent; it is not zero.
    /// </summary>
    private static WaterSupplyTelemetryField Number(
        string name,
        string metric,
        string unit,
        bool boolean,
        Func<AttemperatorSnapshot?, SweetwaterCondenserSnapshot?, double?> read)
        => new(name, metric, unit, boolean, read, null);

    /// <summary>
    /// Builds a text field. It fixes the unit to "-" and the boolean flag to false, leaves the
    /// numeric reader slot null, and puts the delegate in the text reader slot. It is the mirror of
    /// Number, so a consumer can tell the two kinds of field apart by which reader is non-null.
    /// Text readers may also return null when their snapshot is missing.
    /// </summary>
    private static WaterSupplyTelemetryField Text(
        string name,
        string metric,
        Func<AttemperatorSnapshot?, SweetwaterCondenserSnapshot?, string?> read)
        => new(name, metric, "-", false, null, read);
}
