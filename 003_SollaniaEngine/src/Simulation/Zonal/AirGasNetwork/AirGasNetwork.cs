/*
 * Computes the next actuator state of the air and gas plant (forced- and induced-draft fan speeds
 * and bagasse and gas fuel openings) from the last confirmed network result. Evaluate advances
 * each loop through StepLoop, applies fan speed floors and a pressure ceiling, and holds fuel
 * openings while a fan is pressure-limited. When a coupled evaluation of a candidate is rejected
 * as outside the network domain, TryProtectFanPressure and TryProtectFanCurves rework that
 * candidate from the same prior state and report whether any position changed.
 * AirGasCouplingOptions holds fan and motor efficiencies and iteration tolerances, checked by
 * Validate.
 */
using Sollania.Contracts;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>Parameters of the fan performance and power-balance coupling.</summary>
internal sealed record AirGasCouplingOptions(double ForcedFanEfficiency, double ForcedMotorEfficiency, double InducedFanEfficiency, double InducedMotorEfficiency, string Provenance)
{
    /// <summary>
    /// Default solver limits; Validate accepts 1 to 100 iterations and any finite positive
    /// tolerance.
    /// </summary>
    internal int MaximumIterations { get; init; } = 24;
    internal double TemperatureToleranceKelvin { get; init; } = .001;
    internal double RelativeFlowTolerance { get; init; } = 1e-6;
    internal double EnergyRelativeTolerance { get; init; } = 1e-6;
    /// <summary>
    /// Throws ArgumentOutOfRangeException for an efficiency outside (0, 1], a non-finite or
    /// non-positive tolerance, or an iteration count outside 1 to 100, and ArgumentException for a
    /// blank provenance.
    /// </summary>
    internal void Validate()
    {
        foreach (var value in new[] { ForcedFanEfficiency, ForcedMotorEfficiency, InducedFanEfficiency, InducedMotorEfficiency }) if (!double.IsFinite(value) || value <= 0 || value > 1) throw new ArgumentOutOfRangeException("efficiency");
        ArgumentException.ThrowIfNullOrWhiteSpace(Provenance);
        if (MaximumIterations is < 1 or > 100) throw new ArgumentOutOfRangeException(nameof(MaximumIterations));
        foreach (var value in new[] { TemperatureToleranceKelvin, RelativeFlowTolerance, EnergyRelativeTolerance }) if (!double.IsFinite(value) || value <= 0) throw new ArgumentOutOfRangeException("tolerance");
    }
}

/// <summary>Plant speed/opening ratio controllers.</summary>
internal static class AirGasController
{
    /// <summary>
    /// Both fractions leave 2% headroom: the curve floor divides by it, so 49 m³/s against a 100
    /// m³/s reference gives a floor of 0.5, and the pressure ceiling multiplies the permitted
    /// pressure fraction by it.
    /// </summary>
    internal const double AutomaticCurveFlowFraction = .98;
    internal const double AutomaticPressureFraction = .98;

