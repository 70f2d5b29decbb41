/*
 * Models a feedwater storage tank held at a fixed pressure, stepping its mass, enthalpy and
 * dissolved-solids inventory through a prepare, finish and commit protocol. Prepare mixes the
 * current state with an accepted return stream and a level-controlled makeup, removes ambient heat
 * loss, boils off any enthalpy above saturated liquid and vents liquid that would overfill the
 * vessel, all without changing State. Finish subtracts the pump withdrawal from that preview and
 * checks mass, energy and solids balances, and Commit then replaces State. Each preview and result
 * carries the state it was built from, so Finish and Commit reject any that no longer matches the
 * current one.
 */
using System.Reflection;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// Outcome of Finish: the preview it started from, the state to commit, the liquid drawn by the
/// pump, and the three balance residuals that passed the tolerance check.
/// </summary>
public readonly record struct FeedwaterTankResult(FeedwaterTankPreview Preview, FeedwaterTankState Next,
    FeedwaterTransfer Withdrawal, double MassResidualKg, double EnergyResidualKj, double SolidsResidualKg);

public sealed class FeedwaterTankKernel
{
    private readonly ZonalFeedwaterTankConfiguration p;
    /// <summary>
    /// Saturated liquid and vapor specific enthalpies at the tank pressure; their difference is the
    /// latent heat that turns excess enthalpy into boiled-off mass.
    /// </summary>
    private readonly double hf;
    private readonly double hg;
    private readonly double saturationTemperature;
    /// <summary>
    /// Saturated-liquid specific volume at tank pressure, the largest volume liquid takes in the
    /// allowed temperature range, so limits sized with it still hold after the liquid warms to
    /// saturation.
    /// </summary>
    private readonly double maximumSpecificVolume;
    private readonly double makeupH;
    /// <summary>
    /// Enthalpy of liquid at the triple-point temperature, the lower bracket for the subcooled
    /// solve in Prepare.
    /// </summary>
    private readonly double minimumH;
    /// <summary>
    /// Return enthalpy envelope valid over the whole accepted return pressure range, from 5 kPa
    /// above tank pressure up to 2000 kPa: the lower bound takes the larger, and the upper bound
    /// the smaller, of the limits at both ends.
    /// </summary>
    private readonly double returnMinH;
    private readonly double returnMaxH;
    public FeedwaterTankState State { get; private set; }

    public FeedwaterTankKernel(ZonalFeedwaterTankConfiguration parameters)
    {
        // Validation runs before any property call, so the saturation lookups below only see
        // pressures and temperatures inside the checked ranges.
        p = parameters; Validate(parameters);
        var sat = SeuIf97PrimitiveAdapter.EvaluateSaturationAtPressure(p.PressureKpaAbsolute);
        hf = sat.LiquidSpecificEnthalpyKjPerKg; hg = sat.VaporSpecificEnthalpyKjPerKg;
        saturationTemperature = sat.TemperatureKelvin;
        maximumSpecificVolume = sat.LiquidSpecificVolumeCubicMetresPerKg;
        makeupH = SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(p.PressureKpaAbsolute, p.MakeupTemperatureKelvin);
        minimumH = SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(p.PressureKpaAbsolute, 273.16);
        double highP = p.PressureKpaAbsolute + 5d;
        returnMinH = Math.Max(SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(highP, p.MinimumReturnTemperatureKelvin),
            SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(2000d, p.MinimumReturnTemperatureKelvin));
        var highSaturation = SeuIf97PrimitiveAdapter.EvaluateSaturatedEnthalpiesAtPressure(highP);
        // The upper bound stays 1e-5 kJ/kg below saturated liquid at the lowest return pressure,
        // and its temperature is capped 1e-3 K below saturation there, so a return at the bound is
        // still subcooled.
        returnMaxH = Math.Min(highSaturation.LiquidSpecificEnthalpyKjPerKg - 1e-5, Math.Min(
            SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(highP, Math.Min(p.MaximumReturnTemperatureKelvin, highSaturation.TemperatureKelvin - 1e-3)),
            SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(2000d, p.MaximumReturnTemperatureKelvin)));
        var point = SeuIf97PrimitiveAdapter.EvaluatePressureTemperature(p.PressureKpaAbsolute, p.InitialTemperatureKelvin);
        // The initial inventory starts at revision 0 with makeup closed; enthalpy and solids are
        // totals, e.g. 1000 kg at 50 ppm holds 0.05 kg of solids.
        State = new FeedwaterTankState(0, p.InitialMassKg, p.InitialMassKg * point.SpecificEnthalpyKjPerKg,
            p.InitialMassKg * p.InitialSolidsPpm * 1e-6, p.InitialTemperatureKelvin,
            1d / point.SpecificVolumeCubicMetresPerKg, false);
    }

