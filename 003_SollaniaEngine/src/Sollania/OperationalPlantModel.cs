/*
 * Advances a boiler plant's controls by one simulation step. Each step validates the step size,
 * applies a low-water interlock on blowdown, and runs the level and pressure PIDs to derive
 * feedwater and fuel commands. It then caps fuel by air limits, moves the valves through lagged
 * dynamics, asks the caller for effective feedwater, steps the TDS/blowdown model and copies its
 * outputs into state. Commands changed by a step come back as nullable effects so the caller can
 * write them back. ApplyConfiguration pushes normalized settings into the PIDs, dome and TDS
 * objects, and ResetColdStart returns state to ambient conditions.
 */
using System;

namespace Sollania
{
    /// <summary>
    /// Operational plant model that advances control loops, valve dynamics and blowdown control.
    /// </summary>
    public sealed class OperationalPlantModel : OperationalPlantState
    {
        /// <summary>
        /// Tolerance used for setpoint-ramp convergence, for skipping mass reconciliation on
        /// negligible changes or near-empty inventory, and as the floor for total mass.
        /// </summary>
        private const double Epsilon = 1e-9;

        /// <summary>
        /// Advances the operational controls by one step using a caller-supplied feedwater source.
        /// </summary>
        public ZonalOperationalResult AdvanceOperationalControls(
            ZonalOperationalInputs inputs,
            Func<double, bool, double> resolveFeedwater)
        {
            double step = inputs.StepSeconds;
            // NaN fails IsFinite. The check runs before any state changes, so an invalid step
            // leaves RunTime and the valves untouched.
            if (!double.IsFinite(step) || step <= 0.0)
                throw new ArgumentOutOfRangeException(nameof(inputs), "StepSeconds must be finite and positive.");

            RunTime += step;

            double baseCommand = inputs.BaseFuelCommandKgPerSecond;
            double assistCommand = inputs.AssistFuelCommandKgPerSecond;
            double waterFeedCommand = inputs.WaterFeedCommandKgPerSecond;
            double waterPurgeCommand = inputs.WaterPurgeCommandKgPerSecond;
            // Each next* value stays null unless a controller or interlock overwrites it, and null
            // tells the caller to leave that command unchanged.
            double? nextBaseCommand = null;
            double? nextAssistCommand = null;
            double? nextWaterFeedCommand = null;
            double? nextWaterPurgeCommand = null;
            bool disableTdsPid = false;
            bool refreshGui = false;

            // LevelTrue is scaled by 1000, so the comparison treats WaterLevelAlarmMin as
            // millimetres.
            double trueWaterLevelMm = domeModel.LevelTrue * 1000.0;
            // Low-water interlock. It only acts when blowdown is running or could be started by
            // the TDS PID or auto mode.
            if (trueWaterLevelMm < confForSim.General.WaterLevelAlarmMin
                && (waterPurgeCommand > 0.0 || inputs.TdsPidEnabled || tds.AutoEnabled))
            {
                waterPurgeCommand = 0.0;
                nextWaterPurgeCommand = 0.0;
                disableTdsPid = true;
                // The config flag and tds.AutoEnabled are cleared directly, so the disable lasts
                // beyond this step. disableTdsPid also stops the TDS PID from recomputing the
                // purge further down in this same call.
                confForSim.Tds.Pid = false;
                tds.AutoEnabled = false;
            }

            if (inputs.WaterPidEnabled)
            {
                if (!double.IsFinite(inputs.WaterLevelIndicatedMetres))
                    throw new ArgumentOutOfRangeException(nameof(inputs), "WaterLevelIndicatedMetres must be finite while the water PID is enabled.");
                if (!double.IsFinite(inputs.WaterLevelMaximumMetres) || inputs.WaterLevelMaximumMetres <= 0.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(inputs),
                        "WaterLevelMaximumMetres must be finite and positive while the water PID is enabled.");
                }

                // Example: 0.8 m indicated of 1.2 m maximum gives 0.667. With center 0.5 and span
                // 0.2 the error is (0.667 - 0.5) / 0.2 = 0.833. The span floor of 0.01 prevents
                // division by zero.
                double levelFraction = Math.Clamp(inputs.WaterLevelIndicatedMetres / inputs.WaterLevelMaximumMetres, 0.0, 1.0);
                double levelSpan = Math.Max(0.01, confForSim.General.LiquidWaterLevelSpan);
                double levelCenter = Math.Clamp(confForSim.General.LiquidWaterLevelCenter, 0.0, 1.0);
                double levelError = (levelFraction - levelCenter) / levelSpan;
                // The PID compares levelError against a setpoint of 0. Its output is clamped to
                // the feed range; ApplyConfiguration also sets the PID's OutMax to
                // Boiler.MaxWaterFeed.
                waterFeedCommand = Math.Clamp(waterPid.Update(0.0, levelError, step), 0.0, inputs.MaximumWaterFeedFlowKgPerSecond);
                nextWaterFeedCommand = waterFeedCommand;
            }

