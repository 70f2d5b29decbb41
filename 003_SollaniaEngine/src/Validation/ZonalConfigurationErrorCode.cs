/*
 * Six configuration error codes, numbered from zero, running from a missing configuration to an
 * invalid combination.
 */
namespace Sollania.Engine.Validation;

public enum ZonalConfigurationErrorCode
{
    ConfigurationRequired,
    ConfigurationDocumentInvalid,
    ConfigurationFieldRequired,
    ConfigurationValueNonFinite,
    ConfigurationValueOutOfRange,
    ConfigurationCombinationInvalid,
}
