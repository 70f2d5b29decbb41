using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// One common feedwater pump feeding two parallel branches: the economizer line to the drum and
/// the attemperator spray line. Suction, pump curve and discharge line are shared; each branch has
/// a quadratic line loss, a valve (and for the spray a nozzle) loss scaling with (flow/opening)²,
/// a static lift and a check valve. Candidates are pure; only Commit advances the state.
/// </summary>
public sealed class FeedwaterManifoldKernel
{
    private const double Gravity = 9.80665d;
    private readonly FeedwaterPumpingParameters _pump;
    private readonly FeedwaterSprayBranchParameters _spray;
    private readonly int _maximumEvaluations;
    private FeedwaterManifoldState _state = new(0, 0d, false, 0d, 0d, 0d, 0d, 0d, 0d, 0d, 0d, 0d);

    /// <param name="maximumEvaluations">Root-finder evaluations allowed per candidate, 1 to 80.</param>
    public FeedwaterManifoldKernel(
        FeedwaterPumpingParameters pump,
        FeedwaterSprayBranchParameters spray,
        int maximumEvaluations = 80)
    {
        ArgumentNullException.ThrowIfNull(pump);
        ArgumentNullException.ThrowIfNull(spray);
        pump.Validate();
        spray.Validate();
        FeedwaterPumpingParameters.Range(maximumEvaluations, 1, 80, nameof(maximumEvaluations));
        _pump = pump;
        _spray = spray;
        _maximumEvaluations = maximumEvaluations;
    }

    /// <summary>Evaluates the requested spray opening directly.</summary>
    public FeedwaterManifoldResult Evaluate(FeedwaterManifoldInput input)
    {
        FeedwaterManifoldContext context = Prepare(input);
        return Materialize(EvaluateCandidate(in context, input.SprayOpening));
    }

    /// <summary>
    /// Checks the input, advances the pump speed ramp once and admits the source: its enthalpy is
    /// kept only when the source is subcooled liquid.
    /// </summary>
    internal FeedwaterManifoldContext Prepare(FeedwaterManifoldInput input)
    {
        FeedwaterPumpingParameters.Range(input.StepSeconds, double.Epsilon, 3600d, nameof(input.StepSeconds));
        FeedwaterPumpingParameters.Range(input.FeedwaterOpening, 0d, 1d, nameof(input.FeedwaterOpening));
        FeedwaterPumpingParameters.Range(input.SprayOpening, 0d, 1d, nameof(input.SprayOpening));
        FeedwaterPumpingParameters.Range(input.DrumPressureKpaAbsolute, 1d, 20000d, nameof(input.DrumPressureKpaAbsolute));
        FeedwaterPumpingParameters.Range(input.SteamPressureKpaAbsolute, 1d, 20000d, nameof(input.SteamPressureKpaAbsolute));
        var s = input.Source;
        foreach (double value in new[] { s.PressureKpaAbsolute, s.TemperatureKelvin, s.SpecificEnthalpyKjPerKg, s.DensityKgPerCubicMetre,
                     s.VaporPressureKpaAbsolute, s.HeightAbovePumpMetres, s.AvailableMassKg, s.SolidsMassFraction,
                     s.NpshrInterceptMetres, s.NpshrQuadratic, s.NpshMarginMetres })
        {
            if (!double.IsFinite(value)) throw new ArgumentOutOfRangeException(nameof(input), "The feedwater source state must be finite.");
        }

        // Same ramp as the single pump: a 3 s start ramp with 0.02 s steps adds 1/150 per step, and
        // a remainder of 1e-12 snaps to the target.
        double target = input.PumpEnabled ? 1d : 0d;
        double distance = Math.Abs(target - _state.NormalizedSpeed);
        double step = input.StepSeconds / (input.PumpEnabled ? _pump.StartRampSeconds : _pump.StopRampSeconds);
        double speed = step >= distance || distance - step <= 1e-12
            ? target : _state.NormalizedSpeed + Math.CopySign(step, target - _state.NormalizedSpeed);
        bool validSource = s.PressureKpaAbsolute is >= 1d and <= 20000d && s.TemperatureKelvin is >= 273.15d and <= 623.15d &&
            s.DensityKgPerCubicMetre > 0d && s.AvailableMassKg >= 0d &&
            IsLiquid(s.PressureKpaAbsolute, s.SpecificEnthalpyKjPerKg, _pump.MinimumLiquidSubcoolingKelvin);
        return new FeedwaterManifoldContext(this, _state, input, speed, validSource ? s.SpecificEnthalpyKjPerKg : null);
    }

