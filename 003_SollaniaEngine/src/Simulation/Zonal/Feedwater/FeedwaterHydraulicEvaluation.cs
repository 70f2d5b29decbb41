/*
 * Records one feedwater pump hydraulic evaluation: the attempted flow and pressures, the accepted
 * flow with nullable pressures, enthalpies and residuals, the losses and the power terms. A result
 * class ties that evaluation, its input and the resulting pump state to an owner object and to the
 * exact state instance it started from. Callers can then check that a result still applies before
 * committing it.
 */
using Rca.Physical;
using Rca.Physical.If97;

namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// Hydraulic residual selected for one plant network-solver iteration.
/// Mass equality is enforced by the network-flow equation.
/// </summary>
internal sealed record FeedwaterHydraulicEvaluation
{
    public required FeedwaterFlowRegime Regime { get; init; }
    /// <summary>
    /// Limits is a flag set, and only three of its flags decide IsWithinDomain.
    /// </summary>
    public required FeedwaterPumpingLimit Limits { get; init; } public required double SourcePressureKpaAbsolute { get; init; }
    public required double DrumPressureUsedKpaAbsolute { get; init; }
    public required double AttemptedMassFlowKgPerSecond { get; init; }
    public required double AttemptedSuctionPressureKpaAbsolute { get; init; }
    public required double AttemptedPumpDifferentialPressureKpa { get; init; }
    /// <summary>
    /// The attempted values are always set, while the accepted pressures and residuals below are
    /// nullable.
    /// </summary>
    public required double MassFlowKgPerSecond { get; init; } public required double? SuctionPressureKpaAbsolute { get; init; }
    public required double? DischargePressureKpaAbsolute { get; init; } public required double? PumpDifferentialPressureKpa { get; init; }
    public required double? PressureMarginKpa { get; init; } public required double? HydraulicResidualKpa { get; init; }
    public required double? HeldBoundaryDifferentialKpa { get; init; }
    public required FeedwaterPressureLosses Losses { get; init; }
    public required double? SourceSpecificEnthalpyKjPerKg { get; init; } public required double? SuctionTemperatureKelvin { get; init; }
    public required double? DischargeSpecificEnthalpyKjPerKg { get; init; } public required double? DeliverySpecificEnthalpyKjPerKg { get; init; }
    public required double HydraulicPowerKw { get; init; } public required double ShaftPowerKw { get; init; }
    public required double ElectricalPowerKw { get; init; } public required double MotorLossPowerKw { get; init; }
    public required double ElevationPowerKw { get; init; } public required double? PumpEnergyResidualKw { get; init; }
    public required double? CircuitEnergyResidualKw { get; init; }
    /// <summary>
    /// This is true when none of the three invalidity flags is set, so other limit flags may be
    /// present while the evaluation stays in domain.
    /// </summary>
    public bool IsWithinDomain => (Limits & (FeedwaterPumpingLimit.InvalidLiquidSupply | FeedwaterPumpingLimit.OutsidePumpEnvelope
        | FeedwaterPumpingLimit.InvalidLiquidDelivery)) == 0;
    public bool HasMaterialFlow => MassFlowKgPerSecond > 0d;
    public double MassResidualKgPerSecond => 0d;
    /// <summary>
    /// This is the motor power balance: for example, 110 kW electrical minus 100 kW shaft minus 10
    /// kW loss gives 0.
    /// </summary>
    public double ElectricalEnergyResidualKw => ElectricalPowerKw - ShaftPowerKw - MotorLossPowerKw;
    public int SolverEvaluations => 1;
}

/// <summary>Owner-bound private result.</summary>
internal sealed class FeedwaterPumpingResult
{
    /// <summary>
    /// _before is kept only for the reference check in BelongsTo.
    /// </summary>
    private readonly object _owner; private readonly FeedwaterPumpState _before;
    internal FeedwaterPumpingResult(object owner, FeedwaterPumpState before, FeedwaterPumpState after, FeedwaterPumpingInput input,
        FeedwaterHydraulicEvaluation hydraulics)
        => (_owner, _before, StateAfter, Input, Hydraulics) = (owner, before, after, input, hydraulics);
    public FeedwaterPumpState StateAfter { get; }
    public FeedwaterPumpingInput Input { get; }
    public FeedwaterHydraulicEvaluation Hydraulics { get; }
    public bool PressureSufficient => StateAfter.PressureSufficient;
    /// <summary>
    /// Zero speed wins over the command, so a disabled pump at rest reads Off, not
    /// Stopping; any nonzero speed without the enable command is Stopping, even at full
    /// speed.
    /// </summary>
    public FeedwaterPumpOperatingState OperatingState => StateAfter.NormalizedSpeed == 0d ? FeedwaterPumpOperatingState.Off
        : !Input.EnabledCommand ? FeedwaterPumpOperatingState.Stopping
        : StateAfter.NormalizedSpeed == 1d ? FeedwaterPumpOperatingState.Running
        : FeedwaterPumpOperatingState.Starting;
    /// <summary>
    /// Both checks compare references, so a state object with equal values but a new instance fails
    /// and marks this result stale.
    /// </summary>
    internal bool BelongsTo(object owner, FeedwaterPumpState current) => owner == _owner && ReferenceEquals(current, _before);
}