    /// <summary>Advances one rate-limited proportional-plus-anti-windup-integral actuator.</summary>
    internal static AirGasLoopState StepLoop(AirGasLoopState before, ZonalAirGasLoopConfiguration c, double error, double command, bool automatic, double maximum, double minimumRunning, double dt, double automaticMinimum = 0)
    {
        // A zero, negative or non-finite step, or a non-finite error or command, is rejected
        // before any state changes; the exception names error in every case.
        if (!(double.IsFinite(error) && double.IsFinite(command) && double.IsFinite(dt)) || dt <= 0) throw new ArgumentOutOfRangeException(nameof(error));
        var proportional = c.ProportionalGain * error / c.ErrorScale;
        // Switching into automatic, or staying manual, back-calculates the integral so that
        // proportional plus integral equals the previous position; with gain 1, scale 100, error
        // 50 and previous position 0.4 the integral becomes -0.1, so the first automatic output is
        // still 0.4 and the actuator does not jump.
        var integral = automatic && before.Automatic ? before.Integral : before.Position - proportional;
        var unlimited = automatic ? proportional + integral : command;
        // In automatic the lower bound is the automatic minimum (capped at the maximum); in manual
        // the bound is zero.
        var target = Math.Clamp(unlimited, automatic ? Math.Min(automaticMinimum, maximum) : 0, maximum);
        // Rate limit: with 0.05 per second, dt 1 and previous position 0.4, a target of 0.9 moves
        // only to 0.45.
        var position = Math.Clamp(target, Math.Max(0, before.Position - c.MaximumRatePerSecond * dt), Math.Min(maximum, before.Position + c.MaximumRatePerSecond * dt));
        // A position between zero and the minimum running value is not kept: it snaps up to the
        // minimum when the target reaches it or the actuator was already running toward a positive
        // target, otherwise to zero, so a start can jump past the rate window.
        if (position > 0 && position < minimumRunning) position = target >= minimumRunning || (before.Position >= minimumRunning && target > 0) ? minimumRunning : 0;
        if (automatic && before.Automatic)
        {
            // Integral increment for this step, scaled by the same error scale as the proportional
            // term.
            var derivative = c.IntegralGainPerSecond * error / c.ErrorScale * dt;
            // Conditional integration: do not accumulate further in the wind-up direction at a rate/range limit.
            if ((unlimited <= position && derivative > 0) || (unlimited >= position && derivative < 0) || (position == 0 && unlimited < minimumRunning && derivative > 0)) integral += derivative;
        }
        else integral = position - proportional;
        // CurveFloorActive records that the unconstrained demand sat below a positive automatic
        // minimum, so the floor, not the error, set the target.
        return new(integral, position, automatic) { CurveFloorActive = automatic && automaticMinimum > 0 && unlimited < automaticMinimum };
    }

    /// <summary>Limits an automatically controlled header speed to the maximum gauge-pressure envelope.</summary>
    private static AirGasLoopState LimitFanPressure(AirGasLoopState prior, AirGasLoopState next, ZonalAirGasLoopConfiguration loop, ZonalAirGasFanConfiguration fan, double fraction, double maximumFraction, double error, double dt)
    {
        // Manual loops, stopped fans and fans not raising pressure are never limited here.
        if (!next.Automatic || prior.Position <= 0 || fraction <= 0) return next;
        // The square root treats the pressure-rise fraction as scaling with the square of speed;
        // with prior 0.8, permitted fraction 0.1 and current fraction 0.098, the ceiling is 0.8 ×
        // √(0.98 × 0.1 / 0.098) = 0.8.
        var maximumPosition = prior.Position * Math.Sqrt(AutomaticPressureFraction * maximumFraction / fraction);
        if (next.Position <= maximumPosition) return next;
        // The clamped speed may fall by at most one rate step below the prior speed and never
        // below the minimum running speed unless the loop already asked for less; the integral is
        // then back-calculated so the next step starts from this position.
        var pressurePosition = Math.Max(Math.Min(next.Position, fan.MinimumRunningSpeedRatio), Math.Max(prior.Position - loop.MaximumRatePerSecond * dt, Math.Min(next.Position, maximumPosition)));
        return next with { Position = pressurePosition, Integral = pressurePosition - loop.ProportionalGain * error / loop.ErrorScale, PressureCeilingActive = true };
    }


    /// <summary>Holds an automatically controlled fuel branch at its prior opening while a fan is pressure-limited.</summary>
    private static AirGasLoopState HoldAdmission(AirGasLoopState prior, AirGasLoopState next) => !next.Automatic || next.Position <= prior.Position ? next : next with { Position = prior.Position, Integral = prior.Integral, AdmissionLimited = true };

    /// <summary>Speed fraction required by the fan's published maximum-reference inlet volume flow.</summary>
    internal static double CurveSpeedFloor(double confirmedInletVolumeFlow, double maximumReferenceFlow) => Math.Max(0, confirmedInletVolumeFlow) / (AutomaticCurveFlowFraction * maximumReferenceFlow);

    /// <summary>Whether both fan branches have reached their declared continuous operating speed.</summary>
    internal static bool FansRunning(AirGasControlState state, ZonalAirGasConfiguration c, bool fanAutomatic) => state.Forced.Position > 0 && state.Induced.Position > 0 && state.Forced.Position >= (fanAutomatic ? c.ForcedDraft.MinimumAutomaticSpeedRatio : c.ForcedDraft.MinimumRunningSpeedRatio) - 1e-12 && state.Induced.Position >= (fanAutomatic ? c.InducedDraft.MinimumAutomaticSpeedRatio : c.InducedDraft.MinimumRunningSpeedRatio) - 1e-12;
    /// <summary>Whether the automatic startup may proceed to fuel control.</summary>
    internal static bool VentilationReady(AirGasControlState state, ZonalAirGasConfiguration c, ZonalAirGasResult? confirmed, bool fanAutomatic) => FansRunning(state, c, fanAutomatic) && PressureReady(c, confirmed);