    /// <summary>
    /// Solves the manifold at one spray opening. The first unconstrained solve is kept as the
    /// attempted point; capacity, NPSH and inventory caps then throttle the common flow, and a
    /// branch delivering non-liquid water is closed and the manifold solved again.
    /// </summary>
    internal FeedwaterManifoldCandidate EvaluateCandidate(in FeedwaterManifoldContext context, double opening)
    {
        if (!ReferenceEquals(context.Owner, this))
            throw new ArgumentException("The manifold context belongs to another kernel.", nameof(context));
        FeedwaterPumpingParameters.Range(opening, 0d, 1d, nameof(opening));
        var input = context.Input with { SprayOpening = opening };
        var source = input.Source;
        double? sourceEnthalpy = context.SourceEnthalpy;
        double speed = context.Speed, suctionStatic = source.SuctionStaticPressureKpa;
        double head = speed * speed * _pump.ShutoffDifferentialPressureKpa;
        double rho = _pump.ReferenceWaterDensityKgPerCubicMetre;
        var fw = new Branch(input.FeedwaterOpening, input.DrumPressureKpaAbsolute, _pump.StaticPressureKpa,
            _pump.CheckValveCrackingPressureKpa, _pump.EconomizerResistanceKpaPerMassFlowSquared,
            _pump.ValveFullOpenResistanceKpaPerMassFlowSquared, 0d, false);
        var sp = new Branch(input.SprayEnabled ? opening : 0d, input.SteamPressureKpaAbsolute,
            rho * Gravity * _spray.ElevationMetres / 1000d, _spray.CheckValveCrackingPressureKpa,
            _spray.LineResistanceKpaPerMassFlowSquared, _spray.RegulationResistanceKpaPerMassFlowSquared,
            _spray.NozzleResistanceKpaPerMassFlowSquared, true);
        var common = FeedwaterManifoldLimit.None;
        if (speed == 0d) common |= FeedwaterManifoldLimit.PumpOff;
        if (sourceEnthalpy is null) common |= FeedwaterManifoldLimit.InvalidSource;
        if (!(suctionStatic > Math.Max(1d, source.VaporPressureKpaAbsolute))) common |= FeedwaterManifoldLimit.InvalidSuction;
        // NPSH available (p_suction - p_vapour)/(rho g) must cover a·s² + b·m² plus the margin;
        // with p_suction = p_static - R·m² this bounds m² directly.
        double npshScale = 1000d / (source.DensityKgPerCubicMetre * Gravity);
        double npshNumerator = (suctionStatic - source.VaporPressureKpaAbsolute) * npshScale
            - source.NpshrInterceptMetres * speed * speed - source.NpshMarginMetres;
        double npshDenominator = _pump.SuctionResistanceKpaPerMassFlowSquared * npshScale + source.NpshrQuadratic;
        double npshCap = npshNumerator < 0d ? 0d
            : npshDenominator > 0d ? Math.Sqrt(npshNumerator / npshDenominator) : double.PositiveInfinity;
        double inventoryCap = Math.Max(0d, source.AvailableMassKg) / input.StepSeconds;
        int evaluations = 0, solves = 0;
        var idle = new Flows(suctionStatic + head, 0d, 0d, true);

        // An opening so small that its squared value underflows leaves an infinite resistance: no flow.
        bool fwOn = fw.Opening > 0d && double.IsFinite(fw.Resistance), spOn = sp.Opening > 0d && double.IsFinite(sp.Resistance);
        var feedwaterLimits = fw.Opening == 0d ? FeedwaterBranchLimit.ValveClosed : FeedwaterBranchLimit.None;
        var sprayLimits = (input.SprayEnabled ? FeedwaterBranchLimit.None : FeedwaterBranchLimit.Disabled)
            | (opening == 0d ? FeedwaterBranchLimit.ValveClosed : FeedwaterBranchLimit.None);
        bool running = common == FeedwaterManifoldLimit.None;
        Flows attempt = running ? Solve(fwOn, spOn, null) : idle;
        Flows admitted = running ? Limit(attempt) : idle;
        double? sprayEnthalpy = null;
        // Each pass closes at least one branch, so the loop ends after at most two re-solves.
        while (admitted.Feedwater + admitted.Spray > 0d)
        {
            var point = Point(admitted);
            double commonEnthalpy = CommonEnthalpy(sourceEnthalpy!.Value, source, point.PumpDifferentialPressureKpa);
            if (!IsLiquid(point.PumpDischargePressureKpaAbsolute, commonEnthalpy, _pump.MinimumLiquidSubcoolingKelvin))
            {
                common |= FeedwaterManifoldLimit.InvalidCommonLiquid;
                admitted = idle;
                break;
            }
            bool feedwaterInvalid = admitted.Feedwater > 0d && !IsLiquid(input.DrumPressureKpaAbsolute,
                commonEnthalpy - Gravity * _pump.StaticElevationMetres / 1000d, _pump.MinimumLiquidSubcoolingKelvin);
            double sprayDelivery = commonEnthalpy - Gravity * _spray.ElevationMetres / 1000d;
            bool sprayInvalid = admitted.Spray > 0d && !IsLiquid(point.Spray.NozzleInletPressureKpaAbsolute!.Value,
                sprayDelivery, _spray.MinimumLiquidSubcoolingKelvin);
            if (!feedwaterInvalid && !sprayInvalid)
            {
                sprayEnthalpy = admitted.Spray > 0d ? sprayDelivery : null;
                break;
            }
            if (feedwaterInvalid) { fwOn = false; feedwaterLimits |= FeedwaterBranchLimit.InvalidLiquid; }
            if (sprayInvalid) { spOn = false; sprayLimits |= FeedwaterBranchLimit.InvalidLiquid; }
            // The caps are judged again for the remaining branches.
            common &= ~(FeedwaterManifoldLimit.InventoryLimited | FeedwaterManifoldLimit.NpshLimited
                | FeedwaterManifoldLimit.CapacityLimited | FeedwaterManifoldLimit.OutsidePumpEnvelope);
            admitted = Limit(Solve(fwOn, spOn, null));
        }

        // An open branch without flow is blocked by the common supply when the pump delivers
        // nothing for a common cause; otherwise its check valve holds it closed.
        bool blocked = (common & ~(FeedwaterManifoldLimit.InventoryLimited | FeedwaterManifoldLimit.NpshLimited
            | FeedwaterManifoldLimit.CapacityLimited)) != 0 || admitted.Feedwater + admitted.Spray == 0d && common != 0;
        var noFlowCause = blocked ? FeedwaterBranchLimit.CommonSupplyBlocked : FeedwaterBranchLimit.CheckValveClosed;
        if (fwOn && admitted.Feedwater == 0d) feedwaterLimits |= noFlowCause;
        if (spOn && admitted.Spray == 0d) sprayLimits |= noFlowCause;
        var hydraulics = Point(admitted);
        // Positive while the nozzle keeps its minimum differential; without flow it is the
        // pressure left for the branch above its threshold.
        double nozzleResidual = admitted.Spray > 0d
            ? hydraulics.Spray.NozzleLossKpa - _spray.MinimumNozzleDifferentialPressureKpa
            : hydraulics.CollectorPressureKpaAbsolute - sp.Threshold - _spray.MinimumNozzleDifferentialPressureKpa;
        return new FeedwaterManifoldCandidate(context, input, Point(attempt), hydraulics, common, feedwaterLimits,
            sprayLimits, sprayEnthalpy, nozzleResidual, evaluations, solves);

        // Caps the common flow at the modelled capacity, the NPSH limit and the inventory left for
        // this step. Every cap below the unconstrained flow is retained as its own cause.
        Flows Limit(Flows free)
        {
            double total = free.Feedwater + free.Spray;
            double cap = Math.Min(_pump.MaximumModeledMassFlowKgPerSecond, Math.Min(npshCap, inventoryCap));
            if (total > cap)
            {
                if (total > _pump.MaximumModeledMassFlowKgPerSecond) common |= FeedwaterManifoldLimit.CapacityLimited;
                if (total > npshCap) common |= FeedwaterManifoldLimit.NpshLimited;
                if (total > inventoryCap) common |= FeedwaterManifoldLimit.InventoryLimited;
                free = cap > 0d ? Solve(free.Feedwater > 0d && fwOn, free.Spray > 0d && spOn, cap) : idle;
            }
            // Flow driven by the source alone would need a negative pump differential.
            if (free.Feedwater + free.Spray > 0d && Point(free).PumpDifferentialPressureKpa < 0d)
            {
                common |= FeedwaterManifoldLimit.OutsidePumpEnvelope;
                free = idle;
            }
            return free;
        }

        // Collector pressure p where the supply meets the branch demand Σ sqrt((p - B_i)/R_i).
        // Unconstrained, the supply follows the pump curve sqrt((A - p)/K); with a fixed total it is
        // that total. The residual falls with p, so a safeguarded Newton step keeps the bracket.
        Flows Solve(bool feedwaterOpen, bool sprayOpen, double? total)
        {
            solves++;
            double a = suctionStatic + head;
            double k = _pump.SuctionResistanceKpaPerMassFlowSquared + _pump.CurveResistance
                + _pump.DischargeLineResistanceKpaPerMassFlowSquared;
            double lowest = Math.Min(feedwaterOpen ? fw.Threshold : double.PositiveInfinity,
                sprayOpen ? sp.Threshold : double.PositiveInfinity);
            if (double.IsPositiveInfinity(lowest) || (total is { } t0 ? t0 <= 0d : a <= lowest))
                return idle;
            // Parallel equivalent resistance, exact when both thresholds are equal.
            double conductance = (feedwaterOpen ? 1d / Math.Sqrt(fw.Resistance) : 0d) + (sprayOpen ? 1d / Math.Sqrt(sp.Resistance) : 0d);
            double equivalent = 1d / (conductance * conductance);
            double low = lowest, high = a, pressure;
            if (total is { } t)
            {
                high = Math.Max(feedwaterOpen ? fw.Threshold + fw.Resistance * t * t : low,
                    sprayOpen ? sp.Threshold + sp.Resistance * t * t : low);
                pressure = lowest + equivalent * t * t;
            }
            else
                pressure = lowest + equivalent * (a - lowest) / (k + equivalent);
            pressure = Math.Clamp(pressure, low, high);
            while (true)
            {
                if (++evaluations > _maximumEvaluations)
                    throw new FeedwaterManifoldConvergenceException(_maximumEvaluations);
                double demand = 0d, slope = 0d;
                if (feedwaterOpen && fw.Flow(pressure) is var mf and > 0d) { demand += mf; slope += 0.5d / (fw.Resistance * mf); }
                if (sprayOpen && sp.Flow(pressure) is var ms and > 0d) { demand += ms; slope += 0.5d / (sp.Resistance * ms); }
                double supply = total ?? Math.Sqrt(Math.Max(0d, a - pressure) / k);
                if (total is null && a > pressure) slope += 0.5d / Math.Sqrt(k * (a - pressure));
                double residual = supply - demand;
                if (residual > 0d) low = pressure; else high = pressure;
                // Converged when the flows balance, the bracket closes, or the Newton correction
                // falls below the pressure's own rounding.
                double next = pressure + residual / slope;
                if (residual == 0d || high - low <= 1e-12 * Math.Max(1d, pressure)
                    || Math.Abs(next - pressure) <= 1e-12 * Math.Max(1d, pressure))
                    break;
                pressure = next > low && next < high ? next : low + 0.5d * (high - low);
            }
            return new Flows(pressure, feedwaterOpen ? fw.Flow(pressure) : 0d, sprayOpen ? sp.Flow(pressure) : 0d, total is null);
        }

        // On the pump curve the differential follows s²·Δp0 - C·m²; a throttled point takes the
        // differential that closes the common line at the solved collector pressure.
        FeedwaterManifoldHydraulicPoint Point(Flows flows)
        {
            double total = flows.Feedwater + flows.Spray;
            double suctionLoss = _pump.SuctionResistanceKpaPerMassFlowSquared * total * total;
            double dischargeLoss = _pump.DischargeLineResistanceKpaPerMassFlowSquared * total * total;
            double suction = suctionStatic - suctionLoss;
            double differential = flows.OnCurve
                ? head - _pump.CurveResistance * total * total
                : flows.Collector + dischargeLoss - suction;
            return new FeedwaterManifoldHydraulicPoint(flows.Collector, total, suction, differential, suction + differential,
                suctionLoss, dischargeLoss, suction + differential - dischargeLoss - flows.Collector,
                fw.Point(flows.Feedwater, flows.Collector), sp.Point(flows.Spray, flows.Collector));
        }
    }

