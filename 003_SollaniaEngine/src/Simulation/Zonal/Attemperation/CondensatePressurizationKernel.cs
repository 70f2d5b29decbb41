/*
 * Turns a condenser candidate at one spray flow into a steady pressure, power and energy balance
 * through pump, line, check valve, regulating valve and nozzle down to the steam pressure.
 * HydraulicUpperBound gives a closed-form flow ceiling from the zero-flow head and the summed
 * quadratic resistances. Evaluate checks one flow along that chain and returns either a full
 * CondensatePressurizationPoint with restriction None, or a restriction with a negative margin.
 * Property lookups go through SweetwaterCondenserKernel and the IF97 adapter and share the
 * caller's work record. Pressures are kPa, enthalpies kJ/kg and flows kg/s, and every drop scales
 * with flow squared.
 */
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Deterministic algebraic pressure, flow and energy balance from condensate to valve exit.
/// A quadratic pressure-droop machine law is assessed from condensate fluid motion; no pump
/// rotation or transient is represented and no HMI command input is added.
/// </summary>
internal sealed class CondensatePressurizationKernel
{
    /// <summary>
    /// Standard gravity in m/s², turned into a kJ/kg elevation term in Evaluate.
    /// </summary>
    private const double Gravity = 9.80665d;
    private readonly CondensatePressurizationParameters parameters;
    private readonly FeedwaterSprayBranchParameters branch;

    internal CondensatePressurizationParameters Parameters => parameters;

    internal CondensatePressurizationKernel(
        CondensatePressurizationParameters parameters,
        FeedwaterSprayBranchParameters branch)
    {
        System.ArgumentNullException.ThrowIfNull(parameters);
        System.ArgumentNullException.ThrowIfNull(branch);
        SweetwaterCondenserKernel.Check(parameters.PressureAtZeroFlowKpa, false);
        SweetwaterCondenserKernel.Check(parameters.PressureDroopKpaPerMassFlowSquared, false);
        SweetwaterCondenserKernel.Check(parameters.InletResistanceKpaPerMassFlowSquared, false);
        SweetwaterCondenserKernel.Check(parameters.HydraulicEfficiencyFraction, true);
        SweetwaterCondenserKernel.Check(parameters.MotorEfficiencyFraction, true);
        // Both efficiencies are also capped at 1, so each later power divided by them is never
        // below the power it comes from.
        if (parameters.HydraulicEfficiencyFraction > 1d ||
            parameters.MotorEfficiencyFraction > 1d)
            throw new System.ArgumentOutOfRangeException(nameof(parameters));
        SweetwaterCondenserKernel.Check(parameters.MaximumModeledMassFlowKgPerSecond, true);
        SweetwaterCondenserKernel.Check(parameters.MinimumLiquidSubcoolingKelvin, true);
        branch.Validate();
        this.parameters = parameters;
        this.branch = branch;
    }

    internal double HydraulicUpperBound(
        in CondensateWaterSupplyInput input,
        double extractionResistance)
    {
        // Pressure available at zero flow: drum-to-steam difference plus pump shutoff head, minus
        // check-valve cracking. A negative value is clamped below, which makes the bound 0.
        var maximumBonusPressure = input.Condenser.DrumPressureKpaAbsolute -
            input.SteamPressureKpaAbsolute + parameters.PressureAtZeroFlowKpa -
            branch.CheckValveCrackingPressureKpa;
        // Valve and nozzle resistances scale by 1/opening² because the requested opening throttles
        // them. With 200 kPa available and a total resistance of 0.5, the bound is √400 = 20 kg/s.
        var resistance = extractionResistance +
            parameters.InletResistanceKpaPerMassFlowSquared +
            parameters.PressureDroopKpaPerMassFlowSquared +
            branch.LineResistanceKpaPerMassFlowSquared +
            (branch.NozzleResistanceKpaPerMassFlowSquared +
                branch.RegulationResistanceKpaPerMassFlowSquared) /
            (input.RequestedOpening * input.RequestedOpening);
        return System.Math.Sqrt(System.Math.Max(0d, maximumBonusPressure) / resistance);
    }

