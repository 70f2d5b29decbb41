namespace Sollania.Engine.Validation;

/// <summary>
/// One configuration finding. Path is the dotted member path, empty for the configuration itself.
/// </summary>
public readonly record struct ZonalConfigurationValidationError(
    ZonalConfigurationErrorCode Code,
    string Path,
    string Message);
