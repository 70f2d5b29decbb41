/*
 * Simulates a feedwater pump one step at a time with an evaluate-then-commit protocol. Evaluate
 * ramps the normalized speed toward the enabled command and solves a quadratic-resistance pressure
 * balance between source and drum. It checks liquid state through the IF97 adapter and integrates
 * mass and energy over the step into a candidate result, without touching the stored state. Commit
 * installs that candidate's after-state only when the result reports it belongs to this kernel's
 * owner token and current state. Reset zeroes speed and totals while still advancing the revision.
 */
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Feedwater;

internal sealed class FeedwaterPumpingKernel
{
    private readonly FeedwaterPumpingParameters _parameters;
    /// <summary>
    /// Identity token handed to every result, so ValidateCommit can tie a result to this particular
    /// kernel instance.
    /// </summary>
    private readonly object _owner = new();
    /// <summary>
    /// Initial state: revision 0, stopped, pressure not sufficient, and all five accumulated totals
    /// at zero.
    /// </summary>
    private FeedwaterPumpState _state =
        new(0, 0d, false, 0d, 0d, 0d, 0d, 0d);

    public FeedwaterPumpingKernel(FeedwaterPumpingParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        // Evaluate never re-checks parameters, so this is the only validation they receive before
        // being used as divisors and resistances.
        parameters.Validate();
        _parameters = parameters;
    }

    public FeedwaterPumpState State => _state;

    public FeedwaterPumpingResult Evaluate(FeedwaterPumpingInput input)
    {
        ValidateInput(input);
        var speed = AdvanceSpeed(input);
        var hydraulics = EvaluateHydraulics(input, speed);
        // Hysteresis on the margin. Once sufficient, the flag stays on while the margin exceeds
        // the off threshold; otherwise it needs the on threshold. With on 50 kPa and off 20 kPa, a
        // margin of 30 keeps an existing true but never sets it. A null margin or zero speed gives
        // false.
        var sufficient =
            speed > 0d
            && hydraulics.PressureMarginKpa is { } margin
            && (_state.PressureSufficient
                ? margin > _parameters.PressureSufficientOffMarginKpa
                : margin >= _parameters.PressureSufficientOnMarginKpa);
        // The revision increments under checked arithmetic and throws on overflow. Each total adds
        // the rate evaluated at the end-of-step speed multiplied by the step length.
        var after = new FeedwaterPumpState(checked(_state.Revision + 1), speed, sufficient,
            Accumulate(_state.DeliveredMassKg, hydraulics.MassFlowKgPerSecond, input.StepSeconds),
            Accumulate(_state.HydraulicEnergyKj, hydraulics.HydraulicPowerKw, input.StepSeconds),
            Accumulate(_state.ShaftEnergyKj, hydraulics.ShaftPowerKw, input.StepSeconds),
            Accumulate(_state.ElectricalEnergyKj, hydraulics.ElectricalPowerKw, input.StepSeconds),
            Accumulate(_state.MotorLossEnergyKj, hydraulics.MotorLossPowerKw, input.StepSeconds));
        // The result carries both the before and after states; _state itself is unchanged until
        // Commit.
        return new FeedwaterPumpingResult(_owner, _state, after, input, hydraulics);
    }

    public void ValidateCommit(FeedwaterPumpingResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        if (!result.BelongsTo(_owner, _state))
            throw new InvalidOperationException(
                "The pump candidate is foreign, stale, or already committed.");
    }

    public void Commit(FeedwaterPumpingResult result)
    {
        // Validation runs before the assignment, so a rejected result leaves the stored state
        // untouched.
        ValidateCommit(result);
        _state = result.StateAfter;
    }

    /// <summary>
    /// Bumps the revision rather than restarting at 0, so the reset state has a different revision
    /// from the one it replaces.
    /// </summary>
    public void Reset() =>
        _state = new FeedwaterPumpState(checked(_state.Revision + 1), 0d, false,
            0d, 0d, 0d, 0d, 0d);