    /// <summary>
    /// Adds powers and enthalpies to a candidate. Water power is the hydraulic power over the
    /// hydraulic efficiency and heats the water once; the speed loss P0·s³ and the motor loss leave
    /// to an ideal external sink, so a turning pump draws power at zero flow.
    /// </summary>
    internal FeedwaterManifoldResult Materialize(FeedwaterManifoldCandidate candidate)
    {
        var context = candidate.Context;
        if (!ReferenceEquals(context.Owner, this))
            throw new ArgumentException("The manifold candidate belongs to another kernel.", nameof(candidate));
        var input = candidate.Input;
        var h = candidate.Hydraulics;
        double speed = context.Speed, dt = input.StepSeconds;
        double total = h.TotalMassFlowKgPerSecond, feedwater = h.Feedwater.MassFlowKgPerSecond, spray = h.Spray.MassFlowKgPerSecond;
        double rho = _pump.ReferenceWaterDensityKgPerCubicMetre, eta = _pump.HydraulicEfficiencyFraction;
        double hydraulic = total > 0d ? total * h.PumpDifferentialPressureKpa / rho : 0d;
        double water = total > 0d ? total * h.PumpDifferentialPressureKpa / (rho * eta) : 0d;
        double dissipation = _pump.ShutoffShaftPowerKw * speed * speed * speed;
        double shaft = water + dissipation;
        // Rated motor loss splits into a no-load share scaling with s² and a load share scaling
        // with (shaft/rated shaft)².
        double ratedShaft = _pump.ShutoffShaftPowerKw + _pump.RatedMassFlowKgPerSecond * _pump.RatedDifferentialPressureKpa / (rho * eta);
        double load = shaft / ratedShaft;
        double motorLoss = speed == 0d ? 0d : ratedShaft * (1d / _pump.MotorEfficiencyFraction - 1d)
            * (_pump.MotorNoLoadLossFraction * speed * speed + (1d - _pump.MotorNoLoadLossFraction) * load * load);
        double electrical = shaft + motorLoss;
        double feedwaterLift = Gravity * _pump.StaticElevationMetres / 1000d, sprayLift = Gravity * _spray.ElevationMetres / 1000d;
        double elevation = feedwater * feedwaterLift + spray * sprayLift;
        double? source = context.SourceEnthalpy;
        double? common = total > 0d ? CommonEnthalpy(source!.Value, input.Source, h.PumpDifferentialPressureKpa) : null;
        double? feedwaterEnthalpy = feedwater > 0d ? common - feedwaterLift : null;
        double? sprayEnthalpy = spray > 0d ? candidate.SpraySpecificEnthalpyKjPerKg : null;
        double? nozzleTemperature = sprayEnthalpy is { } sprayValue && h.Spray.NozzleInletPressureKpaAbsolute is { } nozzle
            ? SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(nozzle, sprayValue) : null;
        // Water power plus the source drop must reappear as branch enthalpy rise plus branch lift.
        double? circuit = source is { } hs
            ? water + total * Gravity * input.Source.HeightAbovePumpMetres / 1000d
              - (feedwater > 0d ? feedwater * (feedwaterEnthalpy!.Value - hs) : 0d)
              - (spray > 0d ? spray * (sprayEnthalpy!.Value - hs) : 0d) - elevation
            : null;
        var thermodynamics = new FeedwaterManifoldThermodynamics(source, common, feedwaterEnthalpy, sprayEnthalpy,
            nozzleTemperature, hydraulic, water, dissipation, shaft, electrical, motorLoss, elevation, circuit);
        // Hysteresis on the feedwater valve margin: on at the on margin, off at the off margin.
        var before = context.State;
        double margin = h.Feedwater.PressureMarginKpa;
        bool sufficient = speed > 0d && source is not null && (before.FeedwaterPressureSufficient
            ? margin > _pump.PressureSufficientOffMarginKpa
            : margin >= _pump.PressureSufficientOnMarginKpa);
        var after = new FeedwaterManifoldState(checked(before.Revision + 1), speed, sufficient,
            Accumulate(before.PumpedMassKg, total, dt), Accumulate(before.FeedwaterMassKg, feedwater, dt),
            Accumulate(before.SprayMassKg, spray, dt), Accumulate(before.HydraulicEnergyKj, hydraulic, dt),
            Accumulate(before.WaterEnergyKj, water, dt), Accumulate(before.ShaftEnergyKj, shaft, dt),
            Accumulate(before.ElectricalEnergyKj, electrical, dt), Accumulate(before.MotorLossEnergyKj, motorLoss, dt),
            Accumulate(before.PumpDissipationEnergyKj, dissipation, dt));
        return new FeedwaterManifoldResult(this, before, after, input, candidate.AttemptedHydraulics, h, thermodynamics,
            candidate.CommonLimits, candidate.FeedwaterLimits, candidate.SprayLimits, candidate.NozzlePressureSufficient,
            candidate.SolverEvaluations, candidate.HydraulicSolves);
    }