            if (inputs.PressurePidEnabled)
            {
                // Ramps the active pressure target toward the commanded one as a first-order lag.
                // Example: target 10, command 12, step 0.1 s, time constant 1 s gives 10 + 0.1 × 2
                // = 10.2.
                if (Math.Abs(PidPTargetCmd - PidPTarget) > Epsilon)
                {
                    PidPTarget += step / inputs.PressureSetpointTrackingTimeConstantSeconds * (PidPTargetCmd - PidPTarget);
                    // Snaps to the command once within 0.025, so the ramp finishes instead of
                    // approaching asymptotically.
                    if (Math.Abs(PidPTargetCmd - PidPTarget) < 0.025)
                        PidPTarget = PidPTargetCmd;
                    refreshGui = true;
                }

                double pressurePidOutput = pressurePid.Update(PidPTarget, CurPressure, step);
                // The pressure PID's output range is ±MaxPressure, so this clamp turns it into a
                // 0..1 firing fraction.
                double firingFraction = Math.Clamp(pressurePidOutput, 0.0, 1.0);
                // With co-firing only the assist fuel follows pressure demand, and the base
                // command keeps its existing value; otherwise only base fuel is driven.
                if (confForSim.Burner.CoFiringEnabled)
                {
                    assistCommand = firingFraction * inputs.MaximumAssistFuelFlowKgPerSecond;
                    nextAssistCommand = assistCommand;
                }
                else
                {
                    baseCommand = firingFraction * inputs.MaximumBaseFuelFlowKgPerSecond;
                    nextBaseCommand = baseCommand;
                }
            }

            // Requested values are kept before the air limits so the result can report requested
            // and limited flows separately.
            double baseUntil = baseCommand;
            double assistUntil = assistCommand;
            baseCommand = Math.Min(baseCommand, inputs.BaseFuelAirLimitKgPerSecond);
            assistCommand = Math.Min(assistCommand, inputs.AssistFuelAirLimitKgPerSecond);

            double waterFeedMaximum = Math.Max(0.0, inputs.MaximumWaterFeedFlowKgPerSecond);
            // The command is normalized to a 0..1 valve target. SafeRatio yields 0 when the
            // maximum is zero, which drives the valve closed. Time constants are floored at 1e-6
            // to avoid division by zero.
            StepWaterValveSecondOrder(
                Math.Clamp(SafeRatio(waterFeedCommand, waterFeedMaximum), 0.0, 1.0),
                step,
                Math.Max(1e-6, confForSim.WaterFeed.TauAct),
                Math.Max(1e-6, confForSim.WaterFeed.TauAct2),
                ref WaterFeedValveLag1,
                ref WaterFeedValveOpen);
            // Called after the feed valve has been stepped, so any state the callback reads
            // already holds this step's opening. The returned value feeds the TDS model and the
            // result.
            WaterFeedEff = resolveFeedwater(step, inputs.WaterPidEnabled);

