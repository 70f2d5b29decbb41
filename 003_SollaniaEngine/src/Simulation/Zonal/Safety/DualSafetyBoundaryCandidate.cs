/*
 * Runs two safety valve models, one for the drum and one for the superheater, against a paired
 * state and derives the flow the drum must pass downstream. Evaluate first previews the
 * superheater valve with unlimited availability to learn its capacity. It adds the process request
 * to that capacity, subtracts injected water and caps the total by post-superheater availability
 * to form the drum's request. It then re-evaluates the superheater with what the drum actually
 * delivered and requires the same valve decision as the preview. The returned state pairs the two
 * models' StateAfter values.
 */
using System;

namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// Evaluates drum and superheater safety sequentially and realizes flow by downstream demand.
/// </summary>
public sealed class DualSafetyBoundaryCandidate
{
  /// <summary>
  /// Each model is built once from its own parameter set and shared across calls; per-step memory
  /// lives only in the state argument.
  /// </summary>
  private readonly SafetyBoundaryModel _drumSafety;
  private readonly SafetyBoundaryModel _superheaterSafety;

  public DualSafetyBoundaryCandidate(
      DualSafetyBoundaryParameters parameters)
  {
    Parameters = parameters
        ?? throw new ArgumentNullException(nameof(parameters));

    _drumSafety = new SafetyBoundaryModel(parameters.DrumSafety);
    _superheaterSafety = new SafetyBoundaryModel(
        parameters.SuperheaterSafety);
  }

  public DualSafetyBoundaryParameters Parameters { get; }

  /// <summary>Evaluates the drum safety valve alone, without a downstream process request.</summary>
  public SafetyBoundaryResult EvaluateDrumPreview(
      SafetyBoundarySource drumSource,
      double availableDrumWithdrawalMassFlowKgPerSecond,
      bool manualOverrideFullyOpen,
      double macroStepSeconds,
      long stepIndex,
      double simulationTimeSeconds,
      DualSafetyBoundaryState state)
  {
    ArgumentNullException.ThrowIfNull(drumSource);
    ArgumentNullException.ThrowIfNull(state);
    // The process request is fixed at zero so the result reflects the drum valve alone, and only
    // the drum half of the state is read.
    return _drumSafety.Evaluate(
        new SafetyBoundaryInput(
            drumSource.PressureKpaAbsolute,
            drumSource.TemperatureKelvin,
            drumSource.SpecificEnthalpyKjPerKg,
            drumSource.SinkPressureKpaAbsolute,
            availableDrumWithdrawalMassFlowKgPerSecond,
            requestedProcessMassFlowKgPerSecond: 0.0,
            manualOverrideFullyOpen,
            macroStepSeconds,
            stepIndex,
            simulationTimeSeconds),
        state.DrumSafety);
  }

