using System.Collections.Immutable;
using System.Text.Json;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

public sealed record ZonalConfigurationLoadResult(
    bool IsSuccess,
    ZonalPlantConfiguration? Configuration,
    ImmutableArray<ZonalConfigurationValidationError> Errors);

/// <summary>
/// Reads a zonal configuration document and accepts it only when the engine's validator finds no
/// error; a document that is not valid JSON for the configuration is one ConfigurationDocumentInvalid
/// error at the reader's path.
/// </summary>
public static class ZonalConfigurationLoader
{
    public static ZonalConfigurationLoadResult Load(string json)
    {
        ZonalPlantConfiguration? configuration;
        try
        {
            configuration = JsonSerializer.Deserialize<ZonalPlantConfiguration>(json);
        }
        catch (JsonException exception)
        {
            return new(false, null, [new(ZonalConfigurationErrorCode.ConfigurationDocumentInvalid, exception.Path ?? string.Empty, exception.Message)]);
        }

        var errors = ZonalConfigurationValidator.Validate(configuration);
        return new(errors.IsEmpty, errors.IsEmpty ? configuration : null, errors);
    }
}
