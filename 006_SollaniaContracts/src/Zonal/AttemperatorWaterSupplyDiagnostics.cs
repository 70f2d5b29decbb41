/*
 * Declares the attemperator spray-water source, the feedwater source kind, and a combinable set of
 * supply restrictions that serializes to JSON as names.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

public enum AttemperatorWaterSupplySource
{
    FeedwaterPumpDischarge,
    DrumSteamCondenser,
}

public enum FeedwaterSourceKind
{
    FiniteTank,
    LocalConfigured,
}

/// <summary>
/// Each member is a single bit, and restrictions combine with OR. Combinations serialize as
/// comma-separated names, and bit 10 has no member.
/// </summary>
[Flags]
[JsonConverter(typeof(JsonStringEnumConverter<AttemperatorWaterSupplyRestriction>))]
public enum AttemperatorWaterSupplyRestriction
{
    None = 0,
    Disabled = 1 << 0,
    ValveClosed = 1 << 1,
    NoMainSteam = 1 << 2,
    NoDemand = 1 << 3,
    NoCoolingFlow = 1 << 4,
    InsufficientDrumSteam = 1 << 5,
    CondenserCapacity = 1 << 6,
    CondensatePressurizationUnavailable = 1 << 7,
    NozzlePressure = 1 << 8,
    CondensateNotLiquid = 1 << 9,
    MaximumFlow = 1 << 11,
    InvalidThermodynamicState = 1 << 12,
    HydraulicCapacity = 1 << 13,
    MixingCapacity = 1 << 14,
    NozzleOpeningBelowMinimum = 1 << 15,
    NoCoolingApproach = 1 << 16,
}
