/*
 * Keeps a time-sliding sum of useful heat, chemical input energy and credited process-steam mass
 * over a fixed duration, and reports direct efficiency as useful over chemical energy. Samples
 * live in a fixed ring buffer indexed by _head and _count, with running totals updated on every
 * add and removal instead of being re-summed. Appending has two phases: PrepareAppend validates
 * inputs and converts powers to per-step energies without touching state, and CommitPreparedAppend
 * adds the sample, trims the oldest duration beyond the window and returns the current result;
 * Append runs both. Efficiency is reported only when the window is full, chemical input is large
 * enough and some process steam has been credited.
 */
namespace Sollania.Engine.Simulation.Zonal.Efficiency;

/// <summary>
/// Sliding fifteen-second direct-efficiency accumulator.
///
/// The numerator sums useful energy over the same prepared macro steps as chemical
/// input energy. When the window overflows, the oldest step is removed or prorated,
/// so the covered duration is exactly the window duration once it has filled.
/// </summary>
internal sealed class DirectBoilerEfficiencyWindow
{
    internal const double DefaultWindowDurationSeconds = 15.0;
    /// <summary>
    /// Also used by ClampNearZero as the threshold below which every running total is snapped to
    /// zero.
    /// </summary>
    private const double DurationToleranceSeconds = 1e-10;
    private const double MinimumCreditedProcessSteamMassKg = 1e-9;

    private readonly double _windowDurationSeconds;
    private readonly double _minimumChemicalPowerKw;
    private readonly WindowSample[] _samples;
    private int _head;
    private int _count;
    /// <summary>
    /// Counts stored samples with positive chemical energy so the chemical total can be zeroed
    /// exactly when the last of them leaves.
    /// </summary>
    private int _chemicalSampleCount;
    private double _usefulEnergyKj;
    private double _chemicalInputEnergyKj;
    private double _creditedProcessSteamMassKg;
    /// <summary>
    /// Sum of stored sample durations, which after trimming equals the window duration once filled.
    /// </summary>
    private double _effectiveWindowDurationSeconds;

    public DirectBoilerEfficiencyWindow(
        double nominalStepSeconds,
        double minimumChemicalPowerKw,
        double windowDurationSeconds = DefaultWindowDurationSeconds)
    {
        RequirePositiveFinite(nominalStepSeconds, nameof(nominalStepSeconds));
        RequirePositiveFinite(windowDurationSeconds, nameof(windowDurationSeconds));
        RequirePositiveFinite(minimumChemicalPowerKw, nameof(minimumChemicalPowerKw));

        _windowDurationSeconds = windowDurationSeconds;
        _minimumChemicalPowerKw = minimumChemicalPowerKw;

        // Ceiling plus one partial head and one exact append boundary.
        int capacity = checked((int)Math.Ceiling(windowDurationSeconds / nominalStepSeconds) + 2);
        _samples = new WindowSample[capacity];
    }

    public DirectBoilerEfficiencyWindowResult Append(
        double stepSeconds,
        double processSteamMassFlowKgPerSecond,
        double postSuperheaterSpecificEnthalpyKjPerKg,
        double rawFeedwaterSpecificEnthalpyKjPerKg,
        double appliedBlowdownMassFlowKgPerSecond,
        double blowdownEnthalpyFlowKw,
        double chemicalInputPowerKw)
        => CommitPreparedAppend(PrepareAppend(
            stepSeconds,
            processSteamMassFlowKgPerSecond,
            postSuperheaterSpecificEnthalpyKjPerKg,
            rawFeedwaterSpecificEnthalpyKjPerKg,
            appliedBlowdownMassFlowKgPerSecond,
            blowdownEnthalpyFlowKw,
            chemicalInputPowerKw));

