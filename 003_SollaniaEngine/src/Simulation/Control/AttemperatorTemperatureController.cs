/*
 * Runs one control step for a spray attemperator's outlet temperature in two stages. Evaluate
 * filters the measurement, forms a proportional-plus-derivative term, chooses a requested opening
 * and moves the dynamic opening toward it with a first-order lag and a rate cap. Complete then
 * takes that candidate together with the effective opening and a physical limit. It decides
 * whether integral action or tracking runs, updates the integral, and labels the limit and
 * setpoint status. Complete needs no step size of its own because the candidate carries the prior
 * state and the step length.
 */
using Sollania.Contracts.Zonal;
#pragma warning disable MA0048, MA0051
namespace Sollania.Engine.Simulation.Control;
/// <summary>
/// Holds controller state from one step to the next. A null FilteredTemperature means there is no
/// earlier valid sample, so the filter starts again from the raw measurement.
/// </summary>
internal sealed record AttemperatorControlState
{
  public double DynamicOpening
  {
    get;
    init;
  }
  public double Integral
  {
    get;
    init;
  }
  public double? FilteredTemperature
  {
    get;
    init;
  }
  public double RequestedOpening
  {
    get;
    init;
  }
  public double? Measurement
  {
    get;
    init;
  }
  public double? Error
  {
    get;
    init;
  }
  public bool IntegralActionEnabled
  {
    get;
    init;
  }
  public bool TrackingActive
  {
    get;
    init;
  }
  public AttemperatorControlLimit Limit
  {
    get;
    init;
  }
  public AttemperatorSetpointStatus SetpointStatus
  {
    get;
    init;
  } = AttemperatorSetpointStatus.Unavailable;
};
internal sealed record AttemperatorControlCandidate(AttemperatorControlState Before,
  AttemperatorControlState Proposed, bool Enabled, bool Pid, bool Transfer,
  double StepSeconds, double ProportionalAndDerivative,
  double UnboundedOpening);
