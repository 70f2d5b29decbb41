/*
 * Keeps part of the live plant state between fixed solver steps. It clears per-fuel flameout flags
 * once fuel is flowing again and builds the solids tracer balance for the steam outlet header. It
 * also runs air/gas evaluations with ambient pressure converted from kPa to Pa and provides the
 * excess-air and saturation helpers used by control. Nested records hold the actuator command
 * vector, the controller mode switches and the protection and alarm flags.
 */
using Sollania.Contracts.Commands;
using Sollania.Contracts.Snapshots;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Control;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.SteamPath;
using Sollania.Engine.Simulation.Zonal.SteamOutlet;
using System.Buffers;
using Sollania.Engine.Time;
using Rca.Physical;
using Sollania.Contracts.Zonal;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;

namespace Sollania.Engine.Hosting;

/// <summary>
/// Single-authority live plant state. Owns the authored topology, mutable
/// operational state, fixed-step solver, diagnostics, protection logic and the
/// single published snapshot stream.
/// </summary>
public sealed partial class SimulationEngine
{
    /// <summary>
    /// Each fuel's flameout flag stays set only while that fuel's reported mass flow is exactly
    /// zero, so any nonzero flow clears it. The recovery pause is always lifted.
    /// </summary>
    private void CompleteFlameoutRecovery(ZonalOperationalResult operation)
        => _flameout = _flameout with
        {
            BaseFuel = _flameout.BaseFuel && operation.BaseFuelMassFlowKgPerSecond == 0d,
            AssistFuel = _flameout.AssistFuel && operation.AssistFuelMassFlowKgPerSecond == 0d,
            RecoveryPaused = false
        };

    /// <summary>
    /// Builds a candidate solids snapshot from the last zonal step without changing engine state.
    /// Solids enter the header through carryover and spray, leave through the safety valve in
    /// proportion to its share of steam flow, and leave to the factory in proportion to the water
    /// withdrawn.
    /// </summary>
    private SteamDeliverySolidsSnapshot PrepareSteamDeliverySolids()
    {
        // Carryover solids scale the carryover liquid over the step by the feedwater
        // solids-to-liquid ratio held before the step. Spray adds solids only when the
        // attemperator draws from the feedwater pump discharge.
        double stepSeconds=_clock.FixedStepSeconds,
            carryoverKg=stepSeconds*_feedwaterSolidsBefore/_feedwaterLiquidBefore*_lastZonalStep.SteamWater.Inventory.DeliveredCarryoverLiquidMassFlowKgPerSecond,
            sprayKg=_activeZonalConfiguration.Attemperator.WaterSupplySource==AttemperatorWaterSupplySource.FeedwaterPumpDischarge?stepSeconds*_lastZonalStep.SteamPath.SuperheaterTrain.WaterSupply.Feedwater.Hydraulics.Spray.MassFlowKgPerSecond*_lastZonalStep.SteamPath.SuperheaterTrain.WaterSupply.Feedwater.Input.Source.SolidsMassFraction:0d,
            headerInletFlow=_lastZonalStep.SteamPath.SteamOutlet.HeaderInletMassFlowKgPerSecond,
            safetyFlow=_lastZonalStep.SteamPath.SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond,
            entrainedKg=carryoverKg+sprayKg,
            steamRouteFlow=headerInletFlow+safetyFlow;
        // Entrained solids need some steam flow to be split across; without it the safety-share
        // division below would have a zero denominator.
        if(entrainedKg>0d&&steamRouteFlow<=0d)throw new InvalidOperationException("Entrained solids have no accepted steam route.");
        // Accepted water is the header mass before the step plus header inflow over the step.
        double safetyExportKg=entrainedKg>0d?entrainedKg*safetyFlow/steamRouteFlow:0d,
            acceptedWaterKg=_lastZonalStep.SteamPath.SteamOutlet.StateBefore.Header.MassKg+stepSeconds*headerInletFlow,
            withdrawnKg=stepSeconds*_lastZonalStep.SteamPath.SteamOutlet.FactorySteamFlowKgPerSecond;
        // Withdrawing more water than the header accepted is rejected, with a 1e-8 kg allowance
        // for rounding.
        if(withdrawnKg>acceptedWaterKg+1e-8)throw new InvalidOperationException("Solids tracer withdrawal exceeds accepted water.");
        // Example: before 2 kg, entrained 0.5 kg, safety flow 1, header inflow 4 gives a safety
        // export of 0.1 kg and a candidate of 2.4 kg. If 25 of 100 kg of water is withdrawn, the
        // factory export is 0.6 kg and 1.8 kg stays. The residual is 1.8−2−0.5+0.1+0.6=0.
        double headerCandidateKg=_steamDeliverySolids.HeaderAfterKg+entrainedKg-safetyExportKg,
            factoryExportKg=acceptedWaterKg>0d?headerCandidateKg*Math.Min(1d,withdrawnKg/acceptedWaterKg):0d,
            headerAfterKg=headerCandidateKg-factoryExportKg,
            residualKg=headerAfterKg-_steamDeliverySolids.HeaderAfterKg-entrainedKg+safetyExportKg+factoryExportKg;
        // The header's solids must be finite and non-negative, must not exceed the header's water
        // mass after the step, and must close the mass balance to 1e-10 kg.
        if(!double.IsFinite(headerAfterKg)||headerAfterKg<0d||headerAfterKg>_lastZonalStep.SteamPath.SteamOutlet.StateAfter.Header.MassKg||Math.Abs(residualKg)>1e-10)throw new InvalidOperationException("Steam-delivery solids candidate rejected.");
        // HeaderBeforeKg carries the previous snapshot's HeaderAfterKg, so successive snapshots
        // chain.
        return new SteamDeliverySolidsSnapshot
        {
            HeaderBeforeKg=_steamDeliverySolids.HeaderAfterKg,
            HeaderAfterKg=headerAfterKg,
            CarryoverInputKg=carryoverKg,
            SprayInputKg=sprayKg,
            SafetyExportKg=safetyExportKg,
            FactoryExportKg=factoryExportKg,
            FactoryExportKgPerSecond=factoryExportKg/stepSeconds,
            ResidualKg=residualKg};
    }

