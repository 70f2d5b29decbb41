using Sollania.Contracts.Zonal;

namespace Sollania;

/// <summary>One editable configuration leaf as the editor grid shows it.</summary>
public sealed class ZonalConfigurationEditorField
{
    public required string Path { get; init; }
    public required string Section { get; init; }
    public required string Name { get; init; }
    public required string ValueText { get; init; }
    public required string UnitText { get; init; }
    public required string MutabilityText { get; init; }
    public required string ExpectedRangeText { get; init; }
    public required string Description { get; init; }
    public required Type ValueType { get; init; }
    public required ZonalConfigurationPresentationKind PresentationKind { get; init; }
}

/// <summary>A rebuilt candidate configuration, or the errors that kept it from being built.</summary>
public sealed class ZonalConfigurationEditResult
{
    public required ZonalPlantConfiguration? Configuration { get; init; }
    public required IReadOnlyList<string> Errors { get; init; }
    public bool IsSuccess => Configuration is not null && Errors.Count == 0;
}

/// <summary>The host's answer to a validate or apply request from the editor.</summary>
public sealed class ZonalConfigurationEditorOperationResult
{
    public required bool Success { get; init; }
    public required string Message { get; init; }
    public long ConfigurationRevision { get; init; }
    public bool ConfigurationWasApplied { get; init; }
}
