/*
 * Collects one step's input, the states before and after, the parameters and the separate drum and
 * superheater SafetyBoundaryResult values. It derives flow, energy and pressure figures from them
 * each time a property is read, so nothing is cached. The flow after the drum is backed out of the
 * superheater result by taking away the injected water. Several residual and check properties let
 * callers test whether the two results agree on mass, energy, set pressures and priority.
 */
namespace Sollania.Engine.Simulation.Zonal.Safety;

public sealed record DualSafetyBoundaryResult
{
    /// <summary>
    /// The constructor is internal, so only code in this assembly can build a result; the arguments
    /// are stored as given.
    /// </summary>
    internal DualSafetyBoundaryResult(
        DualSafetyBoundaryInput input,
        DualSafetyBoundaryState stateBefore,
        DualSafetyBoundaryState stateAfter,
        DualSafetyBoundaryParameters parameters,
        double requestedPostDrumMassFlowKgPerSecond,
        SafetyBoundaryResult drumSafety,
        SafetyBoundaryResult superheaterSafety)
    {
        Input = input;
        StateBefore = stateBefore;
        StateAfter = stateAfter;
        Parameters = parameters;
        RequestedPostDrumMassFlowKgPerSecond = requestedPostDrumMassFlowKgPerSecond;
        DrumSafety = drumSafety;
        SuperheaterSafety = superheaterSafety;
    }

    public DualSafetyBoundaryInput Input { get; }

    public DualSafetyBoundaryState StateBefore { get; }

    public DualSafetyBoundaryState StateAfter { get; }

    public DualSafetyBoundaryParameters Parameters { get; }

    public double RequestedPostDrumMassFlowKgPerSecond { get; }

    public SafetyBoundaryResult DrumSafety { get; }

    public SafetyBoundaryResult SuperheaterSafety { get; }

    /// <summary>
    /// The superheater's total delivered withdrawal is taken as the flow leaving the superheater.
    /// </summary>
    public double PostSuperheaterMassFlowKgPerSecond =>
        SuperheaterSafety.TotalDeliveredWithdrawalMassFlowKgPerSecond;

    /// <summary>
    /// Example: 10 kg/s after the superheater with 1.5 kg/s injected gives 8.5 kg/s; if injection
    /// exceeds the outlet flow, the result is clamped to 0.
    /// </summary>
    public double PostDrumMassFlowKgPerSecond =>
        Math.Max(
            0d,
            PostSuperheaterMassFlowKgPerSecond -
            Input.InjectedWaterMassFlowKgPerSecond);

    /// <summary>
    /// Example: 9 requested against 8.5 delivered gives 0.5; a met or exceeded request gives 0.
    /// </summary>
    public double PostDrumDemandShortfallMassFlowKgPerSecond =>
        Math.Max(0d, RequestedPostDrumMassFlowKgPerSecond - PostDrumMassFlowKgPerSecond);

    public double DeliveredProcessMassFlowKgPerSecond =>
        SuperheaterSafety.DeliveredProcessMassFlowKgPerSecond;

    public double TotalSafetyMassFlowKgPerSecond =>
        DrumSafety.DeliveredSafetyMassFlowKgPerSecond +
        SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond;

    /// <summary>
    /// Not clamped, so this goes negative when drum safety plus post-drum flow exceed what the drum
    /// had available.
    /// </summary>
    public double UnusedDrumWithdrawalMassFlowKgPerSecond =>
        Input.AvailableDrumWithdrawalMassFlowKgPerSecond -
        DrumSafety.DeliveredSafetyMassFlowKgPerSecond -
        PostDrumMassFlowKgPerSecond;

    /// <summary>
    /// Once UnusedDrumWithdrawal is substituted, the drum availability and drum safety terms
    /// cancel, leaving injected + post-drum − superheater safety − delivered process.
    /// </summary>
    public double AllocationMassResidualKgPerSecond =>
        Input.AvailableDrumWithdrawalMassFlowKgPerSecond +
        Input.InjectedWaterMassFlowKgPerSecond -
        DrumSafety.DeliveredSafetyMassFlowKgPerSecond -
        SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond -
        DeliveredProcessMassFlowKgPerSecond -
        UnusedDrumWithdrawalMassFlowKgPerSecond;

    public double DrumSafetyEnergyFlowKw => DrumSafety.SafetyEnergyFlowKw;

    public double SuperheaterSafetyEnergyFlowKw => SuperheaterSafety.SafetyEnergyFlowKw;

    public double TotalSafetyEnergyFlowKw =>
        DrumSafetyEnergyFlowKw + SuperheaterSafetyEnergyFlowKw;

    /// <summary>
    /// Compares each reported safety energy flow with delivered mass × its source's specific
    /// enthalpy (kg/s × kJ/kg = kW).
    /// </summary>
    public double SafetyEnergyResidualKw =>
        TotalSafetyEnergyFlowKw -
        DrumSafety.DeliveredSafetyMassFlowKgPerSecond *
        Input.DrumSource.SpecificEnthalpyKjPerKg -
        SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond *
        Input.SuperheaterOutletSource.SpecificEnthalpyKjPerKg;

    public double ModeledSuperheaterPressureDropKpa =>
        Input.DrumSource.PressureKpaAbsolute -
        Input.SuperheaterOutletSource.PressureKpaAbsolute;

    /// <summary>
    /// Gives zero when the drum set pressure exceeds the superheater set pressure by exactly the
    /// modeled drop plus the fixed kPa constant.
    /// </summary>
    public double SetPressureCoordinationResidualKpa =>
        Parameters.DrumSafety.SetPressureKpaAbsolute -
        Parameters.SuperheaterSafety.SetPressureKpaAbsolute -
        ModeledSuperheaterPressureDropKpa -
        34.47378646584;

    /// <summary>
    /// Uses exact double equality, so any rounding difference makes this false. Example: 10
    /// available, 3 superheater safety, 9 requested means process must equal exactly 7.
    /// </summary>
    public bool OrderedPrioritySatisfied =>
        DrumSafety.SafetyHasPriority &&
        SuperheaterSafety.SafetyHasPriority &&
        DeliveredProcessMassFlowKgPerSecond ==
        Math.Min(
            Input.RequestedProcessMassFlowKgPerSecond,
            Math.Max(
                0d,
                SuperheaterSafety.Input.AvailableWithdrawalMassFlowKgPerSecond -
                SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond));
}