            // The fuel valves are driven by the air-limited command, not the requested one.
            StepFuelValveSecondOrder(
                Math.Clamp(SafeRatio(baseCommand, inputs.MaximumBaseFuelFlowKgPerSecond), 0.0, 1.0),
                step,
                Math.Max(1e-6, confForSim.Burner.TauActBase),
                Math.Max(1e-6, confForSim.Burner.TauActBase2),
                Math.Max(0.0, confForSim.Burner.SlewPerSecBase),
                ref CombValvOpenBaseLag1,
                ref CombValvOpenBase);
            StepFuelValveSecondOrder(
                Math.Clamp(SafeRatio(assistCommand, inputs.MaximumAssistFuelFlowKgPerSecond), 0.0, 1.0),
                step,
                Math.Max(1e-6, confForSim.Burner.TauActAssist),
                Math.Max(1e-6, confForSim.Burner.TauActAssist2),
                Math.Max(0.0, confForSim.Burner.SlewPerSecAssist),
                ref CombValvOpenAssistLag1,
                ref CombValvOpenAssist);

            // Delivered flow comes from the lagged valve opening, so it trails command changes.
            double baseFuelMassFlow = ResolveDeliveredFuelMassFlow(
                baseCommand,
                inputs.MaximumBaseFuelFlowKgPerSecond,
                inputs.BaseFuelMinimumStableFlowFraction,
                ref CombValvOpenBaseLag1,
                ref CombValvOpenBase);
            double assistFuelMassFlow = ResolveDeliveredFuelMassFlow(
                assistCommand,
                inputs.MaximumAssistFuelFlowKgPerSecond,
                inputs.AssistFuelMinimumStableFlowFraction,
                ref CombValvOpenAssistLag1,
                ref CombValvOpenAssist);

            // The purge used here is this step's command, possibly zeroed by the interlock; liquid
            // mass and carryover are floored at zero first.
            var (qSteam, blow) = tds.Step(
                step,
                Math.Max(0.0, CurLiquidMass),
                WaterFeedEff,
                waterPurgeCommand,
                Math.Max(0.0, CurCarryover),
                0.0);

            if (inputs.TdsPidEnabled && !disableTdsPid)
            {
                // The TDS controller's demand becomes the purge command for later steps, because
                // this step's blowdown has already been computed.
                waterPurgeCommand = Math.Clamp(qSteam, 0.0, inputs.MaximumWaterPurgeFlowKgPerSecond);
                nextWaterPurgeCommand = waterPurgeCommand;
            }

            TdsPpm = blow.Tds_ppm;
            TdsSetpointPpm = tds.TdsSetpoint_ppm;
            TdsCarryoverLiq_kg_s = blow.Qcarry_kg_s;
            // Assigned from the TdsPpm value just set, so both hold the same value after every
            // step.
            TdsPrevPpm = TdsPpm;
            TdsCond_uS_cm = blow.Conductivity_uS_cm;
            TdsQblowEff_kg_s = blow.Qblow_eff_kg_s;
            TdsQblowSS_kg_s = blow.Qblow_ss_kg_s;
            TdsQa_kg_s = blow.Qa_kg_s;
            TdsHighAlarm = blow.HighTdsAlarm;
            TdsLowAlarm = blow.LowTdsAlarm;

            var effects = new OperationalControlEffects
            {
                BaseFuelCommandKgPerSecond = nextBaseCommand,
                AssistFuelCommandKgPerSecond = nextAssistCommand,
                WaterFeedCommand = nextWaterFeedCommand,
                WaterPurgeCommand = nextWaterPurgeCommand,
                DisableTdsPid = disableTdsPid,
                RequestGuiRefresh = refreshGui
            };

            // Reports requested, air-limited and delivered fuel flows side by side with feedwater
            // and effective blowdown.
            return new ZonalOperationalResult
            {
                BaseFuelRequestedKgPerSecond = baseUntil,
                AssistFuelRequestedKgPerSecond = assistUntil,
                BaseFuelLimitedKgPerSecond = baseCommand,
                AssistFuelLimitedKgPerSecond = assistCommand,
                BaseFuelMassFlowKgPerSecond = baseFuelMassFlow,
                AssistFuelMassFlowKgPerSecond = assistFuelMassFlow,
                FeedwaterMassFlowKgPerSecond = WaterFeedEff,
                BlowdownMassFlowKgPerSecond = blow.Qblow_eff_kg_s,
                Effects = effects
            };
        }