    public PreparedDirectBoilerEfficiencySample PrepareAppend(
        double stepSeconds,
        double processSteamMassFlowKgPerSecond,
        double postSuperheaterSpecificEnthalpyKjPerKg,
        double rawFeedwaterSpecificEnthalpyKjPerKg,
        double appliedBlowdownMassFlowKgPerSecond,
        double blowdownEnthalpyFlowKw,
        double chemicalInputPowerKw)
    {
        RequirePositiveFinite(stepSeconds, nameof(stepSeconds));
        RequireNonNegativeFinite(processSteamMassFlowKgPerSecond, nameof(processSteamMassFlowKgPerSecond));
        RequireFinite(postSuperheaterSpecificEnthalpyKjPerKg, nameof(postSuperheaterSpecificEnthalpyKjPerKg));
        RequireFinite(rawFeedwaterSpecificEnthalpyKjPerKg, nameof(rawFeedwaterSpecificEnthalpyKjPerKg));
        RequireNonNegativeFinite(appliedBlowdownMassFlowKgPerSecond, nameof(appliedBlowdownMassFlowKgPerSecond));
        RequireNonNegativeFinite(blowdownEnthalpyFlowKw, nameof(blowdownEnthalpyFlowKw));
        RequireNonNegativeFinite(chemicalInputPowerKw, nameof(chemicalInputPowerKw));

        // The capacity check runs here, before any state changes, so a full buffer fails during
        // preparation.
        if (_count == _samples.Length)
        {
            throw new InvalidOperationException(
                "Direct-efficiency window capacity is insufficient for the supplied step duration.");
        }

        // Process steam is credited above the raw feedwater enthalpy; applied blowdown
        // is credited as its enthalpy flow less the raw feedwater enthalpy it carried in.
        double usefulPowerKilowatt = processSteamMassFlowKgPerSecond
            * (postSuperheaterSpecificEnthalpyKjPerKg - rawFeedwaterSpecificEnthalpyKjPerKg)
            + blowdownEnthalpyFlowKw
            - appliedBlowdownMassFlowKgPerSecond * rawFeedwaterSpecificEnthalpyKjPerKg;
        return new PreparedDirectBoilerEfficiencySample(
            stepSeconds,
            usefulPowerKilowatt * stepSeconds,
            chemicalInputPowerKw * stepSeconds,
            processSteamMassFlowKgPerSecond * stepSeconds);
    }

    public DirectBoilerEfficiencyWindowResult CommitPreparedAppend(
        PreparedDirectBoilerEfficiencySample sample)
    {
        // Trimming must follow the add so the new sample counts toward the overflow; the result
        // then reflects the trimmed window.
        AddPrepared(sample);
        TrimToWindow();
        return GetResult();
    }

    public DirectBoilerEfficiencyWindowResult GetResult()
    {
        bool durationCovered = _effectiveWindowDurationSeconds + DurationToleranceSeconds
            >= _windowDurationSeconds;
        // The threshold scales with the full window duration, e.g. 100 kW minimum over 15 s
        // requires at least 1500 kJ.
        bool chemicalInputSufficient = _chemicalInputEnergyKj
            >= _minimumChemicalPowerKw * _windowDurationSeconds;
        bool processSteamSufficient = _creditedProcessSteamMassKg
            > MinimumCreditedProcessSteamMassKg;
        bool hasValidEfficiency =
            durationCovered
            && chemicalInputSufficient
            && processSteamSufficient;
        double? efficiency = hasValidEfficiency
            ? _usefulEnergyKj / _chemicalInputEnergyKj
            : null;
        return new DirectBoilerEfficiencyWindowResult(
            efficiency,
            _usefulEnergyKj,
            _chemicalInputEnergyKj,
            _effectiveWindowDurationSeconds,
            hasValidEfficiency);
    }

    public void Reset()
    {
        // Stored samples are not cleared; resetting _head and _count is enough because only slots
        // inside the count are ever read.
        _head = 0;
        _count = 0;
        _chemicalSampleCount = 0;
        _usefulEnergyKj = 0.0;
        _chemicalInputEnergyKj = 0.0;
        _creditedProcessSteamMassKg = 0.0;
        _effectiveWindowDurationSeconds = 0.0;
    }

    private void AddPrepared(PreparedDirectBoilerEfficiencySample sample)
    {
        // The tail slot is computed modulo the buffer length, wrapping around behind the head.
        int tail = (_head + _count) % _samples.Length;
        _samples[tail] = new WindowSample(
            sample.DurationSeconds,
            sample.UsefulEnergyKj,
            sample.ChemicalInputEnergyKj,
            sample.CreditedProcessSteamMassKg);
        _count++;
        if (sample.ChemicalInputEnergyKj > 0.0)
            _chemicalSampleCount++;
        _usefulEnergyKj += sample.UsefulEnergyKj;
        _chemicalInputEnergyKj += sample.ChemicalInputEnergyKj;
        _creditedProcessSteamMassKg += sample.CreditedProcessSteamMassKg;
        _effectiveWindowDurationSeconds += sample.DurationSeconds;
    }

