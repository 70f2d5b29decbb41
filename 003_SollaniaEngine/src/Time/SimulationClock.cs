using System.Diagnostics;

namespace Sollania.Engine.Time;

public sealed class SimulationClock
{
    private readonly Stopwatch _wallClock = Stopwatch.StartNew();
    private double _nextDeadlineSeconds;
    private double _schedulerLagSeconds;
    private long _catchUpStepCount;

    public SimulationClock(double fixedStepSeconds = 0.020d)
    {
        if (!double.IsFinite(fixedStepSeconds) || fixedStepSeconds <= 0d)
            throw new ArgumentOutOfRangeException(nameof(fixedStepSeconds));

        FixedStepSeconds = fixedStepSeconds;
        Reset();
    }

    public double FixedStepSeconds { get; }

    public long StepIndex { get; private set; }

    public double SimulationTimeSeconds { get; private set; }

    public double WallClockElapsedSeconds => _wallClock.Elapsed.TotalSeconds;

    public double SchedulerLagSeconds => _schedulerLagSeconds;

    public long CatchUpStepCount => _catchUpStepCount;

    /// <summary>
    /// Reports 0 until wall time has elapsed, which avoids dividing by zero right after Reset.
    /// </summary>
    public double RealTimeFactor => WallClockElapsedSeconds > 0d ? SimulationTimeSeconds / WallClockElapsedSeconds : 0d;

    public void Reset()
    {
        StepIndex = 0;
        SimulationTimeSeconds = 0d;
        _wallClock.Restart();
        // The first step falls due one full step after the restart, not immediately.
        _nextDeadlineSeconds = FixedStepSeconds;
        _schedulerLagSeconds = 0d;
        _catchUpStepCount = 0;
    }

    /// <summary>
    /// Rebase wall-clock pacing to the present without backdating <see cref="WallClockElapsedSeconds"/>.
    /// Used when the outer scheduler restarts after a stop, pause, or extraordinarily delayed wake-up.
    /// </summary>
    public void ResetPacingDeadline()
    {
        _nextDeadlineSeconds = WallClockElapsedSeconds + FixedStepSeconds;
        _schedulerLagSeconds = 0d;
    }

    public TimeSpan GetDelayUntilNextStep()
    {
        var delaySeconds = _nextDeadlineSeconds - WallClockElapsedSeconds;
        return delaySeconds <= 0d ? TimeSpan.Zero : TimeSpan.FromSeconds(delaySeconds);
    }

    public void Advance(bool paced)
    {
        StepIndex++;
        // Derived from the index rather than summed step by step, so no rounding drift builds up.
        // At 0.02 s, step 50 gives exactly 50 × 0.02 = 1.0 s.
        SimulationTimeSeconds = StepIndex * FixedStepSeconds;

        if (!paced)
            return;

        var currentWallElapsedSeconds = WallClockElapsedSeconds;
        // Lag is how late this step ran against its deadline, clamped at zero when it ran early.
        // Deadline 1.00 s, now 1.03 s: lag 0.03 s.
        _schedulerLagSeconds = Math.Max(0d, currentWallElapsedSeconds - _nextDeadlineSeconds);
        // A step only counts as catch-up when it is at least one whole step late. With 0.02 s
        // steps, lag 0.03 s counts and lag 0.01 s does not.
        if (_schedulerLagSeconds >= FixedStepSeconds)
            _catchUpStepCount++;

        _nextDeadlineSeconds += FixedStepSeconds;

        // Avoid an unbounded backlog of already-due deadlines after a GC or scheduler stall.
        // Missed deadlines are counted as timing quality diagnostics and then rebased.
        if (_nextDeadlineSeconds < currentWallElapsedSeconds - FixedStepSeconds)
            _nextDeadlineSeconds = currentWallElapsedSeconds + FixedStepSeconds;
    }
}