  /// <summary>Evaluate both independent valves and return the resulting downstream flow.</summary>
  public DualSafetyBoundaryResult Evaluate(
      DualSafetyBoundaryInput input,
      DualSafetyBoundaryState state)
  {
    ArgumentNullException.ThrowIfNull(input);
    ArgumentNullException.ThrowIfNull(state);
    // Unlimited availability and a zero request keep allocation from limiting this result, so only
    // its valve decision and capacity are used.
    SafetyBoundaryResult superheaterPreview = _superheaterSafety.Evaluate(
        CreateSingleInput(
            input.SuperheaterOutletSource,
            double.MaxValue,
            requestedProcessMassFlowKgPerSecond: 0.0,
            input.SuperheaterManualOverrideFullyOpen,
            input),
        state.SuperheaterSafety);
    RequireFiniteCapacity(
        superheaterPreview.SafetyCapacityMassFlowKgPerSecond,
        "superheater safety preview");
    // The drum must feed both the superheater valve and the process, e.g. capacity 2 kg/s plus
    // request 5 kg/s gives 7 kg/s.
    double postDrumRequest =
        superheaterPreview.SafetyCapacityMassFlowKgPerSecond
        + input.RequestedProcessMassFlowKgPerSecond;
    RequireFiniteCapacity(postDrumRequest, "post-drum demand");
    // Drum request is max(0, min(7, available 6) − injected 1) = 5 kg/s; injection larger than the
    // capped demand clamps it to zero.
    SafetyBoundaryResult drumResult = _drumSafety.Evaluate(
        CreateSingleInput(
            input.DrumSource,
            input.AvailableDrumWithdrawalMassFlowKgPerSecond,
            Math.Max(
                0.0,
                Math.Min(postDrumRequest, input.AvailablePostSuperheaterMassFlowKgPerSecond)
                - input.InjectedWaterMassFlowKgPerSecond),
            input.DrumManualOverrideFullyOpen,
            input),
        state.DrumSafety);

    // Availability is what the drum delivered plus injection, capped again, e.g. 5 + 1 = 6 kg/s.
    SafetyBoundaryResult superheaterResult = _superheaterSafety.Evaluate(
        CreateSingleInput(
            input.SuperheaterOutletSource,
            Math.Min(
                drumResult.DeliveredProcessMassFlowKgPerSecond
                + input.InjectedWaterMassFlowKgPerSecond,
                input.AvailablePostSuperheaterMassFlowKgPerSecond),
            input.RequestedProcessMassFlowKgPerSecond,
            input.SuperheaterManualOverrideFullyOpen,
            input),
        state.SuperheaterSafety);
    // This second call changes only availability and request, so a differing valve decision would
    // invalidate the capacity already used to size the drum demand.
    RequireSameValveCandidate(superheaterPreview, superheaterResult);
    DualSafetyBoundaryState stateAfter = new(
        drumResult.StateAfter,
        superheaterResult.StateAfter);
    return new DualSafetyBoundaryResult(
        input,
        state,
        stateAfter,
        Parameters,
        Math.Max(0.0, postDrumRequest - input.InjectedWaterMassFlowKgPerSecond),
        drumResult,
        superheaterResult);
  }

  private static SafetyBoundaryInput CreateSingleInput(
      SafetyBoundarySource source,
      double availableWithdrawalMassFlowKgPerSecond,
      double requestedProcessMassFlowKgPerSecond,
      bool manualOverrideFullyOpen,
      DualSafetyBoundaryInput input)
  {
    return new SafetyBoundaryInput(
        source.PressureKpaAbsolute,
        source.TemperatureKelvin,
        source.SpecificEnthalpyKjPerKg,
        source.SinkPressureKpaAbsolute,
        availableWithdrawalMassFlowKgPerSecond,
        requestedProcessMassFlowKgPerSecond,
        manualOverrideFullyOpen,
        input.MacroStepSeconds,
        input.StepIndex,
        input.SimulationTimeSeconds);
  }

  private static void RequireFiniteCapacity(double value, string name)
  {
    // Rejects NaN, both infinities and negatives; the preview capacity must stay finite even
    // though its availability was double.MaxValue.
    if (!double.IsFinite(value) || value < 0.0)
      throw new InvalidOperationException($"The {name} must remain finite and non-negative.");
  }

  private static void RequireSameValveCandidate(
      SafetyBoundaryResult preview,
      SafetyBoundaryResult accepted)
  {
    // Any mismatch in opening, area, regime, capacity or latch, override or open flags throws.
    if (!(preview.CommandedOpening == accepted.CommandedOpening
        && preview.EffectiveOpening == accepted.EffectiveOpening
        && preview.EffectiveAreaSquareMetres == accepted.EffectiveAreaSquareMetres
        && preview.FlowRegime == accepted.FlowRegime
        && preview.SafetyCapacityMassFlowKgPerSecond
            == accepted.SafetyCapacityMassFlowKgPerSecond
        && preview.StateAfter.PressureLatchOpen == accepted.StateAfter.PressureLatchOpen
        && preview.StateAfter.ManualOverrideActive == accepted.StateAfter.ManualOverrideActive)
        || preview.StateAfter.EffectiveValveOpen != accepted.StateAfter.EffectiveValveOpen)
    {
      throw new InvalidOperationException(
          "The superheater safety candidate changed while only allocation availability changed.");
    }
  }
}