        /// <summary>
        /// Returns the delivered fuel flow; below the minimum stable opening no fuel is delivered,
        /// and a zero command closes the valve completely.
        /// </summary>
        private static double ResolveDeliveredFuelMassFlow(
            double commandKgPerSecond,
            double maximumMassFlowKgPerSecond,
            double minimumStableFlowFraction,
            ref double valveLag1,
            ref double valveOpening)
        {
            // Example: minimum 0.1, opening 0.3, maximum 2 kg/s gives 0.6 kg/s. An opening of 0.05
            // delivers 0.
            if (valveOpening >= minimumStableFlowFraction)
                return valveOpening * maximumMassFlowKgPerSecond;

            // An exact zero command snaps both valve stages shut instead of waiting for the lag to
            // decay. The refs are the same fields stepped earlier in AdvanceOperationalControls.
            if (commandKgPerSecond == 0.0)
            {
                valveLag1 = 0.0;
                valveOpening = 0.0;
            }

            return 0.0;
        }

        /// <summary>
        /// Installs a normalized boiler definition without disturbing dynamic fields.
        /// </summary>
        public void ApplyConfiguration(Configuration configuration, bool reconcileDynamicState = false)
        {
            ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));

            // Normalize runs on a clone rather than on the argument, and each section is cloned
            // again when installed.
            var normalized = Configuration.Normalize(configuration.Clone());
            // Read before the Boiler section is replaced, because the reconciliation needs the old
            // and new water mass.
            double previousWaterMass = confForSim.Boiler.WaterMass;

            confForSim.Atmosphere = normalized.Atmosphere.Clone();
            confForSim.Boiler = normalized.Boiler.Clone();
            confForSim.Burner = normalized.Burner.Clone();
            confForSim.PidControl = normalized.PidControl.Clone();
            confForSim.Fuel = normalized.Fuel.Clone();
            confForSim.FuelAssist = normalized.FuelAssist.Clone();
            confForSim.WaterFeed = normalized.WaterFeed.Clone();
            confForSim.Dome = normalized.Dome.Clone();
            confForSim.Tds = normalized.Tds.Clone();
            confForSim.ActivitySim = normalized.ActivitySim.Clone();
            confForSim.General = normalized.General.Clone();
            confForSim.Information = normalized.Information.Clone();

            waterPid.OutMin = 0.0;
            waterPid.OutMax = confForSim.Boiler.MaxWaterFeed;
            // The pressure PID gets a symmetric range, which AdvanceOperationalControls later
            // clamps to 0..1.
            pressurePid.OutMin = -confForSim.Boiler.MaxPressure;
            pressurePid.OutMax = confForSim.Boiler.MaxPressure;

            // Taking the maximum keeps the clamp range valid when MaxPressure is below atmospheric
            // pressure, since Math.Clamp throws if min exceeds max.
            double pressureMaximum = Math.Max(confForSim.Atmosphere.Pressure, confForSim.Boiler.MaxPressure);
            PidPTargetCmd = Math.Clamp(PidPTargetCmd, confForSim.Atmosphere.Pressure, pressureMaximum);
            PidPTarget = Math.Clamp(PidPTarget, confForSim.Atmosphere.Pressure, pressureMaximum);
            waterPid.Kp = confForSim.PidControl.WaterKp;
            waterPid.Ki = confForSim.PidControl.WaterKi;
            waterPid.Kd = confForSim.PidControl.WaterKd;
            waterPid.Kb = confForSim.PidControl.WaterKb;
            pressurePid.Kp = confForSim.PidControl.PressureKp;
            pressurePid.Ki = confForSim.PidControl.PressureKi;
            pressurePid.Kd = confForSim.PidControl.PressureKd;
            pressurePid.Kb = confForSim.PidControl.PressureKb;

            domeModel.Volume = confForSim.Dome.Volume;
            domeModel.Area = confForSim.Dome.Area;
            domeModel.InventoryFrac = confForSim.Dome.InventoryFrac;
            domeModel.FlashImpactFrac = confForSim.Dome.FlashImpactFrac;
            domeModel.FeedImpactFrac = confForSim.Dome.FeedImpactFrac;
            domeModel.FalseMax = confForSim.Dome.FalseMax;
            domeModel.TauFalse = confForSim.Dome.TauFalse;
            domeModel.ZetaFlash = confForSim.Dome.ZetaFlash;
            domeModel.ZetaFeed = confForSim.Dome.ZetaFeed;
            domeModel.DTrefFeed = confForSim.Dome.DTrefFeed;

            tds.MaxBlowdown_kg_s = confForSim.Boiler.MaxWaterPurge;
            tds.Intermit_Q_kg_s = confForSim.Boiler.MaxWaterPurge;
            // Intermittent blowdown minimum and cap are 5% and 80% of MaxWaterPurge;
            // ResetColdStart reapplies the same values.
            tds.Intermit_Q_min_kg_s = 0.05 * confForSim.Boiler.MaxWaterPurge;
            tds.Intermit_Q_cap_kg_s = 0.8 * confForSim.Boiler.MaxWaterPurge;
            // This can re-enable auto blowdown that the low-water interlock switched off.
            tds.AutoEnabled = confForSim.Tds.Pid;
            tds.IntermittentMode = confForSim.Tds.Intermittent;
            tds.Intermit_MinOpen_s = confForSim.Tds.IntermBdownTime;
            tds.TdsSetpoint_ppm = confForSim.Tds.Setpoint;
            tds.TdsBand_ppm = confForSim.Tds.Band;
            tds.Kp = confForSim.Tds.Kp;
            tds.Ki = confForSim.Tds.Ki;
            tds.ValveTau_s = confForSim.Tds.ValveTau;
            tds.ValveSlew_per_s = confForSim.Tds.ValveSlew;

            // Without this flag, a changed Boiler.WaterMass leaves the current inventory as it is.
            if (reconcileDynamicState)
                ReconcileWaterMass(previousWaterMass, confForSim.Boiler.WaterMass);
        }

        /// <summary>
        /// Adjusts the water inventory. Vapour mass is conserved; only
        /// the liquid inventory, total inventory and quality are reconciled.
        /// </summary>
        private void ReconcileWaterMass(double previousWaterMass, double currentWaterMass)
        {
            double massDelta = currentWaterMass - previousWaterMass;
            // Skipped when the change is negligible or the inventory is near zero, which keeps the
            // quality division meaningful.
            if (Math.Abs(massDelta) <= Epsilon || CurTotalMass <= Epsilon)
                return;

            // Example: previous 1000, new 1200, total 1050, liquid 1000 gives vapour 50, liquid
            // 1200, total 1250 and quality 0.04.
            double vaporMass = Math.Max(0.0, CurTotalMass - CurLiquidMass);
            // A reduction larger than the liquid inventory floors liquid at zero, so the removed
            // mass can be less than the delta.
            CurLiquidMass = Math.Max(0.0, CurLiquidMass + massDelta);
            CurTotalMass = Math.Max(Epsilon, vaporMass + CurLiquidMass);
            CurGlobalQuality = Math.Clamp(vaporMass / CurTotalMass, 0.0, 1.0);
        }

        /// <summary>
        /// Returns the pure model to its static commissioned cold state.
        /// </summary>
        public void ResetColdStart(double initialWaterFeedCommand = 0.0)
        {
            // Every temperature starts at ambient and pressure at atmospheric, with the drum fully
            // liquid.
            double ambient = confForSim.Atmosphere.Temperature;
            wFeedModel.Reset(ambient);
            domeModel.ResetDynamicState();

            CurTemperature = ambient;
            CurPressure = confForSim.Atmosphere.Pressure;
            CurGlobalQuality = 0.0;
            CurOutletQuality = null;
            CurTotalMass = confForSim.Boiler.WaterMass;
            CurLiquidMass = CurTotalMass;
            WallTemp = ambient;
            StackTemp = ambient;
            TCombChamber = ambient;
            WaterFeedTemp = ambient;
            DomeShellTempC = ambient;

            double feedwaterMaximum = confForSim.Boiler.MaxWaterFeed;
            // Both feed-valve stages are preset to the initial command so the valve starts settled
            // there. Example: 2 of a maximum 4 gives 0.5; a maximum at or below Epsilon gives 0.
            double normalizedFeedwater = feedwaterMaximum > Epsilon
                ? Math.Clamp(initialWaterFeedCommand / feedwaterMaximum, 0.0, 1.0)
                : 0.0;
            WaterFeedValveLag1 = normalizedFeedwater;
            WaterFeedValveOpen = normalizedFeedwater;
            WaterFeedEff = 0.0;
            CombValvOpenBase = CombValvOpenBaseLag1 = CombValvOpenAssist = CombValvOpenAssistLag1 = 0.0;

            // Runs after CurLiquidMass has been set to the full configured water mass, with five
            // times tds.TdsFeed_ppm as the second argument.
            tds.Reset(CurLiquidMass, tds.TdsFeed_ppm * 5.0);
            tds.IntermitUseMixedQ = true;
            tds.IntermitBlendAlpha = 0.5;
            tds.Intermit_Q_factor = 2.0;
            tds.Intermit_Q_min_kg_s = 0.05 * confForSim.Boiler.MaxWaterPurge;
            tds.Intermit_Q_cap_kg_s = 0.8 * confForSim.Boiler.MaxWaterPurge;
            RunTime = 0.0;
        }

        /// <summary>
        /// Two-stage valve with a slew limit. Example: dt 0.1, tau1 0.5, command 1 from closed
        /// moves lag1 to 0.2. With tau2 1 the second stage wants +0.02, but a slew of 0.1/s caps it
        /// at 0.01. A slew of 0 freezes the output.
        /// </summary>
        private static void StepFuelValveSecondOrder(
            double uCmd,
            double dt,
            double tau1,
            double tau2,
            double slewPerSec,
            ref double lag1,
            ref double output)
        {
            double alpha = Math.Clamp(dt / tau1, 0.0, 1.0);
            lag1 = Math.Clamp(lag1 + (uCmd - lag1) * alpha, 0.0, 1.0);

            double derivative = (lag1 - output) * dt / tau2;
            double maximumWithinStep = slewPerSec * dt;
            derivative = Math.Clamp(derivative, -maximumWithinStep, maximumWithinStep);

            output = Math.Clamp(output + derivative, 0.0, 1.0);
        }

        /// <summary>
        /// Same first stage as the fuel valve but with no slew limit. Clamping the second alpha to
        /// 1 means that when dt is at least tau2 the output reaches lag1 in one step.
        /// </summary>
        private static void StepWaterValveSecondOrder(
            double uCmd,
            double dt,
            double tau1,
            double tau2,
            ref double lag1,
            ref double output)
        {
            double firstAlpha = Math.Clamp(dt / tau1, 0.0, 1.0);
            lag1 = Math.Clamp(lag1 + (uCmd - lag1) * firstAlpha, 0.0, 1.0);

            double secondAlpha = Math.Clamp(dt / tau2, 0.0, 1.0);
            output = Math.Clamp(output + (lag1 - output) * secondAlpha, 0.0, 1.0);
        }

        private static double SafeRatio(double value, double maximum)
        {
            if (!double.IsFinite(value) || !double.IsFinite(maximum) || maximum <= 0.0)
                return 0.0;

            // The finiteness check on the result catches overflow, for example a huge value
            // divided by a tiny maximum.
            double result = value / maximum;
            return double.IsFinite(result) ? result : 0.0;
        }
    }

    /// <summary>
    /// Command changes produced by one operational step. Null means the command
    /// is left unchanged.
    /// </summary>
    public readonly record struct OperationalControlEffects
    {
        public double? BaseFuelCommandKgPerSecond { get; init; }
        public double? AssistFuelCommandKgPerSecond { get; init; }
        public double? WaterFeedCommand { get; init; }
        public double? WaterPurgeCommand { get; init; }
        /// <summary>
        /// Reports the low-water interlock; the model has already cleared the TDS PID flag and auto
        /// mode itself.
        /// </summary>
        public bool DisableTdsPid { get; init; }
        /// <summary>
        /// Set while the pressure target is still ramping toward its command.
        /// </summary>
        public bool RequestGuiRefresh { get; init; }
    }
}
