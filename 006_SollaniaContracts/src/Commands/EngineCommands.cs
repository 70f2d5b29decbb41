using System.Collections.Immutable;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Zonal;

namespace Sollania.Contracts.Commands;
/// <summary>
/// Requests one named setpoint update.
/// </summary>
public sealed record SetControllerSetpointCommand(
    EngineControllerSetpointId SetpointId,
    double Value) : EngineCommand;
/// <summary>
/// Identifies one actuator update in a transactional batch.
/// </summary>
public readonly record struct EngineActuatorValue(
    EngineActuatorId ActuatorId,
    double Value);

/// <summary>
/// Identifies one named control mode in a transactional batch.
/// </summary>
public readonly record struct EngineControlModeValue(
    EngineControlModeId ControlModeId,
    bool Enabled);

/// <summary>
/// Identifies one controller setpoint in a transactional batch.
/// </summary>
public readonly record struct EngineControllerSetpointValue(
    EngineControllerSetpointId SetpointId,
    double Value);

/// <summary>
/// Requests one transactional actuator batch.
/// </summary>
public sealed record SetActuatorsBatchCommand : EngineCommand
{
    public SetActuatorsBatchCommand(IEnumerable<EngineActuatorValue> values)
    {
        // A null sequence throws here instead of leaving Values as a default ImmutableArray, whose
        // enumeration would throw later.
        ArgumentNullException.ThrowIfNull(values);
        // ToImmutableArray enumerates the sequence once and keeps the caller's order, so later
        // changes to the source collection do not reach this command. An empty sequence gives an
        // empty batch, not a default array.
        Values = values.ToImmutableArray();
    }

    /// <summary>
    /// Gets the ordered actuator updates.
    /// </summary>
    public ImmutableArray<EngineActuatorValue> Values { get; }
}

/// <summary>
/// Requests one transactional control-mode batch.
/// </summary>
public sealed record SetControlModesBatchCommand : EngineCommand
{
    public SetControlModesBatchCommand(
        IEnumerable<EngineControlModeValue> modes,
        EngineControllerSetpointValue? setpoint = null)
    {
        ArgumentNullException.ThrowIfNull(modes);
        // Modes are copied in the given order. Duplicate mode ids are kept as they are, because
        // nothing here removes or merges them.
        Modes = modes.ToImmutableArray();
        // A null setpoint means the batch changes only modes. It is stored as passed, without any
        // check of its value.
        Setpoint = setpoint;
    }

    /// <summary>
    /// Gets the ordered mode updates.
    /// </summary>
    public ImmutableArray<EngineControlModeValue> Modes { get; }

    /// <summary>
    /// Gets the optional setpoint applied with the mode updates.
    /// </summary>
    public EngineControllerSetpointValue? Setpoint { get; }
}

/// <summary>
/// Requests replacement of the complete zonal plant configuration.
/// </summary>
public sealed record ReplaceZonalConfigurationCommand : EngineCommand
{
    public ReplaceZonalConfigurationCommand(ZonalPlantConfiguration configuration)
    {
        // The configuration is stored by reference, so it is not copied.
        ArgumentNullException.ThrowIfNull(configuration);
        Configuration = configuration;
    }

    /// <summary>
    /// Gets the replacement configuration.
    /// </summary>
    public ZonalPlantConfiguration Configuration { get; }
}

/// <summary>
/// Requests validation without activating the supplied configuration.
/// </summary>
public sealed record ValidateZonalConfigurationCommand : EngineCommand
{
    public ValidateZonalConfigurationCommand(ZonalPlantConfiguration configuration)
    {
        // Validation needs a configuration to check, so a null one throws like the replace command
        // does.
        ArgumentNullException.ThrowIfNull(configuration);
        Configuration = configuration;
    }

    /// <summary>
    /// Gets the configuration to validate.
    /// </summary>
    public ZonalPlantConfiguration Configuration { get; }
}
