namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// Deterministic result of one accepted safety-boundary evaluation.
/// </summary>
public sealed record SafetyBoundaryResult
{
   /// <summary>
   /// Creates a result with committed energy and mass references.
   /// </summary>
   internal SafetyBoundaryResult(
      SafetyBoundaryInput input,
      SafetyBoundaryState stateBefore,
      SafetyBoundaryState stateAfter,
      double commandedOpening,
      double effectiveAreaSquareMetres,
      SafetySteamFlowRegime flowRegime,
      double pressureRatio,
      double criticalPressureRatio,
      double safetyCapacityMassFlowKgPerSecond,
      double deliveredSafetyMassFlowKgPerSecond,
      double deliveredProcessMassFlowKgPerSecond)
   {
      // Only stores values and does no range checks. Every derived member (shortfalls, unused
      // flow, residuals, energy) is computed from these on each read, so the stored fields must
      // come from the same evaluation to stay consistent.
      Input = input;
      // StateBefore and StateAfter are kept separately so a reader can compare the valve change.
      // EffectiveOpening reads only StateAfter.
      StateBefore = stateBefore;
      StateAfter = stateAfter;
      // CommandedOpening is the external command as received. It may differ from
      // StateAfter.EffectiveOpening when a manual override is active.
      CommandedOpening = commandedOpening;
      EffectiveAreaSquareMetres = effectiveAreaSquareMetres;
      FlowRegime = flowRegime;
      PressureRatio = pressureRatio;
      CriticalPressureRatio = criticalPressureRatio;
      // Capacity is what the valve could pass. Delivered safety flow is capped by available steam,
      // so with capacity 5 and available 3 delivery is 3 and the safety shortfall is 2.
      SafetyCapacityMassFlowKgPerSecond = safetyCapacityMassFlowKgPerSecond;
      // SafetyHasPriority checks this value for exact equality with min(capacity, available). Any
      // later rounding or adjustment of it would make that check false.
      DeliveredSafetyMassFlowKgPerSecond = deliveredSafetyMassFlowKgPerSecond;
      // Process flow gets only what safety relief leaves over. With available 10, safety 4 and
      // request 8, process gets 6, unused is 0 and the process shortfall is 2.
      DeliveredProcessMassFlowKgPerSecond = deliveredProcessMassFlowKgPerSecond;
   }

   /// <summary>
   /// Input used for evaluation.
   /// </summary>
   public SafetyBoundaryInput Input { get; }

   /// <summary>
   /// Boundary state before this evaluation.
   /// </summary>
   public SafetyBoundaryState StateBefore { get; }

   /// <summary>
   /// Boundary state after this evaluation.
   /// </summary>
   public SafetyBoundaryState StateAfter { get; }

   /// <summary>
   /// Commanded external valve opening.
   /// </summary>
   public double CommandedOpening { get; }

   /// <summary>
   /// Effective valve opening after manual override.
   /// </summary>
   public double EffectiveOpening => StateAfter.EffectiveOpening;

   /// <summary>
   /// Effective safety discharge area in square metres.
   /// </summary>
   public double EffectiveAreaSquareMetres { get; }

   /// <summary>
   /// Critical or subcritical regime used for safety flow.
   /// </summary>
   public SafetySteamFlowRegime FlowRegime { get; }

   /// <summary>
   /// Downstream-to-upstream pressure ratio.
   /// </summary>
   public double PressureRatio { get; }

   /// <summary>
   /// Critical pressure ratio at the source reservoir state.
   /// </summary>
   public double CriticalPressureRatio { get; }

   /// <summary>
   /// Requested safety-valve capacity.
   /// </summary>
   public double SafetyCapacityMassFlowKgPerSecond { get; }

   /// <summary>
   /// Actually delivered safety mass flow.
   /// </summary>
   public double DeliveredSafetyMassFlowKgPerSecond { get; }

   /// <summary>
   /// Unsatisfied safety-capacity residual.
   /// </summary>
   public double SafetyShortfallMassFlowKgPerSecond =>
      SafetyCapacityMassFlowKgPerSecond - DeliveredSafetyMassFlowKgPerSecond;

   /// <summary>
   /// Requested ordinary withdrawal.
   /// </summary>
   public double RequestedProcessMassFlowKgPerSecond => Input.RequestedProcessMassFlowKgPerSecond;

   /// <summary>
   /// Delivered ordinary withdrawal.
   /// </summary>
   public double DeliveredProcessMassFlowKgPerSecond { get; }

   /// <summary>
   /// Unsatisfied ordinary withdrawal.
   /// </summary>
   public double ProcessShortfallMassFlowKgPerSecond =>
      RequestedProcessMassFlowKgPerSecond - DeliveredProcessMassFlowKgPerSecond;

   /// <summary>
   /// Total delivered withdrawal across safety and process priority levels.
   /// </summary>
   public double TotalDeliveredWithdrawalMassFlowKgPerSecond =>
      DeliveredSafetyMassFlowKgPerSecond +
      DeliveredProcessMassFlowKgPerSecond;

   /// <summary>
   /// Available withdrawal not used by this operation.
   /// </summary>
   public double UnusedAvailableWithdrawalMassFlowKgPerSecond =>
      Input.AvailableWithdrawalMassFlowKgPerSecond -
      TotalDeliveredWithdrawalMassFlowKgPerSecond;

   /// <summary>
   /// Signed mass-allocation residual after both priority levels are accounted for.
   /// </summary>
   public double AllocationMassResidualKgPerSecond =>
      Input.AvailableWithdrawalMassFlowKgPerSecond -
      DeliveredSafetyMassFlowKgPerSecond -
      DeliveredProcessMassFlowKgPerSecond -
      UnusedAvailableWithdrawalMassFlowKgPerSecond;

   /// <summary>
   /// Safety energy diverted, in kilowatts.
   /// </summary>
   public double SafetyEnergyFlowKw =>
      DeliveredSafetyMassFlowKgPerSecond *
      Input.UpstreamSpecificEnthalpyKjPerKg;

   /// <summary>
   /// Safety-energy residual, zero by construction.
   /// </summary>
   public double SafetyEnergyResidualKw =>
      SafetyEnergyFlowKw -
      DeliveredSafetyMassFlowKgPerSecond * Input.UpstreamSpecificEnthalpyKjPerKg;

   /// <summary>
   /// Whether safety demand was served ahead of process demand.
   /// </summary>
   public bool SafetyHasPriority =>
      DeliveredSafetyMassFlowKgPerSecond ==
      Math.Min(SafetyCapacityMassFlowKgPerSecond, Input.AvailableWithdrawalMassFlowKgPerSecond);
}
