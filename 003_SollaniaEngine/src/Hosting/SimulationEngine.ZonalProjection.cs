/*
 * Copies one zonal plant step result into the flat fields of `_plant`, converting Kelvin to
 * Celsius (minus 273.15) and kPa to bar (divided by 100), and derives efficiency ratios from the
 * combustion totals. It also builds burner excess-air ratios from the active configuration and
 * decides whether air/gas control has hit a limit, using the last confirmed air-gas network result
 * and the control flags. `ValidateFinitePlantState` reads fields that `ProjectZonalState` writes,
 * so it only sees a step's values after projection has run. `EnterFault` switches the feedwater
 * pump and attemperator off and records what went wrong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.Zones;
using Sollania.Engine.Time;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Overwrites every projected field on each call. Drum solids are seeded at most once: only for
    /// the result stored in `_lastZonalStep`, and only while the pending flag is set.
    /// </summary>
    private void ProjectZonalState(ZonalPlantStepResult result)
    {
        // The feed tank takes Celsius, so 373.15 K becomes 100 °C.
        _plant.wFeedModel.SetTankTemperatureC(
            result.FeedwaterSource.MixtureTemperatureKelvin - 273.15);
        _plant.tds.TdsFeed_ppm = result.FeedwaterSource.MixtureSolidsPpm;

        SteamWaterInventoryResult steamWater = result.SteamWater.Inventory;
        SteamWaterInventoryState inventoryState = steamWater.StateAfter;
        // This is an identity check, so a different result object with equal values does not
        // trigger seeding. Clearing the flag afterwards stops later steps from resetting the drum
        // solids.
        if (ReferenceEquals(result, _lastZonalStep) && _initialDrumSolidsPending)
        {
            InitializeDrumSolids(
                inventoryState.LiquidMassKg,
                _activeZonalConfiguration.Operational.Tds.InitialDrumSolidsPpm);
            _initialDrumSolidsPending = false;
        }
        ConvectivePassZoneResult convective =
            result.SteamWater.PredictorCorrector.ConvectiveZone;
        SteamStream superheaterOutlet =
            result.SteamPath.SuperheaterTrain.Final.SteamOut;
        Sollania.Engine.Simulation.Zonal.Recovery.HeatRecoveryTrainResult recoveryResult =
            result.RecoveryAndStack.HeatRecovery;
        Sollania.Engine.Simulation.Zonal.Exhaust.StackExhaustResult stack =
            result.RecoveryAndStack.Stack;

        _plant.CurTemperature = inventoryState.TemperatureKelvin - 273.15;
        // Dividing kPa by 100 gives bar, so 1000 kPa absolute is stored as 10.
        _plant.CurPressure = inventoryState.PressureKpaAbsolute / 100.0;
        _plant.CurTotalMass = inventoryState.TotalMassKg;
        _plant.CurLiquidMass = inventoryState.LiquidMassKg;
        _plant.CurGlobalQuality = inventoryState.VaporQualityFraction;
        _plant.CurOutletQuality =
            result.SteamPath.Separation.PostDemisterVaporQualityFraction;
        _plant.CurProdRate = steamWater.InternalEvaporationMassFlowKgPerSecond;
        // Net phase change minus the two vapour outflows. For example, 5 − 4 − 0.5 gives 0.5 kg/s
        // still accumulating in the drum.
        _plant.SteamAccumRate =
            steamWater.NetPhaseChangeMassFlowKgPerSecond -
            steamWater.DeliveredProcessVaporMassFlowKgPerSecond -
            steamWater.DeliveredSafetySteamFlowKgPerSecond;
        _plant.CurSteamRecond =
            steamWater.InternalRecondensationMassFlowKgPerSecond;
        _plant.CurSteamDeliverable =
            result.SteamPath.Separation.SoudersBrownVaporCapacityKgPerSecond;
        _plant.CurSteamDelivered =
            result.SteamPath.SteamOutlet.FactorySteamFlowKgPerSecond;
        // Withdrawal that neither the header nor the safety valve took, clamped at zero. For
        // example, 3 − 2.5 − 0.2 gives 0.3 kg/s, while 3 − 3.2 − 0.1 gives 0.
        _plant.CurSteamShortfall = Math.Max(
            0,
            result.SteamPath.AvailableDrumWithdrawalMassFlowKgPerSecond -
            result.SteamPath.SteamOutlet.HeaderInletMassFlowKgPerSecond -
            result.SteamPath.Safety.DeliveredSafetyMassFlowKgPerSecond);
        _plant.CurCarryover =
            result.SteamPath.Separation.CarryoverLiquidMassFlowKgPerSecond;
        _plant.SafetyFlow =
            result.SteamPath.Safety.DeliveredSafetyMassFlowKgPerSecond;
        _plant.SafetyValveOpen =
            result.SteamPath.Safety.StateAfter.EffectiveValveOpen;
        _plant.SH_ToutC = superheaterOutlet.TemperatureKelvin - 273.15;
        // A missing outlet quality is treated as 1, fully vapour.
        _plant.SH_xout = superheaterOutlet.VaporQualityFraction.GetValueOrDefault(1);
        _plant.HeaderBackPressure =
            result.SteamPath.SteamOutlet.StateAfter.Header.PressureKpaAbsolute /
            100.0;
        _plant.HeaderLineDeltaP =
            result.SteamPath.SteamOutlet.HeaderLinePressureDropKpa /
            100.0;
        _plant.HeaderMIn =
            result.SteamPath.SteamOutlet.HeaderInletMassFlowKgPerSecond;
        _plant.HeaderMOut =
            result.SteamPath.SteamOutlet.FactorySteamFlowKgPerSecond;
        // Fuel index 0 feeds the base fields and index 1 the assist fields, here and in the
        // air-flow fields below.
        _plant.FuelPowerBase = result.Combustion.Fuels[0].ChemicalPowerKw;
        _plant.FuelPowerAssist = result.Combustion.Fuels[1].ChemicalPowerKw;
        _plant.Q_chem = result.Combustion.TotalChemicalPowerKw;
        _plant.Q_chemFloor = result.Combustion.TotalUnreleasedPowerKw;
        _plant.Q_comb = result.Combustion.TotalReleasedPowerKw;
        _plant.Q_to_water_total = steamWater.AppliedEvaporationPowerKw;
        _plant.Q_gas_to_super =
            result.SteamPath.SuperheaterTrain.SteamEnthalpyRisePowerKw;
        _plant.Q_util_steam =
            result.EnergyBalance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw;
        _plant.Q_util_recovery = recoveryResult.TotalRecoveredToColdSidePowerKw;
        // Summed from the two fields just assigned, so it must stay after them.
        _plant.Q_util_total = _plant.Q_util_steam + _plant.Q_util_recovery;
        _plant.Q_wall_to_amb =
            result.FurnaceZone1.EnvelopeEnvironmentLossPowerKw;
        _plant.Q_shell_to_amb =
            steamWater.DrumMetal.DrumMetalEnvironmentLossPowerKw;
        _plant.Q_stack_to_amb = stack.ShellEnvironmentLossPowerKw;
        _plant.Q_env_total =
            result.EnergyBalance.HotSideDirectEnvironmentLossPowerKw;
        _plant.Q_storage_wall =
            result.FurnaceZone1.WaterwallsMetalStorageRateKw +
            result.FurnaceZone1.EnvelopeStorageRateKw;
        _plant.Q_storage_shell = steamWater.EnergyAccumulationRateKw;
        _plant.Q_storage_stack =
            recoveryResult.TotalLineStorageRateKw + stack.ShellStorageRateKw;
        _plant.Q_storage_latent = steamWater.EnergyAccumulationRateKw;
        _plant.Q_storage_gas = convective.StorageRateKw;
        _plant.Q_gas_to_stack = stack.ExhaustEnthalpyFlowKw;
        _plant.Q_stack_to_feed =
            recoveryResult.Economizer.HeatToFeedwaterPendingApplicationPowerKw;
        _plant.WaterFeedTemp =
            recoveryResult.Economizer.FeedwaterOut.TemperatureKelvin - 273.15;
        _plant.TCombChamber =
            result.FurnaceZone1.Input.GasIn.TemperatureKelvin - 273.15;
        _plant.WallTemp =
            result.FurnaceZone1.StateOut.Envelope.TemperatureKelvin - 273.15;
        _plant.StackTemp = stack.GasOut.TemperatureKelvin - 273.15;
        // A mole fraction times 100 gives volume percent on a dry basis, so 0.035 becomes 3.5.
        _plant.LastO2Dry_volPct =
            result.SteamPath.FlueGasMeasurement.MeasuredOxygenDryMoleFraction * 100;
        _plant.LastCO2Dry_volPct =
            result.SteamPath.FlueGasMeasurement.RawCarbonDioxideDryMoleFraction * 100;
        // Released over chemical power, as a percent, guarded against zero input. For example, 900
        // / 1000 × 100 gives 90. `EtaSteamOnly` and `EtaRecovery` below stay as fractions.
        _plant.EtaComb = result.Combustion.TotalChemicalPowerKw > 0
            ? result.Combustion.TotalReleasedPowerKw /
              result.Combustion.TotalChemicalPowerKw * 100
            : 0;
        _plant.EtaSteamOnly = result.Combustion.TotalChemicalPowerKw > 0
            ? _plant.Q_util_steam / result.Combustion.TotalChemicalPowerKw
            : 0;
        _plant.EtaRecovery = result.Combustion.TotalChemicalPowerKw > 0
            ? _plant.Q_util_recovery / result.Combustion.TotalChemicalPowerKw
            : 0;
        // Scales the steam-only fraction to a percent, so 0.82 becomes 82. The blowdown variant
        // copies the same value.
        _plant.BoilerEff_LHVPct = _plant.EtaSteamOnly * 100;
        _plant.BoilerEff_LHV_BdPct = _plant.BoilerEff_LHVPct;
        _plant.mdotAirExtKgS = result.Combustion.ActualAirMassFlowKgPerSecond;
        _plant.mdotAirExtBaseKgS = result.Combustion.Fuels[0].ActualAirMassFlowKgPerSecond;
        _plant.mdotAirExtAssistKgS = result.Combustion.Fuels[1].ActualAirMassFlowKgPerSecond;
        // Keeps the whole level projection for later use, while the dome model receives only the
        // true level in metres.
        _lastWaterLevelProjection = result.SteamPath.DrumLevel.TrueLevelProjection;
        _plant.domeModel.SetProjectedTrueLevel(result.SteamPath.DrumLevel.TrueLevelMetres);
    }

    /// <summary>
    /// Pairs a base-fuel and an assist-fuel ratio. Each comes from that fuel's operational setting,
    /// the given mass flow and the configured maximum mass flow.
    /// </summary>
    private BurnerExcessAirRatios CalculateConfiguredBurnerExcessAirRatios(
        double baseMass,
        double assistMass)
    {
        return new BurnerExcessAirRatios(
            BurnerExcessAirRatio(
                _activeZonalConfiguration.Operational.BaseFuel,
                baseMass,
                _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond),
            BurnerExcessAirRatio(
                _activeZonalConfiguration.Operational.AssistFuel,
                assistMass,
                _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond));
    }

    /// <summary>
    /// Returns false until a confirmed air-gas result exists. The fan-speed layer is tested first,
    /// and the admission layer is reached only when that layer reports nothing.
    /// </summary>
    private bool AirGasControlIsSaturated()
    {
        ZonalAirGasResult? airGas = _zonalPlant.ConfirmedAirGas;
        if (airGas is null)
            return false;

        ZonalAirGasConfiguration configuration = _activeZonalConfiguration.AirGas;
        // The signs differ between the two errors. Collector error is setpoint minus measured,
        // while furnace error is measured minus setpoint. `Single` throws unless exactly one node
        // has each id.
        double collectorError = configuration.CollectorSetpointPaGauge -
            airGas.Network.Nodes.Single(n => n.Id == AirGasNode.Collector).GaugePressurePa;
        double furnaceError = airGas.Network.Nodes.Single(n => n.Id == AirGasNode.Furnace)
            .GaugePressurePa - configuration.FurnaceSetpointPaGauge;

        // With fan-speed automatic on, any curve-floor or pressure-ceiling flag counts. A standby
        // floor counts only when its error is below −1. For example, a collector 3 Pa above
        // setpoint gives −3. `Saturated` receives the position, its upper limit, the error and a
        // threshold of 1.
        if (_controlModes.FanSpeedAutomaticEnabled &&
            (_airGasControl.Forced.CurveFloorActive ||
             _airGasControl.Induced.CurveFloorActive ||
             _airGasControl.Forced.PressureCeilingActive ||
             _airGasControl.Induced.PressureCeilingActive ||
             (_airGasControl.Forced.StandbyFloorActive && collectorError < -1) ||
             (_airGasControl.Induced.StandbyFloorActive && furnaceError < -1) ||
             Saturated(
                 _airGasControl.Forced.Position,
                 configuration.ForcedDraft.MaximumSpeedRatio,
                 collectorError,
                 1) ||
             Saturated(
                 _airGasControl.Induced.Position,
                 configuration.InducedDraft.MaximumSpeedRatio,
                 furnaceError,
                 1)))
            return true;

        // The admission layer counts only with air-gas automatic on. Either admission limit
        // counts, or a damper position tested against an upper limit of 1. The error is demanded
        // air minus the measured network flow, with threshold 0.01.
        return _controlModes.AirGasAutomaticEnabled &&
            (_airGasControl.Bagasse.AdmissionLimited ||
             _airGasControl.Gas.AdmissionLimited ||
             Saturated(
                 _airGasControl.Bagasse.Position,
                 1,
                 _bagasseAirDemand - airGas.Network.Flow.BagasseKgPerSecond,
                 0.01) ||
             Saturated(
                 _airGasControl.Gas.Position,
                 1,
                 _gasAirDemand - airGas.Network.Flow.GasKgPerSecond,
                 0.01));
    }

    private void ValidateFinitePlantState()
    {
        // Only these eight fields are checked. All other projected values pass through unchecked.
        double[] values =
        [
            _plant.CurTemperature,
            _plant.CurPressure,
            _plant.CurTotalMass,
            _plant.CurLiquidMass,
            _plant.CurGlobalQuality,
            _plant.Q_chem,
            _plant.TCombChamber,
            _plant.StackTemp
        ];

        // Any NaN or positive or negative infinity among them throws.
        if (values.Any(value => !double.IsFinite(value)))
            throw new InvalidOperationException("Plant model produced a non-finite state.");
    }

    /// <summary>
    /// The pump is switched off, and the actuator revision bumped, only when it was on, so the
    /// revision changes only on a real change. The snapshot falls back to the short type name when
    /// `FullName` is null, and keeps the full `ToString` text as detail.
    /// </summary>
    private void EnterFault(Exception exception)
    {
        if (_actuators.FeedwaterPumpEnabled)
        {
            _actuators.FeedwaterPumpEnabled = false;
            ++_actuatorRevision;
        }
        DisableAttemperator();
        _lifecycle = EngineLifecycleState.Faulted;
        _fault = new EngineFaultSnapshot
        {
            Type = exception.GetType().FullName ?? exception.GetType().Name,
            Message = exception.Message,
            Detail = exception.ToString(),
            StepIndex = _clock.StepIndex,
            SimulationTimeSeconds = _clock.SimulationTimeSeconds
        };
    }
}