    /// <summary>
    /// Rejects a result from another kernel, one built before the last commit, or one already
    /// committed.
    /// </summary>
    public void ValidateCommit(FeedwaterManifoldResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        if (!result.BelongsTo(this, _state))
            throw new InvalidOperationException("The feedwater manifold candidate is foreign, stale, or already committed.");
    }

    public void Commit(FeedwaterManifoldResult result)
    {
        ValidateCommit(result);
        _state = result.StateAfter;
    }

    /// <summary>
    /// Pump discharge enthalpy: the source enthalpy, plus the drop from the source level to the
    /// pump, plus the water work Δp/(rho·eta).
    /// </summary>
    private double CommonEnthalpy(double sourceEnthalpy, FeedwaterSourceBoundary source, double differentialKpa) =>
        sourceEnthalpy + Gravity * source.HeightAbovePumpMetres / 1000d
        + differentialKpa / (_pump.ReferenceWaterDensityKgPerCubicMetre * _pump.HydraulicEfficiencyFraction);

    /// <summary>
    /// Subcooled liquid by at least the given margin, inside the 1 to 20000 kPa window.
    /// </summary>
    private static bool IsLiquid(double pressure, double enthalpy, double subcoolingKelvin)
    {
        if (!(pressure >= 1d && pressure <= 20000d)) return false;
        var saturation = SeuIf97PrimitiveAdapter.EvaluateSaturatedEnthalpiesAtPressure(pressure);
        if (enthalpy >= saturation.LiquidSpecificEnthalpyKjPerKg) return false;
        return saturation.TemperatureKelvin - SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(pressure, enthalpy)
            >= subcoolingKelvin;
    }