    /// <summary>
    /// Pressure is ready once the collector gauge reaches the startup fraction of its setpoint and
    /// the furnace gauge is at or below the same fraction of its own; Single throws if either node
    /// is absent or repeated.
    /// </summary>
    private static bool PressureReady(ZonalAirGasConfiguration c, ZonalAirGasResult? confirmed) => confirmed is not null && confirmed.Network.Nodes.Single(n => n.Id == AirGasNode.Collector).GaugePressurePa >= c.StartupPressureFraction * c.CollectorSetpointPaGauge && confirmed.Network.Nodes.Single(n => n.Id == AirGasNode.Furnace).GaugePressurePa <= c.StartupPressureFraction * c.FurnaceSetpointPaGauge;

    /// <summary>Advances both automatic pressure PIDs and two flow controllers from confirmed results.</summary>
    internal static AirGasControlState Evaluate(AirGasControlState before, ZonalAirGasConfiguration c, ZonalAirGasResult? confirmed, AirGasActuatorPositions manual, bool airAutomatic, bool fanAutomatic, double bagasseDemand, double gasDemand, double dt)
    {
        // Without a confirmed result the flow measurements, gauges and inlet volumes all read as
        // zero.
        var bagassePrior = confirmed?.Network.Flow.BagasseKgPerSecond ?? 0;
        var gasPrior = confirmed?.Network.Flow.GasKgPerSecond ?? 0;
        // Latches: once pressure has been ready, the fans' automatic minimum speed stays in force
        // for every later step.
        var minimumEstablished = before.MinimumRegimeEstablished || PressureReady(c, confirmed);
        // Fuel admission in automatic air mode depends on ventilation judged from the state before
        // this step.
        var established = !airAutomatic || VentilationReady(before, c, confirmed, fanAutomatic);

        // Error signs make a positive error call for more speed on both fans: collector pressure
        // below setpoint for the forced-draft fan, furnace pressure above setpoint for the
        // induced-draft fan.
        var after = new AirGasControlState(
            StepFanLoop(before.Forced, c.CollectorPressureLoop, c.ForcedDraft, c.CollectorSetpointPaGauge - Gauge(AirGasNode.Collector), manual.ForcedDraftSpeed, Volume(AirGasComponent.ForcedDraftFan), AirGasComponent.ForcedDraftFan),
            StepFanLoop(before.Induced, c.FurnaceDraftLoop, c.InducedDraft, Gauge(AirGasNode.Furnace) - c.FurnaceSetpointPaGauge, manual.InducedDraftSpeed, Volume(AirGasComponent.InducedDraftFan), AirGasComponent.InducedDraftFan),
            StepFlowLoop(before.Bagasse, c.BagasseFlowLoop, bagasseDemand, bagassePrior, manual.BagasseOpening),
            StepFlowLoop(before.Gas, c.GasFlowLoop, gasDemand, gasPrior, manual.GasOpening))
        { VentilationEstablished = established, MinimumRegimeEstablished = minimumEstablished };
        // While either fan is at its pressure ceiling, fuel openings may not rise above their
        // previous values.
        return after.Forced.PressureCeilingActive || after.Induced.PressureCeilingActive
            ? after with { Bagasse = HoldAdmission(before.Bagasse, after.Bagasse), Gas = HoldAdmission(before.Gas, after.Gas) }
            : after;

        double Gauge(AirGasNode node) => confirmed?.Network.Nodes.Single(n => n.Id == node).GaugePressurePa ?? 0;
        double Volume(AirGasComponent id) => confirmed?.Network.Components.Single(component => component.Id == id).InletVolumeFlowCubicMetresPerSecond ?? 0;
        AirGasLoopState StepFanLoop(AirGasLoopState prior, ZonalAirGasLoopConfiguration loop, ZonalAirGasFanConfiguration fan, double error, double command, double volume, AirGasComponent id)
        {
            var curveFloor = CurveSpeedFloor(volume, fan.MaximumReferenceVolumeFlow);
            var standbyFloor = minimumEstablished ? fan.MinimumAutomaticSpeedRatio : 0;
            var centrifugalMinimum = Math.Max(standbyFloor, curveFloor);
            var next = StepLoop(prior, loop, error, command, fanAutomatic, fan.MaximumSpeedRatio, fan.MinimumRunningSpeedRatio, dt, centrifugalMinimum);
            // When the standby floor, not the curve floor, holds a fan up against a rising error,
            // the integral is raised to the back-calculated value so the loop leaves the floor
            // without first unwinding a deficit.
            if (fanAutomatic && next.CurveFloorActive && curveFloor < standbyFloor && error > 0) next = next with { Integral = Math.Max(next.Integral, next.Position - loop.ProportionalGain * error / loop.ErrorScale) };
            // Splits the single floor flag from StepLoop into which floor was binding.
            next = next with { CurveFloorActive = next.CurveFloorActive && curveFloor >= standbyFloor, StandbyFloorActive = next.CurveFloorActive && curveFloor < standbyFloor };
            if (confirmed is not null)
            {
                var component = confirmed.Network.Components.Single(b => b.Id == id);
                var inlet = confirmed.Network.Nodes.Single(node => node.Id == component.Inlet).AbsolutePressurePa;
                var outlet = confirmed.Network.Nodes.Single(node => node.Id == component.Outlet).AbsolutePressurePa;
                // The ceiling is checked from the absolute pressure rise over the inlet pressure,
                // and only for a fan that raises pressure and reports a positive total rise.
                if (outlet > inlet && component.FanTotalRisePa > 0) next = LimitFanPressure(prior, next, loop, fan, (outlet - inlet) / inlet, confirmed.Network.MaximumPressureFraction, error, dt);
            }
            return next;
        }
        AirGasLoopState StepFlowLoop(AirGasLoopState prior, ZonalAirGasLoopConfiguration loop, double demand, double flow, double manualOpening)
        {
            // A branch that is already open may keep modulating; a closed branch may only open
            // once ventilation is established.
            var admissible = established || prior.Position > 0;
            // Without admission or demand the loop runs in manual with command zero in automatic
            // air mode, so the branch closes at its rate limit.
            var next = StepLoop(prior, loop, demand - flow, airAutomatic ? 0 : manualOpening, airAutomatic && admissible && demand > 0, 1, 0, dt);
            return airAutomatic && !admissible && demand > 0 ? next with { AdmissionLimited = true } : next;
        }
    }

