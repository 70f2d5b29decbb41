using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// Immutable safety-boundary state.
/// </summary>
public sealed record SafetyBoundaryState
{
   /// <summary>
   /// Creates a complete boundary state with a cycle-safe journal reference.
   /// </summary>
   internal SafetyBoundaryState(
      double effectiveOpening,
      bool pressureLatchOpen,
      bool manualOverrideActive,
      bool effectiveValveOpen,
      long lastJournalSequence,
      ImmutableArray<SafetyBoundaryLogicalTransition> journal)
   {
      // Fields are assigned as given. No check ties EffectiveValveOpen to EffectiveOpening or
      // LastJournalSequence to the journal's last entry, so the caller must keep them in
      // agreement.
      EffectiveOpening = effectiveOpening;
      PressureLatchOpen = pressureLatchOpen;
      ManualOverrideActive = manualOverrideActive;
      EffectiveValveOpen = effectiveValveOpen;
      // Empty starts this at 0, so a fresh state has no journaled transition yet.
      LastJournalSequence = lastJournalSequence;
      // The ImmutableArray is stored as received. Record equality compares it by reference, not by
      // contents, so two states with equal entries held in different arrays compare unequal.
      Journal = journal;
   }

   /// <summary>
   /// Closed safety-valve state for a fresh branch or ledger.
   /// </summary>
   public static SafetyBoundaryState Empty { get; } = new(
      0.0,
      false,
      false,
      false,
      0,
      ImmutableArray<SafetyBoundaryLogicalTransition>.Empty);

   /// <summary>
   /// Effective valve opening after optional manual override.
   /// </summary>
   public double EffectiveOpening { get; }

   /// <summary>
   /// Whether the independent safety-valve protection logic is latched open.
   /// </summary>
   public bool PressureLatchOpen { get; }

   /// <summary>
   /// Whether an explicit manual override holds the effective valve open.
   /// </summary>
   public bool ManualOverrideActive { get; }

   /// <summary>
   /// Whether the safety valve is effectively open.
   /// </summary>
   public bool EffectiveValveOpen { get; }

   /// <summary>
   /// Sequence of the last journaled valve transition.
   /// </summary>
   public long LastJournalSequence { get; }

   /// <summary>
   /// Valve-transition history.
   /// </summary>
   public ImmutableArray<SafetyBoundaryLogicalTransition> Journal { get; }
}
