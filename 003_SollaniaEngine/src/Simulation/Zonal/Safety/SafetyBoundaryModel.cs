namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// One independent relief valve: a pressure latch with blowdown hysteresis, a lift law, a
/// first-order actuator, the manual hold-open override and an ideal-gas nozzle capacity. Relief is
/// served from the available withdrawal before the process request.
/// </summary>
public sealed class SafetyBoundaryModel
{
    /// <summary>
    /// The oldest transitions are dropped beyond this count; sequence numbers stay monotonic.
    /// </summary>
    private const int JournalCapacity = 256;
    /// <summary>
    /// Specific gas constant of water vapour, 461.5 J/(kg K), as used for the process valve.
    /// </summary>
    private const double SteamGasConstantJPerKgKelvin = 461.5;
    private readonly SafetyBoundaryParameters _parameters;

    public SafetyBoundaryModel(SafetyBoundaryParameters parameters) =>
        _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));

    /// <summary>
    /// The opening, regime and capacity depend only on the state, pressures, override and step,
    /// never on the availability or the request, so a preview and the accepted evaluation of the
    /// same step see the same valve.
    /// </summary>
    public SafetyBoundaryResult Evaluate(SafetyBoundaryInput input, SafetyBoundaryState state)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(state);
        var p = _parameters;
        double pressure = input.UpstreamPressureKpaAbsolute;
        // The latch pops at the set pressure and holds until pressure falls to the reseat pressure.
        bool latch = state.PressureLatchOpen
            ? pressure > p.ReseatPressureKpaAbsolute
            : pressure >= p.SetPressureKpaAbsolute;
        // The lift curve is logistic in the overpressure fraction: with slope 100 and midpoint 0.03
        // it reaches half lift at 3 % and about 86 % lift at 4.8 % overpressure.
        double lift = !latch ? 0.0
            : p.Mode == SafetyMode.OnOff ? p.MaximumLiftFraction
            : p.MaximumLiftFraction / (1.0 + Math.Exp(-p.LiftSlope *
                ((pressure - p.SetPressureKpaAbsolute) / p.SetPressureKpaAbsolute - p.LiftMidpointOverpressureFraction)));
        // Exact first-order lag from the last effective opening; a remainder of 1e-9 snaps to the
        // target, so a closing valve does reach zero.
        double commanded = lift + (state.EffectiveOpening - lift) *
            Math.Exp(-input.MacroStepSeconds / p.ActuatorTimeConstantSeconds);
        if (Math.Abs(commanded - lift) <= 1e-9)
            commanded = lift;
        bool manual = input.ManualOverrideFullyOpen;
        double opening = manual ? 1.0 : commanded;
        double area = Math.Max(0.0, p.MaximumAreaSquareMetres * p.Characteristic switch
        {
            ValveCharacteristic.Linear => opening,
            ValveCharacteristic.QuickOpen => Math.Sqrt(opening),
            ValveCharacteristic.EqualPercentage =>
                (Math.Pow(p.EqualPercentageRange, opening) - 1.0) / (p.EqualPercentageRange - 1.0),
            _ => throw new InvalidOperationException("Unsupported safety-valve characteristic."),
        });
        var (capacity, regime, ratio, criticalRatio) = Capacity(input, area);
        // Relief takes priority: it gets min(capacity, available) and the process only the rest.
        double available = input.AvailableWithdrawalMassFlowKgPerSecond;
        double safety = Math.Min(capacity, available);
        double process = Math.Min(input.RequestedProcessMassFlowKgPerSecond, Math.Max(0.0, available - safety));

        bool open = opening > 0.0;
        long sequence = state.LastJournalSequence;
        var journal = state.Journal;
        // Only edges are journaled, in signal order.
        void Edge(SafetyBoundaryLogicalSignalId signal, bool before, bool after)
        {
            if (before != after)
                journal = journal.Add(new SafetyBoundaryLogicalTransition(
                    ++sequence, input.StepIndex, input.SimulationTimeSeconds, signal, after));
        }
        Edge(SafetyBoundaryLogicalSignalId.ManualOverrideActive, state.ManualOverrideActive, manual);
        Edge(SafetyBoundaryLogicalSignalId.PressureLatchOpen, state.PressureLatchOpen, latch);
        Edge(SafetyBoundaryLogicalSignalId.EffectiveValveOpen, state.EffectiveValveOpen, open);
        if (journal.Length > JournalCapacity)
            journal = journal.RemoveRange(0, journal.Length - JournalCapacity);

        var after = new SafetyBoundaryState(opening, latch, manual, open, sequence, journal);
        return new SafetyBoundaryResult(input, state, after, commanded, area, regime, ratio,
            criticalRatio, capacity, safety, process);
    }

    /// <summary>
    /// Isentropic nozzle flow Cd·A·p0/sqrt(R·T0) times the choked or subcritical geometry factor;
    /// at or below the critical ratio (2/(k+1))^(k/(k-1)) the flow no longer depends on the sink.
    /// </summary>
    private (double Capacity, SafetySteamFlowRegime Regime, double Ratio, double CriticalRatio) Capacity(
        SafetyBoundaryInput input, double area)
    {
        double k = _parameters.HeatCapacityRatio;
        double criticalRatio = Math.Pow(2.0 / (k + 1.0), k / (k - 1.0));
        if (area <= 0.0)
            return (0.0, SafetySteamFlowRegime.Closed, 1.0, criticalRatio);
        double upstream = input.UpstreamPressureKpaAbsolute;
        if (upstream <= input.SafetySinkPressureKpaAbsolute)
            return (0.0, SafetySteamFlowRegime.NoPressureDrop, 1.0, criticalRatio);
        double ratio = Math.Clamp(input.SafetySinkPressureKpaAbsolute / upstream, 1e-9, 1.0);
        double scale = _parameters.DischargeCoefficient * area * upstream * 1000.0 /
            Math.Sqrt(SteamGasConstantJPerKgKelvin * input.UpstreamTemperatureKelvin);
        if (ratio <= criticalRatio)
            return (scale * Math.Sqrt(k) * Math.Pow(2.0 / (k + 1.0), (k + 1.0) / (2.0 * (k - 1.0))),
                SafetySteamFlowRegime.Choked, ratio, criticalRatio);
        double radicand = 2.0 * k / (k - 1.0) * (Math.Pow(ratio, 2.0 / k) - Math.Pow(ratio, (k + 1.0) / k));
        return (scale * Math.Sqrt(Math.Max(0.0, radicand)), SafetySteamFlowRegime.Subchoked, ratio, criticalRatio);
    }
}
