/*
 * Identifies which zonal energy boundary applies. There are two choices, both serialized to JSON
 * by name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

[JsonConverter(typeof(JsonStringEnumConverter<ZonalEnergyBoundaryId>))]
public enum ZonalEnergyBoundaryId
{

    FuelChemicalToWorkingFluidHeatTransfer,

    FuelAirAndFanToWorkingFluidHeatTransfer,
}