    internal PressurizationAssessment Evaluate(
        in CondenserCandidate condenser,
        in CondensateWaterSupplyInput input,
        ref WaterSupplyWork work)
    {
        var flow = condenser.Flow;
        var flowSquared = flow * flow;
        // Pump head falls with flow squared. A non-positive head, or a flow above the modeled
        // range, means the pump gives no usable pressurization.
        var bonus = parameters.PressureAtZeroFlowKpa -
            parameters.PressureDroopKpaPerMassFlowSquared * flowSquared;
        if (bonus <= 0d || flow > parameters.MaximumModeledMassFlowKgPerSecond)
            return Failed(CondensateWaterSupplyRestriction.PressurizationUnavailable, -1d);

        var inletDrop = parameters.InletResistanceKpaPerMassFlowSquared * flowSquared;
        var inletPressure = condenser.Pressure - inletDrop;
        if (!SweetwaterCondenserKernel.ValidPressure(inletPressure))
            return Failed(CondensateWaterSupplyRestriction.InletNotLiquid, -1d);
        try
        {
            // With no inlet drop, the condenser's own saturation state is reused instead of a new
            // lookup.
            var basePump = inletDrop == 0d
                ? condenser.Hot
                : SweetwaterCondenserKernel.Saturation(inletPressure, ref work);
            var inletT = SweetwaterCondenserKernel.Temperature(
                inletPressure,
                condenser.OutletEnthalpy,
                basePump,
                ref work);
            // Subcooling must cover the required margin. A failing margin is scaled by 1/100, so 2
            // K short reports −0.02.
            var subcool = basePump.TemperatureKelvin -
                parameters.MinimumLiquidSubcoolingKelvin - inletT;
            if (condenser.OutletEnthalpy >= basePump.LiquidSpecificEnthalpyKjPerKg ||
                subcool < 0d || inletT < 273.15d)
                return Failed(
                    CondensateWaterSupplyRestriction.InletNotLiquid,
                    System.Math.Min(-1e-14d, subcool / 100d));
            ++work.If97;
            // Specific volume is taken at condenser pressure and outlet enthalpy, and is then used
            // as constant for pump work and static head. The counter tracks this direct adapter
            // call.
            var volume = SeuIf97PrimitiveAdapter.EvaluateSpecificVolumeFromPressureEnthalpy(
                condenser.Pressure,
                condenser.OutletEnthalpy);
            SweetwaterCondenserKernel.Check(volume, true);
            // g·h/1000 is potential energy in kJ/kg. Dividing by specific volume in m³/kg gives
            // the static head in kPa.
            var elevation = Gravity * branch.ElevationMetres / 1000d;
            var elevationPressure = elevation / volume;
            var pumpOutlet = inletPressure + bonus;
            if (!double.IsFinite(pumpOutlet) || pumpOutlet > 100000d)
                return Failed(CondensateWaterSupplyRestriction.InvalidThermodynamicState, -1d);
            var lineDrop = branch.LineResistanceKpaPerMassFlowSquared * flowSquared;
            // Pressure left for the regulating valve and nozzle after steam back pressure, static
            // head, line drop and check-valve cracking.
            var availableValveBonus = pumpOutlet - input.SteamPressureKpaAbsolute -
                elevationPressure - lineDrop - branch.CheckValveCrackingPressureKpa;
            var fixedValveResistance = branch.RegulationResistanceKpaPerMassFlowSquared +
                branch.NozzleResistanceKpaPerMassFlowSquared;
            // Valve plus nozzle drop if held at the requested opening. A negative residual means
            // that opening cannot pass this flow.
            var openingAtMaximum = fixedValveResistance * flowSquared /
                (input.RequestedOpening * input.RequestedOpening);
            var residual = availableValveBonus - openingAtMaximum;
            var availableAtZero = input.Condenser.DrumPressureKpaAbsolute -
                input.SteamPressureKpaAbsolute + parameters.PressureAtZeroFlowKpa -
                branch.CheckValveCrackingPressureKpa;
            // Scales the flow toward the point where the residual reaches zero. With 200 kPa above
            // static head and a residual of −50, the limit is flow × √(200/250) ≈ 0.89 × flow.
            var hydraulicLimit = flow * System.Math.Sqrt(System.Math.Max(0d,
                availableAtZero - elevationPressure) /
                (availableAtZero - elevationPressure - residual));
            // The shortfall is normalized by shutoff head, with a floor of 1 kPa so a tiny head
            // cannot blow up the margin.
            if (residual < 0d)
                return new PressurizationAssessment(
                    default,
                    residual / System.Math.Max(1d, parameters.PressureAtZeroFlowKpa),
                    CondensateWaterSupplyRestriction.HydraulicCapacity,
                    hydraulicLimit);

            // With a residual ≥ 0 the square root never exceeds the requested opening, so the
            // valve throttles to use up exactly the available pressure. This is what drives the
            // valve-exit balance below to zero.
            var opening = System.Math.Min(
                input.RequestedOpening,
                System.Math.Sqrt(fixedValveResistance * flowSquared / availableValveBonus));
            // Flow squared over opening squared feeds both the nozzle and the regulating drops.
            var area = flowSquared / (opening * opening);
            var nozzleDrop = branch.NozzleResistanceKpaPerMassFlowSquared * area;
            if (nozzleDrop < branch.MinimumNozzleDifferentialPressureKpa - 1e-9d)
                return Failed(CondensateWaterSupplyRestriction.NozzlePressure, -1d);
            // kPa · m³/kg · kg/s gives kW. The electrical figure divides by hydraulic efficiency
            // and the shaft figure divides that by motor efficiency: 10 kW at 0.8 and 0.9 gives
            // 12.5 and about 13.9 kW.
            var hydraulicPower = flow * bonus * volume;
            var electrical = hydraulicPower / parameters.HydraulicEfficiencyFraction;
            var shaft = electrical / parameters.MotorEfficiencyFraction;
            // The enthalpy rise per kg equals the electrical power per unit flow minus the
            // elevation potential energy, so pump losses end up as heat in the water.
            var pumpEnthalpy = condenser.OutletEnthalpy +
                bonus * volume / parameters.HydraulicEfficiencyFraction - elevation;
            var nozzlePressure = input.SteamPressureKpaAbsolute + nozzleDrop;
            if (!SweetwaterCondenserKernel.ValidPressure(nozzlePressure))
                return Failed(CondensateWaterSupplyRestriction.InvalidThermodynamicState, -1d);
            var nozzleBase = SweetwaterCondenserKernel.Saturation(
                nozzlePressure,
                ref work);
            var nozzleT = SweetwaterCondenserKernel.Temperature(
                nozzlePressure,
                pumpEnthalpy,
                nozzleBase,
                ref work);
            var nozzleSubcool = nozzleBase.TemperatureKelvin -
                branch.MinimumLiquidSubcoolingKelvin - nozzleT;
            // The pumped water must still be subcooled liquid at nozzle pressure, using the
            // branch's own subcooling requirement.
            if (pumpEnthalpy >= nozzleBase.LiquidSpecificEnthalpyKjPerKg ||
                nozzleSubcool < 0d || nozzleT < 273.15d)
                return Failed(
                    CondensateWaterSupplyRestriction.NozzleInletNotLiquid,
                    System.Math.Min(-1e-14d, nozzleSubcool / 100d));
            var resistance = branch.RegulationResistanceKpaPerMassFlowSquared * area;
            // This should be zero because of the throttled opening chosen above. It is kept in the
            // point as a balance check.
            var valveExit = pumpOutlet - input.SteamPressureKpaAbsolute -
                elevationPressure - lineDrop - nozzleDrop - resistance -
                branch.CheckValveCrackingPressureKpa;
            // The water-energy residual term is zero by construction apart from rounding, and the
            // final term is identically zero.
            var point = new CondensatePressurizationPoint(
                flow,
                inletPressure,
                pumpOutlet,
                bonus,
                volume,
                inletT,
                nozzlePressure,
                nozzleT,
                pumpEnthalpy,
                opening,
                inletDrop,
                lineDrop,
                resistance,
                nozzleDrop,
                branch.CheckValveCrackingPressureKpa,
                elevationPressure,
                hydraulicPower,
                electrical,
                shaft,
                shaft - electrical,
                flow * elevation,
                valveExit,
                flow * (pumpEnthalpy - condenser.OutletEnthalpy) - electrical + flow * elevation,
                shaft - electrical - (shaft - electrical));
            // A balance error beyond 1e-6, or a non-finite shaft power, throws instead of
            // returning a restriction.
            if (!double.IsFinite(shaft) || System.Math.Abs(valveExit) > 1e-6d ||
                System.Math.Abs(point.WaterEnergyResidualKw) > 1e-6d)
                throw new CondensateWaterSupplyConvergenceException(
                    "Algebraic supply failed its pressure/energy balance.");
            // On success the margin is the smaller of the normalized pressure reserve and the
            // tighter of the two subcoolings divided by 100.
            return new PressurizationAssessment(
                point,
                System.Math.Min(residual / System.Math.Max(1d, parameters.PressureAtZeroFlowKpa),
                    System.Math.Min(subcool, nozzleSubcool) / 100d),
                CondensateWaterSupplyRestriction.None,
                hydraulicLimit);
        }
        catch (System.ArgumentException)
        {
            // An ArgumentException raised during the evaluation is reported as an invalid
            // thermodynamic state instead of escaping to the caller.
            return Failed(CondensateWaterSupplyRestriction.InvalidThermodynamicState, -1d);
        }
    }

    /// <summary>
    /// Failures carry no point and a zero hydraulic limit. Their margin is clamped to at most
    /// −1e-14, so it is always strictly negative.
    /// </summary>
    private static PressurizationAssessment Failed(
        CondensateWaterSupplyRestriction limit,
        double margin) => new(default, System.Math.Min(-1e-14d, margin), limit, 0d);
}
