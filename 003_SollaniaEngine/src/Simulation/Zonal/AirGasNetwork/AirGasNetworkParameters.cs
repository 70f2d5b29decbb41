/*
 * Validates and freezes the fixed inputs of the air/gas network solver: seventeen resistances and
 * seventeen elevations, forced- and induced-draft fan curves, a provenance text and solver
 * options. The constructor checks every value for finiteness and range, rejects parallel pairs
 * left without resistance, and fills in default options when none are given. It then copies both
 * lists into read-only arrays. The Finite, Positive and NonNegative helpers are also called from
 * the thermal boundary.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>Characterized fixed network, level heads, fans, and solver settings.</summary>
internal sealed class AirGasNetworkParameters
{
    internal AirGasNetworkParameters(AirGasNetworkTopology topology, IReadOnlyList<AirGasResistance> resistances, IReadOnlyList<double> elevationsMetres, AirGasFanCurve forcedDraft, AirGasFanCurve inducedDraft, string provenance, AirGasSolverOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(topology); ArgumentNullException.ThrowIfNull(resistances);
        ArgumentNullException.ThrowIfNull(elevationsMetres); ArgumentNullException.ThrowIfNull(forcedDraft);
        ArgumentNullException.ThrowIfNull(inducedDraft); ArgumentException.ThrowIfNullOrWhiteSpace(provenance);
        // Both lists must hold exactly 17 entries, because entries are addressed by fixed index,
        // as in the parallel-pair check below.
        if (resistances.Count != 17 || elevationsMetres.Count != 17)
            throw new ArgumentException("Incomplete fixed-network parameters.");
        foreach (var r in resistances)
        {
            ArgumentNullException.ThrowIfNull(r);
            Positive(r.InletAreaSquareMetres); Positive(r.OutletAreaSquareMetres);
            NonNegative(r.LinearPaPerKgPerSecond); NonNegative(r.LossCoefficient);
        }
        foreach (var elevation in elevationsMetres) Finite(elevation);
        // For index pairs 4/5 and 6/7, this throws only when both members have zero linear and
        // zero quadratic loss; one lossless member in a pair is accepted.
        foreach (var pair in new[] { (4, 5), (6, 7) })
            if (resistances[pair.Item1].LinearPaPerKgPerSecond == 0 && resistances[pair.Item1].LossCoefficient == 0
                && resistances[pair.Item2].LinearPaPerKgPerSecond == 0 && resistances[pair.Item2].LossCoefficient == 0)
                throw new ArgumentException("Each parallel branch needs a characterized positive resistance; otherwise its split is indeterminate.");
        ValidateFan(forcedDraft); ValidateFan(inducedDraft);
        // A null argument becomes a default instance, and the default is then validated like a
        // supplied one.
        Options = options ?? new();
        Positive(Options.PressureTolerancePa); Positive(Options.FlowToleranceKgPerSecond);
        var iterations = Options.MaximumIterations;
        // The iteration cap must be between 1 and 100 inclusive.
        if (iterations is < 1 or > 100) throw new ArgumentOutOfRangeException(nameof(options));
        // The negated comparisons also reject NaN, since NaN fails both bounds; the limits are
        // Mach in (0, 0.2] and pressure fraction in (0, 0.05].
        if (!(Options.MaximumMach > 0 && Options.MaximumMach <= 0.2)
            || !(Options.MaximumPressureFraction > 0 && Options.MaximumPressureFraction <= 0.05))
            throw new ArgumentOutOfRangeException(nameof(options));
        Topology = topology;
        // ToArray makes a new array, so later changes to the caller's list do not alter the stored
        // parameters.
        Resistances = Array.AsReadOnly(resistances.ToArray());
        ElevationsMetres = Array.AsReadOnly(elevationsMetres.ToArray());
        ForcedDraft = forcedDraft; InducedDraft = inducedDraft; Provenance = provenance;
    }
    internal AirGasNetworkTopology Topology { get; }
    internal IReadOnlyList<AirGasResistance> Resistances { get; }
    internal IReadOnlyList<double> ElevationsMetres { get; }
    internal AirGasFanCurve ForcedDraft { get; }
    internal AirGasFanCurve InducedDraft { get; }
    internal AirGasSolverOptions Options { get; }
    internal string Provenance { get; }

    private static void ValidateFan(AirGasFanCurve f)
    {
        Positive(f.ShutoffTotalPressurePa); Positive(f.QuadraticPaPerVolumeFlowSquared);
        Positive(f.ReferenceDensityKgPerCubicMetre); NonNegative(f.MinimumReferenceVolumeFlow);
        Positive(f.MaximumReferenceVolumeFlow); Positive(f.MinimumRunningSpeedRatio);
        Positive(f.MaximumSpeedRatio); NonNegative(f.StoppedLossCoefficient);
        // The flow range must be non-empty, the speed range may collapse to one value, and the
        // curve must stay non-negative at maximum flow. Example: shutoff 2000 Pa, quadratic 5,
        // maximum flow 20 gives 2000 - 5·400 = 0, which passes; maximum flow 21 gives -205, which
        // throws.
        if (f.MaximumReferenceVolumeFlow <= f.MinimumReferenceVolumeFlow
            || f.MaximumSpeedRatio < f.MinimumRunningSpeedRatio
            || f.ShutoffTotalPressurePa - f.QuadraticPaPerVolumeFlowSquared
                * f.MaximumReferenceVolumeFlow * f.MaximumReferenceVolumeFlow < 0)
            throw new ArgumentException("Fan range must lie on the characterized positive descending curve.");
    }
    /// <summary>
    /// NaN and infinities are rejected here first, so the comparisons in Positive and NonNegative
    /// never see NaN; the reported parameter name is always "x".
    /// </summary>
    internal static void Finite(double x) { if (!double.IsFinite(x)) throw new ArgumentOutOfRangeException(nameof(x)); }
    internal static void Positive(double x)
    {
        Finite(x);
        if (x <= 0) throw new ArgumentOutOfRangeException(nameof(x));
    }
    internal static void NonNegative(double x)
    {
        Finite(x); if (x < 0) throw new ArgumentOutOfRangeException(nameof(x));
    }
}