    /// <summary>Limits automatic acceleration when an admitted request would need more pressure than either fan can support.</summary>
    internal static bool TryProtectFanPressure(AirGasControlState before, AirGasControlState candidate, ZonalAirGasConfiguration c, ZonalAirGasEvaluation rejected, double dt, out AirGasControlState adjusted)
    {
        adjusted = candidate;
        // Only a network-domain rejection that lists fan pressure limits is handled; otherwise the
        // candidate is returned unchanged with false.
        if (rejected.Status != AirGasCoupledStatus.NetworkOutsideDomain || rejected.NetworkDiagnostic?.FanPressureLimits is not { Count: > 0 }) return false;
        adjusted = candidate with
        {
            Forced = Protect(AirGasComponent.ForcedDraftFan, before.Forced, candidate.Forced, c.ForcedDraft, c.CollectorPressureLoop, c.CollectorSetpointPaGauge - Gauge(AirGasNode.Collector)),
            Induced = Protect(AirGasComponent.InducedDraftFan, before.Induced, candidate.Induced, c.InducedDraft, c.FurnaceDraftLoop, Gauge(AirGasNode.Furnace) - c.FurnaceSetpointPaGauge),
            Bagasse = HoldAdmission(before.Bagasse, candidate.Bagasse),
            Gas = HoldAdmission(before.Gas, candidate.Gas)
        };
        // Reports whether the adjustment changed the Positions value.
        return adjusted.Positions != candidate.Positions;

        double Gauge(AirGasNode id) => rejected.NetworkDiagnostic!.Nodes.Single(n => n.Id == id).GaugePressurePa;
        AirGasLoopState Protect(AirGasComponent id, AirGasLoopState prior, AirGasLoopState next, ZonalAirGasFanConfiguration fan, ZonalAirGasLoopConfiguration loop, double error)
        {
            foreach (var limit in rejected.NetworkDiagnostic!.FanPressureLimits!)
            {
                if (limit.Component != id || !next.Automatic || next.Position <= 0) continue;
                // Scales the rejected candidate's pressure fraction back to the prior speed by the
                // speed ratio squared, for example 0.12 at speed 1.0 becomes 0.0972 at prior speed
                // 0.9; only the first limit listed for the fan is used.
                var pressureFraction = limit.Fraction * Math.Pow(prior.Position / next.Position, 2);
                return LimitFanPressure(prior, next, loop, fan, pressureFraction, limit.MaximumFraction, error, dt);
            }
            return next;
        }
    }