    private static double Accumulate(double accumulated, double rate, double seconds)
    {
        double value = accumulated + rate * seconds;
        if (!double.IsFinite(value))
            throw new InvalidOperationException("Manifold accumulated mass or energy overflowed.");
        return value;
    }

    private readonly record struct Flows(double Collector, double Feedwater, double Spray, bool OnCurve);

    /// <summary>
    /// One branch: threshold B = back pressure + static lift + cracking, resistance
    /// R = line + (valve + nozzle)/opening², flow sqrt((p - B)/R) above the threshold.
    /// </summary>
    private readonly record struct Branch(double Opening, double BackPressure, double StaticKpa, double CrackingKpa,
        double Line, double Valve, double Nozzle, bool IsSpray)
    {
        public double Threshold => BackPressure + StaticKpa + CrackingKpa;
        public double Resistance => Line + (Valve + Nozzle) / (Opening * Opening);
        public double Flow(double collector) => collector > Threshold ? Math.Sqrt((collector - Threshold) / Resistance) : 0d;

        public FeedwaterBranchHydraulicPoint Point(double flow, double collector)
        {
            bool flowing = flow > 0d;
            double line = Line * flow * flow;
            double valve = flowing ? Valve * flow * flow / (Opening * Opening) : 0d;
            double nozzle = flowing ? Nozzle * flow * flow / (Opening * Opening) : 0d;
            double cracking = flowing ? CrackingKpa : 0d;
            return new FeedwaterBranchHydraulicPoint(Opening, flow, BackPressure, line, valve, nozzle, cracking, StaticKpa,
                collector - BackPressure - StaticKpa - CrackingKpa - line,
                flowing ? collector - BackPressure - StaticKpa - cracking - line - valve - nozzle : null,
                flowing && IsSpray ? BackPressure + nozzle : null);
        }
    }
}