    /// <summary>
    /// Uses the trial's own input, coupling and candidate damper positions. Atmospheric pressure is
    /// converted from kPa to Pa.
    /// </summary>
    private ZonalAirGasEvaluation EvaluateAirControlTrial(ref AirControlTrial trial)
        => _zonalPlant!.EvaluateAirGas(trial.airInput, _airGasParameters, trial.airCoupling,
            trial.airControlCandidate.Positions, ambientPressurePa: 1000.0 * _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute);

    /// <summary>
    /// Interpolates linearly from the minimum-load to the full-load excess-air ratio by load
    /// fraction, clamped to 0..1. Example: 1.4 and 1.2 with mass 5 of 10 give 1.3. A non-positive
    /// maximum yields the minimum-load ratio.
    /// </summary>
    internal static double BurnerExcessAirRatio(
        ZonalFuelOperationConfiguration operation,
        double mass,
        double maximum)
        => operation.MinimumLoadExcessAirRatio +
            (operation.FullLoadExcessAirRatio -
             operation.MinimumLoadExcessAirRatio) *
            (maximum>0d?Math.Clamp(mass/maximum,0d,1d):0d);

    /// <summary>
    /// True when the actuator sits at its upper limit and the error still asks for more, or sits at
    /// zero and the error asks for less, beyond the tolerance. Example: position 1, maximum 1,
    /// error 0.2, tolerance 0.1 gives true.
    /// </summary>
    internal static bool Saturated(
        double position,
        double maximum,
        double error,
        double tolerance)
        => (position>=maximum&&error>tolerance)||
           (position<=0d&&error<-tolerance);

    /// <summary>
    /// Copies mass, enthalpy and solids unchanged into a tank inventory snapshot.
    /// </summary>
    internal static FeedwaterTankInventorySnapshot Map(
        FeedwaterTransfer transfer)
        => new(transfer.MassKg,transfer.EnthalpyKj,transfer.SolidsKg);

    /// <summary>
    /// Same evaluation as the air-control trial, run on separate copies of the input and control
    /// positions.
    /// </summary>
    private ZonalAirGasEvaluation EvaluateAirGasCopies(ref AirGasEvaluationCopies copies)
        => _zonalPlant!.EvaluateAirGas(copies.inputCopy, _airGasParameters, copies.coupling, copies.controlsCopy.Positions,
            ambientPressurePa: 1000.0 * _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute);

    /// <summary>
    /// Owned actuator vector consumed by the zonal-plant runtime.
    /// </summary>
    private sealed record EngineActuatorCommands
    {
        public bool FeedwaterPumpEnabled { get; set; }
        public double FuelFlowBase { get; set; }
        public double FuelFlowAssist { get; set; }
        public double SteamValve { get; set; }
        public double WaterFeed { get; set; }
        public double WaterPurge { get; set; }
        public double BagasseAirDamper { get; set; }
        public double GasAirDamper { get; set; }
        public double ForcedDraftSpeed { get; set; }
        public double InducedDraftSpeed { get; set; }
        public double FuelMoistureFraction { get; set; }
        public bool SafetyValveOverride { get; set; }
        public bool SuperheaterSafetyValveOverride { get; set; }
    }

    /// <summary>
    /// Editable controller modes. Air/gas and fan-speed automatic control
    /// start enabled.
    /// </summary>
    private sealed record EngineControlModes
    {
        public bool WaterPidEnabled { get; init; }
        public bool PressurePidEnabled { get; init; }
        public bool TdsPidEnabled { get; init; }
        /// <summary>
        /// Only these two modes default to on; every other mode starts off.
        /// </summary>
        public bool AirGasAutomaticEnabled { get; init; } = true;
        public bool FanSpeedAutomaticEnabled { get; init; } = true;
        public bool OxygenTrimEnabled { get; init; }
        public bool AutomaticConsumptionEnabled { get; init; }
        public bool AutomaticMoistureEnabled { get; init; }
    }

    /// <summary>
    /// Protection and alarm condition set.
    /// </summary>
    private readonly record struct EngineLogicalState
    {
        public bool WaterLevelOutsideOperatingRange { get; init; }
        public bool LowWaterPurgeInterlock { get; init; }
        public bool Flameout { get; init; }
        public bool TdsHigh { get; init; }
        public bool TdsLow { get; init; }
        public bool PressureOutsideOperatingRange { get; init; }
        public bool SafetyValveOpen { get; init; }
        public bool SuperheaterSafetyValveOpen { get; init; }
        public bool SteamQualityLow { get; init; }
        public bool EconomizerLowSubcooling { get; init; }
        public bool EconomizerTemperatureRiseLow { get; init; }
        public bool AirPreheaterTemperatureRiseLow { get; init; }
        public bool SuperheaterApproachLow { get; init; }
        /// <summary>
        /// The low-temperature alarm is carried as its own state value, unlike the plain boolean
        /// flags above.
        /// </summary>
        public LowTemperatureAlarmState LowTemperature { get; init; }
    }

}