    /// <summary>Raises automatic speed demands to the curve floor when the coupled result reports a fan curve domain exceeded.</summary>
    internal static bool TryProtectFanCurves(AirGasControlState before, AirGasControlState candidate, ZonalAirGasConfiguration c, ZonalAirGasEvaluation rejected, double dt, out AirGasControlState adjusted)
    {
        adjusted = candidate;
        // Recognises the curve-domain rejection only by these two exact diagnostic messages.
        if (rejected.Status != AirGasCoupledStatus.NetworkOutsideDomain || rejected.Diagnostic is not ("InducedDraftFan: characterized curve domain exceeded." or "ForcedDraftFan: characterized curve domain exceeded.") || rejected.NetworkDiagnostic?.Components is not { Count: > 0 }) return false;
        var rateLimited = false;
        // Both fans are limited before the with expression so that rateLimited is final when the
        // local HoldAdmission below runs.
        var forced = Limit(AirGasComponent.ForcedDraftFan, before.Forced, candidate.Forced, c.ForcedDraft, c.CollectorPressureLoop);
        var induced = Limit(AirGasComponent.InducedDraftFan, before.Induced, candidate.Induced, c.InducedDraft, c.FurnaceDraftLoop);
        adjusted = candidate with
        {
            Forced = forced,
            Induced = induced,
            Bagasse = HoldAdmission(before.Bagasse, candidate.Bagasse),
            Gas = HoldAdmission(before.Gas, candidate.Gas)
        };
        return adjusted.Positions != candidate.Positions;

        AirGasLoopState Limit(AirGasComponent id, AirGasLoopState prior, AirGasLoopState next, ZonalAirGasFanConfiguration fan, ZonalAirGasLoopConfiguration loop)
        {
            if (!next.Automatic) return next;
            var volume = rejected.NetworkDiagnostic!.Components.Single(component => component.Id == id).InletVolumeFlowCubicMetresPerSecond;
            var curveFloor = CurveSpeedFloor(volume, fan.MaximumReferenceVolumeFlow);
            // Fans already at or above the curve floor, and manual fans, are left as the candidate
            // had them.
            if (curveFloor <= next.Position) return next;
            var maximumPosition = Math.Min(fan.MaximumSpeedRatio, prior.Position + loop.MaximumRatePerSecond * dt);
            rateLimited |= curveFloor > maximumPosition;
            // Speed is only ever raised, to the floor or as far as the rate limit and maximum
            // allow, and the integral is frozen at its prior value.
            return next with { Position = Math.Max(next.Position, Math.Min(curveFloor, maximumPosition)), Integral = prior.Integral, CurveFloorActive = true };
        }
        // Unlike the class-level HoldAdmission, fuel is held only when a fan could not reach its
        // curve floor within one rate step.
        AirGasLoopState HoldAdmission(AirGasLoopState prior, AirGasLoopState next) => next.Automatic && rateLimited && next.Position > prior.Position ? next with { Position = prior.Position, Integral = prior.Integral, AdmissionLimited = true } : next;
    }

    /// <summary>Fuel mass flow admissible for the confirmed air flow and safety ratio.</summary>
    internal static double FuelLimit(double confirmedAir, double airPerFuel, double safetyRatio, double maximum) => airPerFuel > 0 ? Math.Min(maximum, Math.Max(0, confirmedAir) / (airPerFuel * safetyRatio)) : maximum;
}
