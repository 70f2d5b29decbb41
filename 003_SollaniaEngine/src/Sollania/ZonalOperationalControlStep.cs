namespace Sollania;

/// <summary>
/// Inputs used by the split operational controller.
/// </summary>
public readonly record struct ZonalOperationalInputs()
{
    /// <summary>
    /// Gets the controller step duration in seconds.
    /// </summary>
    public required double StepSeconds { get; init; }

    /// <summary>
    /// Gets the base-zone upstream fuel-flow ceiling for this step.
    /// </summary>
    public double BaseFuelAirLimitKgPerSecond { get; init; } = double.PositiveInfinity;

    /// <summary>
    /// Gets the assist-zone upstream fuel-flow ceiling for this step.
    /// </summary>
    public double AssistFuelAirLimitKgPerSecond { get; init; } = double.PositiveInfinity;

    /// <summary>
    /// Gets the nominal base-zone total fuel command.
    /// </summary>
    public required double BaseFuelCommandKgPerSecond { get; init; }

    /// <summary>
    /// Gets the nominal assist-zone total fuel command.
    /// </summary>
    public required double AssistFuelCommandKgPerSecond { get; init; }

    /// <summary>
    /// Gets the operator/sequence feedwater command.
    /// </summary>
    public required double WaterFeedCommandKgPerSecond { get; init; }

    /// <summary>
    /// Gets the operator/sequence surface-blowdown command.
    /// </summary>
    public required double WaterPurgeCommandKgPerSecond { get; init; }

    /// <summary>
    /// Gets the selected base-zone maximum fuel flow.
    /// </summary>
    public required double MaximumBaseFuelFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the selected assist-zone maximum fuel flow.
    /// </summary>
    public required double MaximumAssistFuelFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the base-zone minimum stable firing fraction.
    /// </summary>
    public required double BaseFuelMinimumStableFlowFraction { get; init; }

    /// <summary>
    /// Gets the assist-zone minimum stable firing fraction.
    /// </summary>
    public required double AssistFuelMinimumStableFlowFraction { get; init; }

    /// <summary>
    /// Gets the selected feedwater-pump maximum.
    /// </summary>
    public required double MaximumWaterFeedFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the selected surface-blowdown maximum.
    /// </summary>
    public required double MaximumWaterPurgeFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the mandatory water-level input from component level-control views.
    /// </summary>
    public required double WaterLevelIndicatedMetres { get; init; }

    /// <summary>
    /// Gets the upper level limit.
    /// </summary>
    public required double WaterLevelMaximumMetres { get; init; }

    /// <summary>
    /// Gets the ramp time constant applied to pressure setpoint changes.
    /// </summary>
    public required double PressureSetpointTrackingTimeConstantSeconds { get; init; }

    /// <summary>
    /// Gets the hard pressure-protection ceiling.
    /// </summary>
    public required double MaximumPressureBarAbsolute { get; init; }

    /// <summary>
    /// Gets a value indicating whether the water loop is closed.
    /// </summary>
    public required bool WaterPidEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether pressure PI is closed.
    /// </summary>
    public required bool PressurePidEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether TDS PI is closed.
    /// </summary>
    public required bool TdsPidEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether the safety valve is forced open.
    /// </summary>
    public required bool SafetyValveOpenForced { get; init; }
}

/// <summary>
/// Physical command effects from one split operational-control scan.
/// </summary>
public readonly record struct ZonalOperationalResult
{
    /// <summary>
    /// Gets the unlimited base-zone PI request.
    /// </summary>
    public double BaseFuelRequestedKgPerSecond { get; init; }

    /// <summary>
    /// Gets the unlimited assist-zone PI request.
    /// </summary>
    public double AssistFuelRequestedKgPerSecond { get; init; }

    /// <summary>
    /// Gets the base-zone request after zone capacity and air limits.
    /// </summary>
    public double BaseFuelLimitedKgPerSecond { get; init; }

    /// <summary>
    /// Gets the assist-zone request after zone capacity and air limits.
    /// </summary>
    public double AssistFuelLimitedKgPerSecond { get; init; }

    /// <summary>
    /// Gets the final base-zone fuel mass-flow command.
    /// </summary>
    public required double BaseFuelMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the final assist-zone fuel mass-flow command.
    /// </summary>
    public required double AssistFuelMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the final feedwater mass-flow command.
    /// </summary>
    public required double FeedwaterMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets the final surface-blowdown mass-flow command.
    /// </summary>
    public required double BlowdownMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Gets diagnostic effect levels to be translated by an explicit plant scheduler.
    /// </summary>
    public required OperationalControlEffects Effects { get; init; }
}