    private void TrimToWindow()
    {
        double overflow = _effectiveWindowDurationSeconds - _windowDurationSeconds;
        // Whole oldest samples are removed while they fit inside the overflow; otherwise the
        // oldest is cut proportionally. For example, 2 s steps in a 15 s window reach 16 s after
        // eight samples: overflow 1 s is less than the oldest 2 s, so fraction 0.5 removes half
        // its energies and leaves a 1 s sample.
        while (_count > 0 && overflow > DurationToleranceSeconds)
        {
            ref readonly WindowSample oldest = ref _samples[_head];
            if (oldest.DurationSeconds <= overflow + DurationToleranceSeconds)
            {
                RemoveOldest();
            }
            else
            {
                double fraction = overflow / oldest.DurationSeconds;
                double removedUsefulEnergyKj = oldest.UsefulEnergyKj * fraction;
                double removedChemicalEnergyKj = oldest.ChemicalInputEnergyKj * fraction;
                double removedProcessSteamMassKg =
                    oldest.CreditedProcessSteamMassKg * fraction;
                _samples[_head] = oldest with
                {
                    DurationSeconds = oldest.DurationSeconds - overflow,
                    UsefulEnergyKj = oldest.UsefulEnergyKj - removedUsefulEnergyKj,
                    ChemicalInputEnergyKj = oldest.ChemicalInputEnergyKj - removedChemicalEnergyKj,
                    CreditedProcessSteamMassKg =
                        oldest.CreditedProcessSteamMassKg - removedProcessSteamMassKg,
                };
                _usefulEnergyKj -= removedUsefulEnergyKj;
                _chemicalInputEnergyKj -= removedChemicalEnergyKj;
                _creditedProcessSteamMassKg -= removedProcessSteamMassKg;
                _effectiveWindowDurationSeconds -= overflow;
            }

            overflow = _effectiveWindowDurationSeconds - _windowDurationSeconds;
        }

        // Snapping to the exact window duration stops tolerance-sized drift from accumulating in
        // the coverage check and later overflow calculations.
        if (Math.Abs(_effectiveWindowDurationSeconds - _windowDurationSeconds)
            <= DurationToleranceSeconds)
        {
            _effectiveWindowDurationSeconds = _windowDurationSeconds;
        }

        ClampAccumulatedRoundoff();
    }

    private void RemoveOldest()
    {
        WindowSample oldest = _samples[_head];
        _usefulEnergyKj -= oldest.UsefulEnergyKj;
        _chemicalInputEnergyKj -= oldest.ChemicalInputEnergyKj;
        // Zeroing when no positive chemical sample remains discards subtraction residue that
        // ClampNearZero alone might not catch.
        if (oldest.ChemicalInputEnergyKj > 0.0 && --_chemicalSampleCount == 0)
            _chemicalInputEnergyKj = 0.0;
        _creditedProcessSteamMassKg -= oldest.CreditedProcessSteamMassKg;
        _effectiveWindowDurationSeconds -= oldest.DurationSeconds;
        ClampAccumulatedRoundoff();
        // The head advances only after the totals are reduced, since the sample was read from the
        // old head slot.
        _head = (_head + 1) % _samples.Length;
        _count--;
    }

    private void ClampAccumulatedRoundoff()
    {
        _usefulEnergyKj = ClampNearZero(_usefulEnergyKj);
        _chemicalInputEnergyKj = ClampNearZero(_chemicalInputEnergyKj);
        _creditedProcessSteamMassKg = ClampNearZero(_creditedProcessSteamMassKg);
        _effectiveWindowDurationSeconds = ClampNearZero(_effectiveWindowDurationSeconds);
    }

    private static double ClampNearZero(double value)
        => Math.Abs(value) <= MinimumCreditedProcessSteamMassKg ? 0.0 : value;

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite.");
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    private readonly record struct WindowSample(
        double DurationSeconds,
        double UsefulEnergyKj,
        double ChemicalInputEnergyKj,
        double CreditedProcessSteamMassKg);
}
