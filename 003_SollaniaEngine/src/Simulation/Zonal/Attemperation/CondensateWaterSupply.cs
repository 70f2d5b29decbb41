using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Assumed pumped closed cycle: condenser evaluation, algebraic pressurization, mixer boundaries,
/// and spray-coupled convergence.
/// </summary>
internal sealed record CondensateWaterSupplyResult
{
    /// <param name="Input">Cycle input. <c>Input</c>.</param>
    /// <param name="Condenser">Condenser.</param>
    /// <param name="Pressurization">Evaluated operating point, or <c>null</c> when absent.</param>
    /// <param name="Restrictions">Restriction flags. <c>Restrictions</c>.</param>
    public CondensateWaterSupplyResult(
        CondensateWaterSupplyInput Input,
        SweetwaterCondenserResult Condenser,
        CondensatePressurizationPoint? Pressurization,
        CondensateWaterSupplyRestriction Restrictions)
    {
        // Mixing is not set here; callers must assign it through an initializer or it keeps its
        // default value.
        this.Input = Input;
        this.Condenser = Condenser;
        this.Pressurization = Pressurization;
        this.Restrictions = Restrictions;
    }

    /// <summary>
    /// Cycle input. <c>Input</c>.
    /// </summary>
    public CondensateWaterSupplyInput Input { get; init; }

    /// <summary>
    /// Sweetwater condenser output.
    /// </summary>
    public SweetwaterCondenserResult Condenser { get; init; }

    /// <summary>
    /// Closed-cycle pressurization point, or <c>null</c> when none was evaluated.
    /// </summary>
    public CondensatePressurizationPoint? Pressurization { get; init; }

    /// <summary>
    /// Limitation flags for diagnostics.
    /// </summary>
    public CondensateWaterSupplyRestriction Restrictions { get; init; }

    /// <summary>
    /// Mixer, extracted steam, and resulting water boundaries for compatibility with Attemperation steps.
    /// </summary>
    internal AttemperatorTrial Mixing { get; init; }

    /// <summary>
    /// Closed-cycle work counters from the condenser.
    /// </summary>
    public WaterSupplyWorkCounters Work => Condenser.Work;

    /// <summary>
    /// Provenance token for algebraic spray injection (not a dynamic controller).
    /// </summary>
    public string Provenance => "AssumedAlgebraicPressurization";

    /// <summary>
    /// Injected spray mass flow. <c>SprayMassFlowKgPerSecond</c>.
    /// </summary>
    public double SprayMassFlowKgPerSecond => Pressurization?.FlowKgPerSecond ?? 0.0;

    /// <summary>
    /// Effective opening, or zero when no pressurization point exists.
    /// </summary>
    public double EffectiveOpening => Pressurization?.EffectiveOpening ?? 0.0;

    /// <summary>
    /// Pressurization electrical power in kilowatts. <c>ElectricalPowerKw</c>.
    /// </summary>
    public double ElectricalPowerKw => Pressurization?.ElectricalPowerKw ?? 0.0;

    /// <summary>
    /// Water spray enthalpy used for algebraic energy closure; <c>null</c> without a pressurization point.
    /// </summary>
    public double? SpraySpecificEnthalpyKjPerKg =>
        Pressurization?.SpraySpecificEnthalpyKjPerKg;

    /// <summary>
    /// Mass residual (extracted steam flow minus spray flow) in kg/s for reporting only.
    /// </summary>
    public double MassResidualKgPerSecond => Condenser.ExtractedSteamMassFlowKgPerSecond - SprayMassFlowKgPerSecond;

    /// <summary>
    /// Closed-cycle energy residual in kilowatts using extracted steam and sweetwater heat duty.
    /// </summary>
    public double EnergyResidualKw =>
        Pressurization is { } p
            ? -Condenser.ExtractedSteamMassFlowKgPerSecond * Condenser.HotSide.ExtractedSteamSpecificEnthalpyKjPerKg +
               Condenser.HeatTransferKw +
               SprayMassFlowKgPerSecond * p.SpraySpecificEnthalpyKjPerKg +
               p.ElevationPowerKw +
               p.MotorLossPowerKw -
               p.ElectricalPowerKw
            : Condenser.HeatTransferKw;

    /// <summary>
    /// Deconstructs only the four constructor values; Mixing and the derived flow, power and
    /// residual members are left out.
    /// </summary>
    public void Deconstruct(
        out CondensateWaterSupplyInput Input,
        out SweetwaterCondenserResult Condenser,
        out CondensatePressurizationPoint? Pressurization,
        out CondensateWaterSupplyRestriction Restrictions)
    {
        Input = this.Input;
        Condenser = this.Condenser;
        Pressurization = this.Pressurization;
        Restrictions = this.Restrictions;
    }
}

/// <summary>
/// SuggestedMaximumFlow defaults to 0.0, so an assessment that gives no flow ceiling reports zero
/// rather than a missing value.
/// </summary>
internal readonly record struct PressurizationAssessment(
    CondensatePressurizationPoint Point,
    double Margin,
    CondensateWaterSupplyRestriction Restriction,
    double SuggestedMaximumFlow = 0.0)
{
    /// <summary>
    /// Both conditions are needed: a point with non-negative margin but zero flow injects no spray,
    /// so it still counts as inadmissible.
    /// </summary>
    internal bool IsAdmissible => Margin >= 0.0 && Point.FlowKgPerSecond > 0.0;
}

internal readonly record struct CondensateSupplyCandidate(
    CondenserCandidate Condenser,
    PressurizationAssessment Pressurization,
    double Margin,
    CondensateWaterSupplyRestriction Restriction)
{
    /// <summary>
    /// Not a positional parameter, so a candidate built without an initializer keeps the default
    /// trial, and admissibility then depends on that default's Restrictions.
    /// </summary>
    internal AttemperatorTrial Mixing { get; init; }

    /// <summary>
    /// The candidate is admissible only when every layer passes, its own margin, the condenser, the
    /// pressurization and the mixing trial. Any single mixer restriction rejects it even when all
    /// margins are non-negative.
    /// </summary>
    internal bool IsAdmissible =>
        Condenser.IsAdmissible &&
        Pressurization.IsAdmissible &&
        Margin >= 0.0 &&
        Mixing.Restrictions == AttemperatorRestriction.None;
}

/// <summary>
/// Derives from InvalidOperationException, so existing handlers for that type also catch
/// convergence failures.
/// </summary>
internal sealed class CondensateWaterSupplyConvergenceException : InvalidOperationException
{
    public CondensateWaterSupplyConvergenceException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// Bundles the steam side, mixer and thermal capacity that bound one attemperator mixing step.
/// </summary>
internal readonly record struct CondensateMixingBoundary(
    SteamStream Steam,
    AttemperatorMixer Mixer,
    AttemperatorThermalCapacity Capacity);