internal static class AttemperatorTemperatureController
{
  private const double OpeningTolerance = 1e-12;
  public static AttemperatorControlCandidate Evaluate(AttemperatorControlState before,
    ZonalAttemperatorConfiguration configuration, double dt, bool enabled,
    bool pid, double manualOpening, double? measurement, double effectiveOpening,
    bool transfer)
  {
    if (!double.IsFinite(dt) || dt <= 0d)
      throw new ArgumentOutOfRangeException(nameof(dt));
    // A measurement counts only if it is present and finite. An invalid one sets the filtered
    // value to null, which restarts the filter on the next valid sample.
    bool valid = measurement is double value && double.IsFinite(value);
    // The first valid sample seeds the filter directly. For example, with a previous value of 800,
    // a measurement of 810 and Alpha 0.2, the filtered value is 802.
    double? filtered = valid ? before.FilteredTemperature is { } previous
      ? previous + Alpha(dt, configuration.MeasurementFilterTimeConstantSeconds)
      * (measurement!.Value - previous) : measurement : null;
    double? difference = filtered is { } temperature
      ? temperature - configuration.TemperatureSetpointKelvin : null;
    // The derivative acts on the filtered temperature rather than the error, so setpoint changes
    // do not enter it. It is zero on the first sample and during transfer.
    double derivative =
      filtered is not null && before.FilteredTemperature is not null && !transfer
        ? configuration.DerivativeGainSecondsPerKelvin * (filtered.Value -
  before.FilteredTemperature.Value) / dt : 0d;
    // A temperature above setpoint opens the valve. For example, 5 K over setpoint with a gain of
    // 0.02 per kelvin adds 0.1 to the opening.
    double proportional = difference.GetValueOrDefault()
      * configuration.ProportionalGainPerKelvin + derivative;
    double integral = before.Integral;
    // Transfer picks the integral so that proportional plus integral equals the effective opening.
    // For example, an effective opening of 0.4 and a proportional term of 0.1 give an integral of
    // 0.3.
    if (transfer && valid) integral = effectiveOpening - proportional;
    double unbounded = pid ? proportional + integral : manualOpening;
    // With control disabled or no valid measurement, the request is fully closed.
    double requested = enabled && valid ? Math.Clamp(unbounded, 0d, 1d) : 0d;
    if (transfer && enabled && valid) requested = effectiveOpening;
    double target = before.DynamicOpening;
    // The lag is applied first and the rate cap second. For example, from 0.2 toward 0.8 with
    // Alpha 0.5 the lag gives a step of 0.3, but a rate of 0.1/s over 1 s clamps the opening to
    // 0.3.
    double delta = Alpha(dt, configuration.ActuatorTimeConstantSeconds)
      * (requested - target);
    double limited = configuration.MaximumActuatorRatePerSecond * dt;
    double opening = Math.Clamp(target + Math.Clamp(delta, -limited, limited), 0d, 1d);
    // Residual openings within tolerance of zero are snapped shut when the request is zero.
    if (requested == 0d && opening <= OpeningTolerance) opening = 0d;
    // The integral and both flags set here are provisional, because Complete recomputes them.
    AttemperatorControlState proposed = before with
    {
      DynamicOpening = opening, Integral = integral, FilteredTemperature = filtered,
      Measurement = valid ? measurement : null, Error = difference,
      RequestedOpening = requested, IntegralActionEnabled = false, TrackingActive = false
    };
    return new(before, proposed, enabled && valid, pid, transfer, dt,
      proportional, unbounded);
  }
  public static AttemperatorControlState Complete(AttemperatorControlCandidate candidate,
    ZonalAttemperatorConfiguration configuration, double effectiveOpening,
    AttemperatorControlLimit physicalLimit)
  {
    AttemperatorControlState proposed = candidate.Proposed;
    // Disabled with no valid measurement reports MeasurementUnavailable, otherwise Disabled. The
    // physical limit only applies while control is enabled.
    AttemperatorControlLimit limit = !candidate.Enabled
      ? proposed.Measurement is null ? AttemperatorControlLimit.MeasurementUnavailable
      : AttemperatorControlLimit.Disabled : physicalLimit;
    // Limits in this set are treated as controller-side, and every other limit counts as
    // physically limited.
    bool controllerLimit = limit is AttemperatorControlLimit.None
      or AttemperatorControlLimit.LowerOpeningLimit
      or AttemperatorControlLimit.UpperOpeningLimit
      or AttemperatorControlLimit.NozzleOpeningBelowMinimum;
    bool physicallyLimited = !controllerLimit;
    double error = proposed.Error.GetValueOrDefault();
    bool temperatureLow = error < 0d;
    // These capacity limits only restrict adding spray. When the temperature is below setpoint,
    // the controller wants less spray, so integral action may still run.
    bool physicallyInactive = temperatureLow && limit is AttemperatorControlLimit.ThermalMargin
      or AttemperatorControlLimit.MaximumSprayFlow
      or AttemperatorControlLimit.WaterSteamRatio
      or AttemperatorControlLimit.CondenserCapacity
      or AttemperatorControlLimit.CondensateFlowLimit
      or AttemperatorControlLimit.DrumSteamCapacity
      or AttemperatorControlLimit.DynamicActuatorResponse;
    // Saturation is judged on the unclamped output, so the integral stops winding in the direction
    // of the bound.
    bool temperatureAtSaturation = candidate.UnboundedOpening >= 1d && error > 0d;
    bool temperatureAtLocalMinimum = candidate.UnboundedOpening <= 0d && error < 0d;
    if (limit == AttemperatorControlLimit.None && temperatureAtSaturation)
      limit = AttemperatorControlLimit.UpperOpeningLimit;
    if (limit == AttemperatorControlLimit.None && temperatureAtLocalMinimum)
      limit = AttemperatorControlLimit.LowerOpeningLimit;
    double comparedOpening = limit == AttemperatorControlLimit.NozzleOpeningBelowMinimum
      ? proposed.DynamicOpening : effectiveOpening;
    // Integral action needs closed-loop PID without transfer, no restricting physical limit, and
    // no saturation.
    bool integralActive = candidate.Enabled && candidate.Pid && !candidate.Transfer &&
      (!physicallyLimited || physicallyInactive) && !temperatureAtSaturation
      && !temperatureAtLocalMinimum;
    bool trackingActive = !integralActive || Math.Abs(comparedOpening
      - proposed.RequestedOpening) > OpeningTolerance;
    double integralActivation = integralActive
      ? configuration.IntegralGainPerKelvinSecond * error * candidate.StepSeconds : 0d;
    // Back-calculation tracking pulls the unbounded output toward the compared opening. For
    // example, a gain of 0.5/s over 1 s gives a factor of about 0.393, so with a compared opening
    // of 0.6 and an unbounded output of 1.2 the term is about −0.236.
    double tracking = (1d - Math.Exp(-configuration.TrackingGainPerSecond
      * candidate.StepSeconds)) * (comparedOpening - candidate.UnboundedOpening);
    double integral;
    // Outside closed-loop PID, the integral is re-seeded to the effective opening minus the PD
    // term so that a later switch starts from the actual opening. With no measurement it is held.
    if (!(candidate.Enabled && candidate.Pid) || candidate.Transfer)
      integral = proposed.Measurement is null ? candidate.Before.Integral
        : effectiveOpening - candidate.ProportionalAndDerivative;
    else integral = proposed.Integral + integralActivation + tracking;
    // The status checks are ordered. An error within 2 K reports WithinTolerance before any limit
    // is considered.
    AttemperatorSetpointStatus status = proposed.Measurement is null
      ? AttemperatorSetpointStatus.Unavailable :
      !(candidate.Enabled && candidate.Pid) ? AttemperatorSetpointStatus.Tracking :
      Math.Abs(error) <= 2d ? AttemperatorSetpointStatus.WithinTolerance :
      error > 0d && (physicallyLimited | temperatureAtSaturation)
        ? AttemperatorSetpointStatus.CoolingLimited :
      error < 0d && effectiveOpening <= 1e-8
        ? AttemperatorSetpointStatus.HeatingUnavailable :
      AttemperatorSetpointStatus.Controlling;
    if (!double.IsFinite(integral))
      throw new InvalidOperationException("Non-finite attemperator controller candidate.");
    return proposed with
    {
      Integral = integral, IntegralActionEnabled = integralActive,
      TrackingActive = trackingActive, Limit = limit, SetpointStatus = status
    };
  }
  /// <summary>
  /// A time constant of zero means an instant response, giving Alpha 1. A large time constant
  /// relative to dt gives a small Alpha.
  /// </summary>
  private static double Alpha(double dt, double tau) => tau == 0 ? 1 : 1 - Math.Exp(-dt / tau);
}
