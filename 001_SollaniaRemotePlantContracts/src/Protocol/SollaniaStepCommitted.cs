using System.Text.Json.Serialization;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Records one atomic whole-unit state transition after the Unity side accepted and applied a return demand.
/// </summary>
public sealed record SollaniaStepCommitted : IRemotePlantMessage
{
    /// <summary>
    /// Gets the aggregate solids mass flow the Unity remote fired plant consumed for this transition.
    /// </summary>
    public required double DeliveredSolidsMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the outcome of the accepted feedwater return demand.
    /// </summary>
    public required FeedwaterReturnAcceptance NextReturnAcceptance { get; init; }

    /// <summary>
    /// Gets the accepted whole-condensate receipt for the prior return demand.
    /// </summary>
    public required CondensateReturnReceipt CondensateReturnReceipt { get; init; }

    /// <summary>
    /// Gets the session identifier that scopes this committed transition.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Gets the monotonically increasing remote step index.
    /// </summary>
    public required long StepIndex { get; init; }

    /// <summary>
    /// Gets the remote simulation time in seconds after this transition.
    /// </summary>
    public required double SimulationTimeSeconds { get; init; }

    /// <summary>
    /// Gets the macro-step duration in seconds used for this transition.
    /// </summary>
    public required double MacroStepSeconds { get; init; }

    /// <summary>
    /// Gets the remote life-cycle state after this transition.
    /// </summary>
    public required SollaniaLifecycleState LifecycleState { get; init; }

    /// <summary>
    /// Gets the drum-collected aggregate liquid mass flow supplied through the coupling boundary.
    /// </summary>
    public required double DeliveredWaterMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the aggregate dry-air mass flow supplied through the coupling boundary.
    /// </summary>
    public required double DeliveredDryAirMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the aggregate liquid source enthalpy in kilojoules per kilogram.
    /// </summary>
    public required double DeliveredWaterSpecificEnthalpyKjPerKg { get; init; }

    /// <summary>
    /// Gets the aggregate/source-reference dry-air enthalpy in kilojoules per kilogram.
    /// </summary>
    public required double DeliveredDryAirSpecificEnthalpyKjPerKg { get; init; }
}