    public static void Validate(ZonalFeedwaterTankConfiguration p)
    {
        ArgumentNullException.ThrowIfNull(p);
        // Every public property is unboxed as double, so a property of any other type makes the
        // cast throw rather than being checked.
        foreach (var f in typeof(ZonalFeedwaterTankConfiguration).GetProperties())
            if (!double.IsFinite((double)f.GetValue(p)!)) throw new ArgumentException("Tank fields must be finite.");
        // Besides the ranges, the level set points must rise in the order on, off, high, and the
        // high-level volume must stay strictly below the vessel volume.
        if (p.PressureKpaAbsolute is < 50 or > 120 || p.VolumeCubicMetres is < .1 or > 10000 || p.AreaSquareMetres is < .1 or > 1000 || p.InitialMassKg is > 1e7 || p.MinimumMassKg < 1 || p.InitialMassKg < p.MinimumMassKg || p.InitialTemperatureKelvin is < 273.16 or > 373.15 || p.MakeupTemperatureKelvin is < 273.16 or > 363.15 || p.UaKwPerKelvin is < 0 or > 100 || p.AmbientTemperatureKelvin is < 273.16 or > 373.15 || p.MakeupMaximumKgPerSecond is < 0 or > 1000 || p.MakeupOnLevelMetres <= 0 || p.MakeupOffLevelMetres <= p.MakeupOnLevelMetres || p.HighLevelMetres < p.MakeupOffLevelMetres || p.HighLevelMetres * p.AreaSquareMetres >= p.VolumeCubicMetres || p.HighLevelMetres is > 100 || p.PumpBelowBottomMetres is < 0 or > 100 || p.NpshrInterceptMetres is < 0 or > 100 || p.NpshrQuadratic is < 0 or > 1 || p.NpshMarginMetres is < 0 or > 100 || p.MinimumReturnTemperatureKelvin < 273.16 || p.MaximumReturnTemperatureKelvin < p.MinimumReturnTemperatureKelvin || p.MaximumReturnTemperatureKelvin > 473.15 || p.InitialSolidsPpm is < 0 or > 1e5 || p.MakeupSolidsPpm is < 0 or > 1e5 || p.MaximumReturnSolidsPpm is < 0 or > 1e5)
            throw new ArgumentException("Invalid tank geometry, controller or liquid boundaries.");
        var sat = SeuIf97PrimitiveAdapter.EvaluateSaturationAtPressure(p.PressureKpaAbsolute);
        // The initial mass is counted at saturated-liquid specific volume, so it must fit under
        // high level even after expanding to the boiling point; e.g. at 0.001 m³/kg a high-level
        // volume of 2 m³ admits 2000 kg.
        if (p.InitialTemperatureKelvin >= sat.TemperatureKelvin || p.MakeupTemperatureKelvin >= sat.TemperatureKelvin || p.InitialMassKg * sat.LiquidSpecificVolumeCubicMetresPerKg > p.HighLevelMetres * p.AreaSquareMetres) throw new ArgumentException("Initial tank or makeup must remain liquid and inside the high-level capacity, including expansion.");
    }
    /// <summary>
    /// Free vessel volume with the current mass counted at its saturated-liquid volume, clamped at
    /// zero when that mass already exceeds the vessel.
    /// </summary>
    public double AvailableReturnVolume => Math.Max(0, p.VolumeCubicMetres - State.MassKg * maximumSpecificVolume);
    public FeedwaterReturnCapacitySnapshot GetReturnCapacity()
    {
        // The offered return volume is capped at 0.003 m³ and is zero when the return enthalpy
        // envelope is empty.
        double volume = returnMaxH > returnMinH ? Math.Min(AvailableReturnVolume, .003) : 0;
        // BitDecrement lowers the mass by one ulp so that mass times specific volume cannot round
        // above the offered volume; e.g. 0.003 m³ at 0.001 m³/kg offers just under 3 kg.
        double mass = volume > 0 ? Math.BitDecrement(volume / maximumSpecificVolume) : 0;
        // The upper enthalpy limit is raised to the lower one, so the reported envelope is never
        // inverted even when no capacity is offered.
        return new(mass, volume, maximumSpecificVolume, p.PressureKpaAbsolute, p.PressureKpaAbsolute + 5,
            2000, returnMinH, Math.Max(returnMinH, returnMaxH), p.MaximumReturnSolidsPpm * 1e-6);
    }