    /// <summary>
    /// Linear ramp: a full 0-to-1 swing takes StartRampSeconds, and a 1-to-0 swing takes
    /// StopRampSeconds.
    /// </summary>
    private double AdvanceSpeed(FeedwaterPumpingInput input)
    {
        var target = input.EnabledCommand ? 1d : 0d;
        var distance = Math.Abs(target - _state.NormalizedSpeed);
        var duration = input.EnabledCommand
            ? _parameters.StartRampSeconds : _parameters.StopRampSeconds;
        var speedStep = input.StepSeconds / duration;
        // Snaps to the target when the step would overshoot or leave under 1e-12. Example: start
        // ramp 10 s, step 1 s, speed 0.95 gives a step of 0.1, which covers the 0.05 gap, so the
        // result is 1.
        return speedStep >= distance || distance - speedStep <= 0.000000000001d
            ? target : _state.NormalizedSpeed + Math.CopySign(speedStep, target - _state.NormalizedSpeed);
    }

    private FeedwaterHydraulicEvaluation EvaluateHydraulics(
        FeedwaterPumpingInput input, double speed)
    {
        var parameters = _parameters;
        // Shutoff head scales with speed squared; half speed gives a quarter of the rated shutoff
        // differential.
        var shutoff = speed * speed * parameters.ShutoffDifferentialPressureKpa;
        // Pressure available at zero flow after static head and check-valve cracking; the margin
        // against the drum must be positive for any flow.
        var suctionMinimumLift = input.SourcePressureKpaAbsolute + shutoff
            - parameters.StaticPressureKpa - parameters.CheckValveCrackingPressureKpa;
        var marginUnclamped = suctionMinimumLift - input.DrumPressureKpaAbsolute;
        var limits = FeedwaterPumpingLimit.None;
        if (speed == 0d) limits |= FeedwaterPumpingLimit.PumpOff;
        if (input.ValveOpening == 0d) limits |= FeedwaterPumpingLimit.ValveClosed;
        if (marginUnclamped <= 0d)
            limits |= FeedwaterPumpingLimit.InsufficientDifferentialPressure;
        var fixedResistance = parameters.CurveResistance
            + parameters.SuctionResistanceKpaPerMassFlowSquared
            + parameters.DischargeLineResistanceKpaPerMassFlowSquared
            + parameters.EconomizerResistanceKpaPerMassFlowSquared;
        // Solves margin = Rv·(m/x)² + R·m² for actual flow m = x·attemptedMass. Example: margin
        // 400, Rv 1, R 3, x 0.5 gives attemptedMass 15.12 and m 7.56 (228.6 + 171.4 = 400). Any
        // limit forces zero.
        var attemptedMass = limits == FeedwaterPumpingLimit.None
            ? Math.Sqrt(marginUnclamped /
                (parameters.ValveFullOpenResistanceKpaPerMassFlowSquared
                 + fixedResistance * input.ValveOpening * input.ValveOpening))
            : 0d;
        var massFlow = input.ValveOpening * attemptedMass;
        var suction = input.SourcePressureKpaAbsolute
            - parameters.SuctionResistanceKpaPerMassFlowSquared * massFlow * massFlow;
        var pumpDifferential = shutoff
            - parameters.CurveResistance * massFlow * massFlow;
        // Flow above the modeled maximum, or a negative pump rise, marks the point as outside the
        // pump envelope.
        if (massFlow > parameters.MaximumModeledMassFlowKgPerSecond
            || pumpDifferential < 0d)
            limits |= FeedwaterPumpingLimit.OutsidePumpEnvelope;

        double? sourceEnthalpy = null;
        double? suctionTemperature = null;
        // The source must sit at least MinimumLiquidSubcoolingKelvin below saturation at its own
        // pressure.
        var boundarySaturation = SeuIf97PrimitiveAdapter
            .EvaluateSaturatedEnthalpiesAtPressure(input.SourcePressureKpaAbsolute);
        var subcooled = boundarySaturation.TemperatureKelvin
            - input.SourceTemperatureKelvin
            >= parameters.MinimumLiquidSubcoolingKelvin;
        if (subcooled)
        {
            sourceEnthalpy = SeuIf97PrimitiveAdapter
                .EvaluateEnthalpyFromPressureTemperature(
                    input.SourcePressureKpaAbsolute,
                    input.SourceTemperatureKelvin);
            // The suction pressure, lowered by the suction loss, must still hold the source
            // enthalpy as subcooled liquid.
            if (IsLiquid(suction, sourceEnthalpy.Value, out var suctionTemperatureValue))
                suctionTemperature = suctionTemperatureValue;
            else
                limits |= FeedwaterPumpingLimit.InvalidLiquidSupply;
        }
        else
            limits |= FeedwaterPumpingLimit.InvalidLiquidSupply;

        // Converts g·h from J/kg to kJ/kg; 10 m gives about 0.098 kJ/kg.
        var elevation = 9.80665d * parameters.StaticElevationMetres / 1000d;
        double? discharge = null;
        double? delivery = null;
        // InvalidLiquidSupply being clear implies the subcooled branch ran, so sourceEnthalpy has
        // a value here.
        if (massFlow > 0d
            && (limits & (FeedwaterPumpingLimit.InvalidLiquidSupply
                | FeedwaterPumpingLimit.OutsidePumpEnvelope)) == 0)
        {
            // Enthalpy rise is Δp/(ρ·η); kPa divided by kg/m³ yields kJ/kg.
            discharge = sourceEnthalpy!.Value
                + pumpDifferential
                / (parameters.ReferenceWaterDensityKgPerCubicMetre
                    * parameters.HydraulicEfficiencyFraction);
            delivery = discharge.Value - elevation;
            // Discharge is checked at suction plus pump rise, and delivery at drum pressure.
            if (!IsLiquid(suction + pumpDifferential, discharge.Value, out _)
                || !IsLiquid(input.DrumPressureKpaAbsolute, delivery.Value, out _))
                limits |= FeedwaterPumpingLimit.InvalidLiquidDelivery;
        }

        var valid = (limits & (FeedwaterPumpingLimit.InvalidLiquidSupply
            | FeedwaterPumpingLimit.OutsidePumpEnvelope
            | FeedwaterPumpingLimit.InvalidLiquidDelivery)) == 0;
        // Invalid states force zero accepted flow, so the accepted pressures below reduce to
        // source pressure and full shutoff rise.
        var accepted = valid ? massFlow : 0d;
        var open = accepted > 0d;
        // Accepted pressures are null when the source is not subcooled, and that null flows on
        // into the margin.
        double? acceptedSuction = !subcooled
            ? null : input.SourcePressureKpaAbsolute
            - parameters.SuctionResistanceKpaPerMassFlowSquared * accepted * accepted;
        double? acceptedDifferential = !subcooled
            ? null : shutoff - parameters.CurveResistance * accepted * accepted;
        double? acceptedDischarge = acceptedSuction.HasValue
            && acceptedDifferential.HasValue
            ? acceptedSuction.Value + acceptedDifferential.Value : null;
        // With no flow, the enthalpies are dropped and suction temperature falls back to the
        // source temperature, if subcooled.
        if (!open)
        {
            discharge = null;
            delivery = null;
            suctionTemperature = subcooled ? input.SourceTemperatureKelvin : null;
        }
        // Valve loss uses attemptedMass, the full-opening-equivalent flow, matching the Rv·(m/x)²
        // term. Check-valve cracking counts only while flowing, and static pressure counts always.
        var losses = new FeedwaterPressureLosses(
            parameters.SuctionResistanceKpaPerMassFlowSquared * accepted * accepted,
            parameters.DischargeLineResistanceKpaPerMassFlowSquared
                * accepted * accepted,
            parameters.EconomizerResistanceKpaPerMassFlowSquared * accepted * accepted,
            open ? parameters.ValveFullOpenResistanceKpaPerMassFlowSquared
                * attemptedMass * attemptedMass : 0d,
            open ? parameters.CheckValveCrackingPressureKpa : 0d,
            parameters.StaticPressureKpa);
        // When not flowing, this margin is also reported as HeldBoundaryDifferentialKpa.
        var pressureMargin = acceptedDischarge - input.DrumPressureKpaAbsolute
            - parameters.StaticPressureKpa - losses.DischargeLineKpa
            - losses.EconomizerKpa - parameters.CheckValveCrackingPressureKpa;
        var residual = open
            ? input.SourcePressureKpaAbsolute + acceptedDifferential
                - input.DrumPressureKpaAbsolute - losses.TotalKpa
            : null;
        // Volumetric flow times differential: m³/s × kPa = kW.
        var hydraulicPower = open
            ? accepted / parameters.ReferenceWaterDensityKgPerCubicMetre
                * acceptedDifferential!.Value
            : 0d;
        var shaftPower = hydraulicPower / parameters.HydraulicEfficiencyFraction;
        var electricalPower = shaftPower / parameters.MotorEfficiencyFraction;
        // Regime precedence: invalid supply or delivery, then pump stopped, then valve shut, then
        // no flow, otherwise Flowing.
        return new FeedwaterHydraulicEvaluation
        {
            Regime = !valid ? FeedwaterFlowRegime.SupplyInterlockClosed
                : speed == 0d ? FeedwaterFlowRegime.PumpIsolated
                : input.ValveOpening == 0d ? FeedwaterFlowRegime.ValveClosed
                : !open ? FeedwaterFlowRegime.CheckValveClosed : FeedwaterFlowRegime.Flowing,
            Limits = limits,
            SourcePressureKpaAbsolute = input.SourcePressureKpaAbsolute,
            DrumPressureUsedKpaAbsolute = input.DrumPressureKpaAbsolute,
            AttemptedMassFlowKgPerSecond = massFlow,
            AttemptedSuctionPressureKpaAbsolute = suction,
            AttemptedPumpDifferentialPressureKpa = pumpDifferential,
            MassFlowKgPerSecond = accepted,
            SuctionPressureKpaAbsolute = acceptedSuction,
            DischargePressureKpaAbsolute = acceptedDischarge,
            PumpDifferentialPressureKpa = acceptedDifferential,
            Losses = losses,
            PressureMarginKpa = pressureMargin,
            HeldBoundaryDifferentialKpa = open ? null : pressureMargin,
            SourceSpecificEnthalpyKjPerKg = sourceEnthalpy,
            SuctionTemperatureKelvin = suctionTemperature,
            DischargeSpecificEnthalpyKjPerKg = discharge,
            DeliverySpecificEnthalpyKjPerKg = delivery,
            HydraulicPowerKw = hydraulicPower,
            ShaftPowerKw = shaftPower,
            ElectricalPowerKw = electricalPower,
            MotorLossPowerKw = electricalPower - shaftPower,
            ElevationPowerKw = accepted * elevation,
            HydraulicResidualKpa = residual,
            PumpEnergyResidualKw = valid
                ? open
                    ? shaftPower - accepted * (discharge!.Value - sourceEnthalpy!.Value)
                    : 0d
                : (double?)null,
            CircuitEnergyResidualKw = valid
                ? open
                    ? shaftPower - accepted * (delivery!.Value - sourceEnthalpy!.Value)
                        - accepted * elevation
                    : 0d
                : (double?)null,
        };
    }

