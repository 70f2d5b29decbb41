/*
 * Holds the immutable data that one drum-level dynamics step reads and produces.
 * DrumLevelDynamicsState is the per-loop memory, whose starting value is Empty.
 * DrumLevelDynamicsResult bundles a step's input, the state before and after, the true-level
 * projection and the intermediate rates and levels, and derives a few values from these on each
 * read. Both types have internal constructors, so only code in this assembly creates them.
 */
using System.Collections.Immutable;
using Sollania.Engine.Simulation.Zonal.Coupling;

namespace Sollania.Engine.Simulation.Zonal.DrumLevel;

/// <summary>
/// The complete immutable result of applying one sample and the elapsed
/// interval.
/// </summary>
public sealed record DrumLevelDynamicsResult
{
    /// <summary>
    /// Every argument is stored exactly as given, with no range or null checks, so any consistency
    /// between the levels, the flags and the two states depends on the caller.
    /// </summary>
    internal DrumLevelDynamicsResult(
        DrumLevelDynamicsInput input,
        DrumLevelDynamicsState stateBefore,
        DrumLevelDynamicsState stateAfter,
        SteamWaterLevelReferenceProjection trueLevelProjection,
        double filteredPressureKpaAbsolute,
        double saturationTemperatureRateKelvinPerSecond,
        double flashMassFlowEquivalentKgPerSecond,
        double shrinkMassFlowEquivalentKgPerSecond,
        double unconstrainedFalseLevelMetres,
        double trueLevelMetres,
        double indicatedLevelMetres,
        bool falseLevelClamped,
        DrumLevelLogicalTransition? journalTransition)
    {
        Input = input;
        StateBefore = stateBefore;
        StateAfter = stateAfter;
        TrueLevelProjection = trueLevelProjection;
        FilteredPressureKpaAbsolute = filteredPressureKpaAbsolute;
        SaturationTemperatureRateKelvinPerSecond =
            saturationTemperatureRateKelvinPerSecond;
        FlashMassFlowEquivalentKgPerSecond =
            flashMassFlowEquivalentKgPerSecond;
        ShrinkMassFlowEquivalentKgPerSecond =
            shrinkMassFlowEquivalentKgPerSecond;
        UnconstrainedFalseLevelMetres = unconstrainedFalseLevelMetres;
        TrueLevelMetres = trueLevelMetres;
        IndicatedLevelMetres = indicatedLevelMetres;
        FalseLevelClamped = falseLevelClamped;
        JournalTransition = journalTransition;
    }

    public DrumLevelDynamicsInput Input { get; }
    public DrumLevelDynamicsState StateBefore { get; }
    public DrumLevelDynamicsState StateAfter { get; }
    public SteamWaterLevelReferenceProjection TrueLevelProjection {
        get;
    }

    public double FilteredPressureKpaAbsolute { get; }
    public double SaturationTemperatureRateKelvinPerSecond {
        get;
    }

    public double FlashMassFlowEquivalentKgPerSecond { get; }
    public double ShrinkMassFlowEquivalentKgPerSecond { get; }
    /// <summary>
    /// Stored apart from StateAfter, so it need not equal FalseLevelMetres. FalseLevelClamped is
    /// the flag passed in with it.
    /// </summary>
    public double UnconstrainedFalseLevelMetres { get; }
    public double TrueLevelMetres { get; }

    /// <summary>Final integrated false level taken from the state after the step.</summary>
    public double FalseLevelMetres => StateAfter.FalseLevelMetres;

    public double IndicatedLevelMetres { get; }

    /// <summary>Absolute deviation between indicated and true level.</summary>
    public double FlashingDeviationMetres =>
        Math.Abs(IndicatedLevelMetres - TrueLevelMetres);

    /// <summary>
    /// Read from StateAfter, not recomputed from FlashingDeviationMetres, so it reports the stored
    /// flag. The deviation itself is unsigned: an indicated level of 0.12 m against a true level of
    /// 0.05 m gives 0.07 m, and so does 0.05 m against 0.12 m.
    /// </summary>
    public bool FlashingDeviationHigh => StateAfter.FlashingDeviationHigh;

    /// <summary>True when the true-level projection was clamped to the drum geometry.</summary>
    public bool TrueLevelGeometryClamped => TrueLevelProjection.GeometryClamped;

    public bool FalseLevelClamped { get; }

    /// <summary>
    /// Nullable, so a result may carry no transition. Readers must check for null before using it.
    /// </summary>
    public DrumLevelLogicalTransition? JournalTransition { get; }

    /// <summary>
    /// Exactly what evidence the solver observed.
    /// </summary>
    public double ObservedInventoryMassKg => Input.InventoryState.TotalMassKg;

    /// <summary>
    /// Like ObservedInventoryMassKg, this reads the input's inventory state at each access rather
    /// than storing a copy.
    /// </summary>
    public double ObservedInventoryEnergyKj =>
        Input.InventoryState.StoredInternalEnergyKj;

