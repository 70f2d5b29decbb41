using System;

namespace Sollania;

/// <summary>
/// PID controller whose output is always clamped to [OutMin, OutMax]. Integral, PrevError and
/// PrevMeas carry state between Update calls, so call Reset before reusing an instance on a new
/// loop.
/// </summary>
public sealed class PidClass
{
    public double Kp { get; set; } = 0;
    public double Ki { get; set; } = 0;
    public double Kd { get; set; } = 0;

    public AntiWindupMode AntiWindup { get; set; } = AntiWindupMode.Conditional;
    public double Kb { get; set; } = 0.5;      // tracking gain for back-calculation (Kb * (u_sat - u_unsat))
    public double Bias { get; set; } = 0.0;    // feed-forward similar to PID.BIAS

    // Derivative path (Kd = 0 disables it)
    public bool DerivativeOnMeasurement { get; set; } = true;  // d/dt(measurement) — kick-free
    public double TauDeriv { get; set; } = 0.0;               // low-pass, seconds

    // Limits
    public double OutMin { get; set; } = double.NegativeInfinity;
    public double OutMax { get; set; } = double.PositiveInfinity;
    public double Integral { get; private set; } = 0.0;
    public double PrevError { get; private set; } = double.NaN;
    public double PrevMeas { get; private set; } = double.NaN;

    /// <summary>
    /// Snapshot of tuning and integrator state; RestoreStepState writes every field back, so a step
    /// can be replayed from the same starting point.
    /// </summary>
    internal StepState CaptureStepState() => new()
    {
        Kp = Kp,
        Ki = Ki,
        Kd = Kd,
        AntiWindup = AntiWindup,
        Kb = Kb,
        Bias = Bias,
        OutMin = OutMin,
        OutMax = OutMax,
        DerivativeOnMeasurement = DerivativeOnMeasurement,
        TauDeriv = TauDeriv,
        Integral = Integral,
        PrevError = PrevError,
        PrevMeas = PrevMeas
    };

    internal void RestoreStepState(StepState state)
    {
        Kp = state.Kp;
        Ki = state.Ki;
        Kd = state.Kd;
        AntiWindup = state.AntiWindup;
        Kb = state.Kb;
        Bias = state.Bias;
        OutMin = state.OutMin;
        OutMax = state.OutMax;
        DerivativeOnMeasurement = state.DerivativeOnMeasurement;
        TauDeriv = state.TauDeriv;
        Integral = state.Integral;
        PrevError = state.PrevError;
        PrevMeas = state.PrevMeas;
    }

    /// <summary>
    /// Overwrites only the integrator and leaves tuning and derivative memory untouched.
    /// </summary>
    internal void RestoreSupplyLimitedIntegral(double value) => Integral = value;

    /// <summary>
    /// PrevMeas goes back to NaN so the next derivative-on-measurement step seeds from the
    /// measurement and gives zero derivative instead of a spike.
    /// </summary>
    public void Reset(double? bias = null)
    {
        if (bias.HasValue) Bias = bias.Value;
        Integral = 0;
        PrevError = double.NaN;
        PrevMeas = double.NaN;
    }

    public double Update(double setpoint, double measurement, double dt)
    {
        // Floors dt so the derivative divisions never divide by zero; a zero or negative dt acts
        // as 1e-9 s.
        dt = Math.Max(1e-9, dt);
        double error = setpoint - measurement;

        double d = 0.0;
        if (Kd != 0.0)
        {
            if (!DerivativeOnMeasurement)
            {
                // Classic derivative on error
                double nextPrevError = error;
                if (!double.IsNaN(PrevError))
                {
                    if (TauDeriv > 0.0)
                    {
                        // first-order low-pass
                        // Smoothing weight in (0,1]. Example: dt=0.1, Tau=0.4 gives a=0.2.
                        double a = dt / (TauDeriv + dt);
                        // Filters the error, not the derivative; the derivative is then the step
                        // of the filtered value, and PrevError keeps the filter memory between calls.
                        nextPrevError = PrevError + a * (error - PrevError); // filtered error
                        d = (nextPrevError - PrevError) / dt;
                    }
                    else
                    {
                        d = (error - PrevError) / dt;
                    }
                }

                PrevError = nextPrevError;
            }
            else
            {
                // Derivative on measurement (negative sign) — removes setpoint kick
                double meas = measurement;
                // First call seeds with the current measurement, so the first derivative is 0.
                if (double.IsNaN(PrevMeas)) PrevMeas = meas;

                if (TauDeriv > 0.0)
                {
                    double a = dt / (TauDeriv + dt);
                    // Filters the measurement, not the derivative; the derivative is then the step
                    // of the filtered value.
                    double dFiltered = PrevMeas + a * (meas - PrevMeas); // filtered meas
                    d = -(dFiltered - PrevMeas) / dt;
                    PrevMeas = dFiltered;
                }
                else
                {
                    d = -(meas - PrevMeas) / dt;
                    PrevMeas = meas;
                }
            }
        }

        // Tentative output
        double uTent = Kp * error + Ki * Integral + Kd * d + Bias;
        // The saturated value decides anti-windup; the returned output is recomputed below after
        // the integrator changes.
        double uSat = Math.Clamp(uTent, OutMin, OutMax);

        // Anti-windup / integrator update
        switch (AntiWindup)
        {
            case AntiWindupMode.Conditional:
                // Exact equality holds whenever the clamp did not act, including infinite default
                // limits.
                if (uSat == uTent) // if not saturating, allow integration
                    Integral += error * dt;
                // else: freeze integrator while saturating
                break;

            case AntiWindupMode.BackCalculation:
                // Feed the saturation error back into the integrator
                Integral += (error + Kb * (uSat - uTent)) * dt;
                break;

            case AntiWindupMode.None:
            default:
                // Unknown enum values fall through to plain integration.
                Integral += error * dt;
                break;
        }

        // Physical bound on the integrator so it stays consistent with output range
        // (prevents silly growth when Ki>0 even if anti-windup=None)
        if (Ki > 0.0)
        {
            // Bound integral output contribution to ±(Out window)
            double KiSafe = Ki;
            // Bounds Ki*Integral so Bias plus the integral term alone stays inside the output
            // window. Example: OutMax=100, Bias=20, Ki=2 gives iMax=40. With infinite limits the
            // bounds are infinite and have no effect.
            double iMax = (OutMax - Bias) / KiSafe;
            double iMin = (OutMin - Bias) / KiSafe;
            // Kept as a guard so the clamp always receives min <= max.
            if (iMax < iMin) (iMin, iMax) = (iMax, iMin);

            Integral = Math.Clamp(Integral, iMin, iMax);
        }

        // Recompute output using updated integrator
        double u = Kp * error + Ki * Integral + Kd * d + Bias;
        // Output uses the integrator after this step's update, so integration acts within the same
        // call.
        return Math.Clamp(u, OutMin, OutMax);
    }

    internal sealed record StepState
    {
        public required double Kp { get; init; }
        public required double Ki { get; init; }
        public required double Kd { get; init; }
        public required AntiWindupMode AntiWindup { get; init; }
        public required double Kb { get; init; }
        public required double Bias { get; init; }
        public required double OutMin { get; init; }
        public required double OutMax { get; init; }
        public required bool DerivativeOnMeasurement { get; init; }
        public required double TauDeriv { get; init; }
        public required double Integral { get; init; }
        public required double PrevError { get; init; }
        public required double PrevMeas { get; init; }
    }
}