    /// <summary>
    /// Builds a candidate step without touching State, so it can be called again for the same
    /// state; the step only takes effect through Finish and Commit.
    /// </summary>
    public FeedwaterTankPreview Prepare(double dt, FeedwaterTankBoundary boundary)
    {
        // The step must be positive and at most 0.02 s, and the volume reserved for returns must
        // fit in the current free volume.
        if (!double.IsFinite(dt) || dt <= 0 || dt > .02 || !double.IsFinite(boundary.ReservedVolumeCubicMetres) || boundary.ReservedVolumeCubicMetres < 0 || boundary.ReservedVolumeCubicMetres > AvailableReturnVolume || !double.IsFinite(boundary.ReturnPressureKpa) || boundary.ReturnPressureKpa < 0 || boundary.ReturnPressureKpa > 2000) throw new ArgumentException("Invalid step or reserved return volume.");
        FeedwaterTransfer ret = boundary.Return;
        if (!ValidTransfer(ret)) throw new ArgumentException("Invalid return transfer.");
        // A zero-mass return skips the pressure, quality and capacity checks; ValidTransfer has
        // already required its enthalpy and solids to be zero.
        if (ret.MassKg > 0)
        {
            if (!double.IsFinite(boundary.ReturnPressureKpa) || boundary.ReturnPressureKpa < p.PressureKpaAbsolute + 5 || boundary.ReturnPressureKpa > 2000 || ret.SolidsKg > ret.MassKg * p.MaximumReturnSolidsPpm * 1e-6) throw new ArgumentException("Return pressure or solids rejected.");
            // The envelope is checked again at the actual return pressure: the return must be
            // subcooled there and within the configured temperature limits, all compared through
            // enthalpy.
            double retH = ret.EnthalpyKj / ret.MassKg; var retSat = SeuIf97PrimitiveAdapter.EvaluateSaturatedEnthalpiesAtPressure(boundary.ReturnPressureKpa);
            if (p.MinimumReturnTemperatureKelvin >= retSat.TemperatureKelvin || retH < SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(boundary.ReturnPressureKpa, p.MinimumReturnTemperatureKelvin) || retH >= retSat.LiquidSpecificEnthalpyKjPerKg || (p.MaximumReturnTemperatureKelvin < retSat.TemperatureKelvin && retH > SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(boundary.ReturnPressureKpa, p.MaximumReturnTemperatureKelvin))) throw new ArgumentException("Return must arrive as liquid inside its quality envelope.");
            // Return volume is counted at saturated-liquid specific volume and added to the
            // reservation; a return that does not fit is rejected whole.
            if (ret.MassKg * maximumSpecificVolume + boundary.ReservedVolumeCubicMetres > AvailableReturnVolume) throw new ArgumentException("Return exceeds the finite unoccupied capacity; no partial acceptance.");
        }
        double level = State.MassKg / State.DensityKgPerCubicMetre / p.AreaSquareMetres;
        // Makeup valve hysteresis: a closed valve opens at or below the on level and an open one
        // stays open until the off level; e.g. with on 1.0 m and off 1.5 m, a level of 1.2 m keeps
        // the previous position. DisableMakeup holds it closed for this step.
        bool makeup = !boundary.DisableMakeup && (State.MakeupOpen ? level < p.MakeupOffLevelMetres : level <= p.MakeupOnLevelMetres);
        // Mass headroom under the smaller of the high-level volume and the unreserved vessel
        // volume, at saturated-liquid specific volume, after the current and return mass; it keeps
        // makeup from filling past either limit.
        double capacity = Math.Max(0, Math.Min(p.HighLevelMetres * p.AreaSquareMetres,
            p.VolumeCubicMetres - boundary.ReservedVolumeCubicMetres) / maximumSpecificVolume - State.MassKg - ret.MassKg);
        // Makeup is the valve's rate limit over the step, cut to that headroom; e.g. 5 kg/s over
        // 0.02 s offers 0.1 kg.
        double makeMass = makeup ? Math.Min(p.MakeupMaximumKgPerSecond * dt, capacity) : 0d;
        var mak = new FeedwaterTransfer(makeMass, makeMass * makeupH, makeMass * p.MakeupSolidsPpm * 1e-6);
        // From here h holds the mixed mass and u the mixed total enthalpy in kJ.
        double h = State.MassKg + ret.MassKg + makeMass, u = State.EnthalpyKj + ret.EnthalpyKj + mak.EnthalpyKj;
        double solids = State.SolidsKg + ret.SolidsKg + mak.SolidsKg; double vaporization = 0, loss, satH, T;
        int it = 0;
        // Heat loss over the step if the contents sat at saturation temperature, used to test
        // whether the mix can stay liquid.
        double uaRate = dt * p.UaKwPerKelvin * (saturationTemperature - p.AmbientTemperatureKelvin);
        // The mix reaches saturation when its enthalpy after that loss covers saturated liquid for
        // all of its mass.
        if (u - uaRate >= h * hf)
        {
            // If U A first reaches vaporization, use the exact two-phase balance at saturation.
            loss = uaRate;
            // Enthalpy above saturated liquid divided by the latent heat gives the boiled mass;
            // e.g. 2257 kJ of excess with hf 419 and hg 2676 kJ/kg boils 1 kg.
            vaporization = (u - loss - h * hf) / (hg - hf);
            // Boiling all of the mix or more, or a negative amount, rejects the step instead of
            // clamping.
            if (vaporization >= h || vaporization < 0) throw new InvalidOperationException("Tank boil-dry candidate rejected.");
            // The vapor leaves at hg and the remaining liquid is saturated, with specific enthalpy
            // hf at the saturation temperature.
            h -= vaporization; u -= loss + vaporization * hg; satH = hf; T = saturationTemperature;
        }
        else
        {
            // Subcooled case: solve for the specific enthalpy s with h times s equal to u minus
            // the loss at the temperature s gives, bracketed between the triple-point and
            // saturated-liquid enthalpies and started from u over h.
            double a = minimumH, b = hf, s = Math.Clamp(u / h, a, b), sl = 0;
            T = State.TemperatureKelvin;
            for (it = 1; it <= 32; it++)
            {
                T = SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(p.PressureKpaAbsolute, s);
                sl = dt * p.UaKwPerKelvin * (T - p.AmbientTemperatureKelvin);
                // A positive residual means s keeps too much enthalpy, so s becomes the upper
                // bracket; on exit the kept T and loss belong to the final s.
                double r = h * s - u + sl; if (Math.Abs(r) <= 1e-7) break;
                if (r > 0) b = s; else a = s;
                // Newton step with the slope taken as h plus the loss term over a liquid heat
                // capacity of 4.18 kJ/(kg K); a step landing outside the bracket falls back to
                // bisection.
                double n = s - r / (h + dt * p.UaKwPerKelvin / 4.18); s = n > a && n < b ? n : .5 * (a + b);
            }
            // Without convergence the loop ends with it at 33, which rejects the step.
            if (it > 32) throw new InvalidOperationException("Tank thermal solve rejected.");
            // The solved loss is taken out of the inventory, and the liquid's specific enthalpy
            // follows from the reduced total.
            u -= sl; loss = sl; satH = u / h;
        }
        // Within 0.01 K of saturation the saturated-liquid density is used, matching the boiling
        // branch.
        double rho = T >= saturationTemperature - .01 ? 1 / maximumSpecificVolume : 1 / SeuIf97PrimitiveAdapter.EvaluateSpecificVolumeFromPressureTemperature(p.PressureKpaAbsolute, T);
        // Mass that does not fit in the full vessel at this density is vented with the liquid's
        // specific enthalpy and its share of the solids.
        double surplus = Math.Max(0, h - rho * p.VolumeCubicMetres);
        var vent = new FeedwaterTransfer(surplus, surplus * satH, surplus * solids / h);
        h -= surplus; u -= vent.EnthalpyKj; solids -= vent.SolidsKg;
        if (solids > h || !double.IsFinite(u)) throw new InvalidOperationException("Invalid tank inventory.");
        // The mixed state keeps the old revision; Finish increments it.
        var @final = new FeedwaterTankState(State.Revision, h, u, solids, T, rho, makeup);
        // Pump suction conditions: static head is the pump depth below the bottom plus the liquid
        // level, vapor pressure follows the liquid temperature, and only mass above the configured
        // minimum is offered.
        var source = new FeedwaterSourceBoundary(p.PressureKpaAbsolute, T, satH, rho,
            SeuIf97PrimitiveAdapter.EvaluateSaturationPressureFromTemperature(T),
            p.PumpBelowBottomMetres + h / rho / p.AreaSquareMetres,
            Math.Max(0, h - p.MinimumMassKg), solids / h, p.NpshrInterceptMetres, p.NpshrQuadratic, p.NpshMarginMetres);
        // The vapor transfer carries no solids, because vaporization leaves all solids in the
        // liquid inventory.
        return new FeedwaterTankPreview(this, State, @final, source, boundary, mak,
            new FeedwaterTransfer(vaporization, vaporization * hg, 0), vent, loss, it, dt);
    }