    /// <summary>
    /// Both terms read TotalMassKg from the same input at call time. The difference is nonzero only
    /// if successive reads of that value differ, and the energy residual below works the same way.
    /// </summary>
    public double InventoryMassMutationResidualKg =>
        Input.InventoryState.TotalMassKg - ObservedInventoryMassKg;

    public double InventoryEnergyMutationResidualKj =>
        Input.InventoryState.StoredInternalEnergyKj -
        ObservedInventoryEnergyKj;
}

/// <summary>
/// Immutable per-loop state.
/// </summary>
public sealed record DrumLevelDynamicsState
{
    /// <summary>
    /// Starting state with no sample seen. The filtered and previous observations are null, forcing
    /// and false level are zero, and the journal is an empty array rather than a default
    /// ImmutableArray, which would throw on enumeration.
    /// </summary>
    public static DrumLevelDynamicsState Empty { get; } = new(
        filteredPressureKpaAbsolute: null,
        filteredSaturationTemperatureKelvin: null,
        filteredFeedwaterMassFlowKgPerSecond: null,
        filteredFeedwaterTemperatureKelvin: null,
        previousObservedPressureKpaAbsolute: null,
        previousObservedFeedwaterMassFlowKgPerSecond: null,
        previousObservedFeedwaterTemperatureKelvin: null,
        previousForcingMetresPerSecond: 0,
        falseLevelMetres: 0,
        flashingDeviationHigh: false,
        lastJournalSequence: 0,
        journal: ImmutableArray<DrumLevelLogicalTransition>.Empty);

    /// <summary>
    /// Internal, so outside code can only start from Empty or take a StateAfter from a result. The
    /// journal array is stored as passed, so callers must not pass a default ImmutableArray.
    /// </summary>
    internal DrumLevelDynamicsState(
        double? filteredPressureKpaAbsolute,
        double? filteredSaturationTemperatureKelvin,
        double? filteredFeedwaterMassFlowKgPerSecond,
        double? filteredFeedwaterTemperatureKelvin,
        double? previousObservedPressureKpaAbsolute,
        double? previousObservedFeedwaterMassFlowKgPerSecond,
        double? previousObservedFeedwaterTemperatureKelvin,
        double previousForcingMetresPerSecond,
        double falseLevelMetres,
        bool flashingDeviationHigh,
        long lastJournalSequence,
        ImmutableArray<DrumLevelLogicalTransition> journal)
    {
        this.FilteredPressureKpaAbsolute = filteredPressureKpaAbsolute;
        this.FilteredSaturationTemperatureKelvin =
            filteredSaturationTemperatureKelvin;
        this.FilteredFeedwaterMassFlowKgPerSecond =
            filteredFeedwaterMassFlowKgPerSecond;
        this.FilteredFeedwaterTemperatureKelvin =
            filteredFeedwaterTemperatureKelvin;
        this.PreviousObservedPressureKpaAbsolute =
            previousObservedPressureKpaAbsolute;
        this.PreviousObservedFeedwaterMassFlowKgPerSecond =
            previousObservedFeedwaterMassFlowKgPerSecond;
        this.PreviousObservedFeedwaterTemperatureKelvin =
            previousObservedFeedwaterTemperatureKelvin;
        this.PreviousForcingMetresPerSecond = previousForcingMetresPerSecond;
        this.FalseLevelMetres = falseLevelMetres;
        this.FlashingDeviationHigh = flashingDeviationHigh;
        this.LastJournalSequence = lastJournalSequence;
        this.Journal = journal;
    }

    /// <summary>
    /// Nullable because Empty holds null for every filtered value and previous observation. Code
    /// reading these must handle null as "no value yet".
    /// </summary>
    public double? FilteredPressureKpaAbsolute { get; }
    public double? FilteredSaturationTemperatureKelvin { get; }
    public double? FilteredFeedwaterMassFlowKgPerSecond { get; }
    public double? FilteredFeedwaterTemperatureKelvin { get; }
    public double? PreviousObservedPressureKpaAbsolute { get; }
    public double? PreviousObservedFeedwaterMassFlowKgPerSecond { get; }
    public double? PreviousObservedFeedwaterTemperatureKelvin { get; }
    /// <summary>
    /// Plain doubles, unlike the fields above, so they start at zero in Empty rather than being
    /// absent.
    /// </summary>
    public double PreviousForcingMetresPerSecond { get; }
    public double FalseLevelMetres { get; }
    public bool FlashingDeviationHigh { get; }
    public long LastJournalSequence { get; }
    /// <summary>
    /// Record equality compares ImmutableArray by its underlying array reference. Two states whose
    /// journals hold equal transitions in different arrays therefore compare unequal.
    /// </summary>
    public ImmutableArray<DrumLevelLogicalTransition> Journal { get; }
}
