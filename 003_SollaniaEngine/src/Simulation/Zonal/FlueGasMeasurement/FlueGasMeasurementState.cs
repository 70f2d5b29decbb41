using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.FlueGasMeasurement;

/// <summary>
/// Immutable state of the oxygen analyser, its sample history and set-point trim.
/// </summary>
public sealed record FlueGasMeasurementState
    {
    /// <summary>
    /// Initializes a fully validated measurement state.
    /// </summary>
    /// <param name="elapsedTimeSeconds">
    /// Finite non-negative elapsed time.
    /// </param>
    /// <param name="filteredOxygenDryMoleFraction">
    /// Filtered dry oxygen mole fraction in [0, 1].
    /// </param>
    /// <param name="oxygenTrimIntegral">
    /// Finite oxygen trim integral.
    /// </param>
    /// <param name="analyzerHistory">
    /// Strictly time-ordered analyser samples ending at the scalar state.
    /// </param>
    public FlueGasMeasurementState(
        double elapsedTimeSeconds,
        double filteredOxygenDryMoleFraction,
        double oxygenTrimIntegral,
        ImmutableArray<OxygenAnalyzerSample> analyzerHistory)
        : this(
            elapsedTimeSeconds,
            filteredOxygenDryMoleFraction,
            oxygenTrimIntegral,
            analyzerHistory,
            true)
        {
        }

    /// <summary>
    /// Shared by the public constructor, which checks every sample, and by CreateNext, which skips
    /// the per-sample history scan; the scalar checks and the final-sample match always run.
    /// </summary>
    FlueGasMeasurementState(
        double elapsedTimeSeconds,
        double filteredOxygenDryMoleFraction,
        double oxygenTrimIntegral,
        ImmutableArray<OxygenAnalyzerSample> analyzerHistory,
        bool validateCompleteHistory)
        {
        if (!double.IsFinite(elapsedTimeSeconds) || elapsedTimeSeconds < 0d)
            throw new ArgumentOutOfRangeException(nameof(elapsedTimeSeconds));
        if (!double.IsFinite(filteredOxygenDryMoleFraction) ||
            filteredOxygenDryMoleFraction < 0d ||
            filteredOxygenDryMoleFraction > 1d)
            {
            throw new ArgumentOutOfRangeException(
                nameof(filteredOxygenDryMoleFraction));
            }
        if (!double.IsFinite(oxygenTrimIntegral))
            throw new ArgumentOutOfRangeException(nameof(oxygenTrimIntegral));
        // A default array would throw on indexing below, and an empty one has no final sample to
        // match, so both are rejected here.
        if (analyzerHistory.IsDefaultOrEmpty)
            throw new ArgumentException(
                "Analyzer history must contain its initial sample.",
                nameof(analyzerHistory));

        // Checking every sample costs time proportional to the history length, which is why
        // CreateNext passes false for histories built step by step.
        if (validateCompleteHistory)
            {
            // Starting below zero lets a first sample at time zero pass the strict ordering test.
            double previous = -1d;
            foreach (OxygenAnalyzerSample sample in analyzerHistory)
                {
                // Strict ordering rejects duplicate timestamps as well as samples that go
                // backwards.
                if (!double.IsFinite(sample.ElapsedTimeSeconds) ||
                    sample.ElapsedTimeSeconds < 0d ||
                    sample.ElapsedTimeSeconds <= previous ||
                    !double.IsFinite(
                        sample.FilteredOxygenDryMoleFraction) ||
                    sample.FilteredOxygenDryMoleFraction < 0d ||
                    sample.FilteredOxygenDryMoleFraction > 1d)
                    {
                    throw new ArgumentException(
                        "Analyzer samples must be finite and strictly time ordered.",
                        nameof(analyzerHistory));
                    }

                previous = sample.ElapsedTimeSeconds;
                }
            }

        OxygenAnalyzerSample last = analyzerHistory[analyzerHistory.Length - 1];

        // Time is matched within 1e-12 s so a sum of step lengths can differ slightly from the
        // stored sample time, but the oxygen fraction must match exactly, so the caller has to
        // pass the same double it stored in the last sample.
        if (Math.Abs(last.ElapsedTimeSeconds - elapsedTimeSeconds) > 1e-12 ||
            last.FilteredOxygenDryMoleFraction != filteredOxygenDryMoleFraction)
            {
            throw new ArgumentException(
                "The final analyzer sample must match the scalar state.",
                nameof(analyzerHistory));
            }

        ElapsedTimeSeconds = elapsedTimeSeconds;
        FilteredOxygenDryMoleFraction = filteredOxygenDryMoleFraction;
        OxygenTrimIntegral = oxygenTrimIntegral;
        AnalyzerHistory = analyzerHistory;
        }

    /// <summary>
    /// Gets the elapsed measurement time in seconds.
    /// </summary>
    public double ElapsedTimeSeconds { get; }

    /// <summary>
    /// Gets the filtered dry oxygen mole fraction.
    /// </summary>
    public double FilteredOxygenDryMoleFraction { get; }

    /// <summary>
    /// Gets the oxygen set-point trim integral.
    /// </summary>
    public double OxygenTrimIntegral { get; }

    /// <summary>
    /// Gets the time-ordered analyser sample history.
    /// </summary>
    public ImmutableArray<OxygenAnalyzerSample> AnalyzerHistory { get; }

    /// <summary>
    /// Trusts the caller that every sample before the last is finite, in range and strictly
    /// ordered; only the scalar state and its agreement with the last sample are checked.
    /// </summary>
    internal static FlueGasMeasurementState CreateNext(
        double elapsedTimeSeconds,
        double filteredOxygenDryMoleFraction,
        double oxygenTrimIntegral,
        ImmutableArray<OxygenAnalyzerSample> boundedAnalyzerHistory)
        => new(
            elapsedTimeSeconds,
            filteredOxygenDryMoleFraction,
            oxygenTrimIntegral,
            boundedAnalyzerHistory,
            false);

    /// <summary>
    /// Creates the initial state with a single analyser sample at time zero.
    /// </summary>
    /// <param name="initialOxygenDryMoleFraction">
    /// Initial dry oxygen mole fraction.
    /// </param>
    /// <returns>
    /// The initial measurement state.
    /// </returns>
    public static FlueGasMeasurementState CreateInitial(
        double initialOxygenDryMoleFraction = 0d)
        => new(
            0d,
            initialOxygenDryMoleFraction,
            0d,
            ImmutableArray.Create(
                new OxygenAnalyzerSample(0d, initialOxygenDryMoleFraction)));
    }
