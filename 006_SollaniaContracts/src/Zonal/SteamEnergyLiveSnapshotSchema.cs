/*
 * Identifiers for steam energy live snapshots: the property reference used and the named streams
 * reported. Both serialize as member names, so renaming a member changes the JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

[JsonConverter(typeof(JsonStringEnumConverter<SteamEnergyReferenceId>))]
public enum SteamEnergyReferenceId
{
    IapwsIf97NativeV1,
}

[JsonConverter(typeof(JsonStringEnumConverter<SteamEnergyStreamId>))]
public enum SteamEnergyStreamId
{
    RawFeedwater,
    AppliedFeedwater,
    WetSteamWithdrawal,
    SeparatorSteamOut,
    SeparatedLiquidReturn,
    PrimarySuperheaterIn,
    PrimarySuperheaterOut,
    AttemperatorOut,
    FinalSuperheaterOut,
    HeaderIn,
    FactoryOut,
    DrumSafetyOut,
    SuperheaterSafetyOut,
    BlowdownOut,
    SprayWater,
}