    /// <summary>
    /// Draws the pump's withdrawal from a preview and returns a candidate whose balances have been
    /// checked; State is still unchanged.
    /// </summary>
    public FeedwaterTankResult Finish(in FeedwaterTankPreview prepared, double withdrawnKg)
    {
        // A preview from another tank or one prepared before State last changed is rejected, as is
        // drawing more than the mass above the minimum.
        if (prepared.Owner != this || prepared.Before != State || !double.IsFinite(withdrawnKg) || withdrawnKg < 0 || withdrawnKg > prepared.Source.AvailableMassKg) throw new InvalidOperationException("Foreign/stale tank preview or extraction beyond available liquid.");
        // Withdrawn liquid carries the preview's specific enthalpy and solids fraction.
        var take = new FeedwaterTransfer(withdrawnKg, withdrawnKg * prepared.Source.SpecificEnthalpyKjPerKg, withdrawnKg * prepared.Source.SolidsMassFraction);
        FeedwaterTankState next = prepared.Mixed with {
            Revision = State.Revision + 1, MassKg = prepared.Mixed.MassKg - withdrawnKg,
            EnthalpyKj = prepared.Mixed.EnthalpyKj - take.EnthalpyKj, SolidsKg = prepared.Mixed.SolidsKg - take.SolidsKg };
        // Each residual is the change in inventory minus inflows plus outflows. It should be zero
        // within tolerances that scale with the step length plus the rounding error of the inventory.
        double mass = next.MassKg - State.MassKg - prepared.Boundary.Return.MassKg - prepared.Makeup.MassKg + take.MassKg + prepared.Vent.MassKg + prepared.Overflow.MassKg;
        // The energy residual also counts the heat lost to ambient as an outflow.
        double energy = next.EnthalpyKj - State.EnthalpyKj - prepared.Boundary.Return.EnthalpyKj - prepared.Makeup.EnthalpyKj + take.EnthalpyKj + prepared.Vent.EnthalpyKj + prepared.Overflow.EnthalpyKj + prepared.HeatLossKj;
        double solids = next.SolidsKg - State.SolidsKg - prepared.Boundary.Return.SolidsKg - prepared.Makeup.SolidsKg + take.SolidsKg + prepared.Overflow.SolidsKg;
        // E.g. for a 0.02 s step the fixed mass tolerance is 2e-10 kg and the solids tolerance
        // 2e-12 kg, each plus the rounding allowance, while the energy tolerance of 1e-6 kJ does
        // not depend on the step.
        if (Math.Abs(mass) > 1e-8 * prepared.StepSeconds + RoundingAllowance(State.MassKg, prepared.Mixed.MassKg) || Math.Abs(energy) > 1e-6 + RoundingAllowance(State.EnthalpyKj, prepared.Mixed.EnthalpyKj) || Math.Abs(solids) > 1e-10 * prepared.StepSeconds + RoundingAllowance(State.SolidsKg, prepared.Mixed.SolidsKg)) throw new InvalidOperationException("Tank balance rejected.");
        return new(prepared, next, take, mass, energy, solids);
    }
    /// <summary>
    /// The candidate must come from this instance and still match State; since each commit raises
    /// Revision, a second candidate built from the same state fails this check.
    /// </summary>
    public void ValidateCommit(in FeedwaterTankResult candidate) {
        if (!ReferenceEquals(candidate.Preview.Owner, this) || candidate.Preview.Before != State) throw new InvalidOperationException("Foreign/stale tank candidate."); }
    public void Commit(in FeedwaterTankResult candidate) { ValidateCommit(candidate); State = candidate.Next; }

    /// <summary>
    /// A transfer must be finite and non-negative, carry no more solids than mass, and carry no
    /// enthalpy or solids when its mass is zero.
    /// </summary>
    private static bool ValidTransfer(FeedwaterTransfer t) => double.IsFinite(t.MassKg) && t.MassKg >= 0 &&
        double.IsFinite(t.EnthalpyKj) && t.EnthalpyKj >= 0 && double.IsFinite(t.SolidsKg) && t.SolidsKg >= 0 &&
        t.SolidsKg <= t.MassKg && (t.MassKg > 0 || (t.EnthalpyKj == 0 && t.SolidsKg == 0));

    // Rounding allowance of a few ulps of the larger inventory magnitude, covering the chain of
    // additions and subtractions that form the residual.
    private static double RoundingAllowance(double a, double b)
    {
        double m = Math.Max(Math.Abs(a), Math.Abs(b));
        // E.g. an inventory of 1000 has an ulp of about 1.14e-13, giving an allowance of about
        // 1.8e-12.
        return 16 * (double.BitIncrement(m) - m);
    }
}