    /// <summary>
    /// Returns false with a NaN temperature outside 1–20000 kPa or at or above saturated-liquid
    /// enthalpy. Otherwise it requires the configured subcooling below the saturation temperature.
    /// </summary>
    private bool IsLiquid(double pressure, double enthalpy, out double temperature)
    {
        temperature = double.NaN;
        if (pressure < 1d || pressure > 20000d) return false;
        var saturation = SeuIf97PrimitiveAdapter.EvaluateSaturatedEnthalpiesAtPressure(pressure);
        if (enthalpy >= saturation.LiquidSpecificEnthalpyKjPerKg) return false;
        temperature = SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(
            pressure, enthalpy);
        return saturation.TemperatureKelvin - temperature
            >= _parameters.MinimumLiquidSubcoolingKelvin;
    }

    /// <summary>
    /// Pressure bounds match the window IsLiquid accepts; the temperature range is 273.15–623.15 K,
    /// and the step is limited to 3600 s.
    /// </summary>
    private static void ValidateInput(FeedwaterPumpingInput input)
    {
        FeedwaterPumpingParameters.Range(input.StepSeconds,
            double.Epsilon, 3600d, nameof(input.StepSeconds));
        FeedwaterPumpingParameters.Range(input.ValveOpening,
            0d, 1d, nameof(input.ValveOpening));
        FeedwaterPumpingParameters.Range(input.DrumPressureKpaAbsolute,
            1d, 20000d, nameof(input.DrumPressureKpaAbsolute));
        FeedwaterPumpingParameters.Range(input.SourceTemperatureKelvin,
            273.15d, 623.15d, nameof(input.SourceTemperatureKelvin));
        FeedwaterPumpingParameters.Range(input.SourcePressureKpaAbsolute,
            1d, 20000d, nameof(input.SourcePressureKpaAbsolute));
    }

    /// <summary>
    /// Runs inside Evaluate, so a non-finite total throws before any candidate exists and the
    /// stored state stays as it was.
    /// </summary>
    private static double Accumulate(double accumulated, double rate, double seconds)
    {
        var value = accumulated + rate * seconds;
        if (!double.IsFinite(value))
            throw new InvalidOperationException("Pump accumulated mass or energy overflowed.");
        return value;
    }
}
