/*
 * Immutable snapshots of a feedwater source for one step: the mixed stream's pressure,
 * temperature, enthalpy, solids and total mass flow, optional return and makeup details, and two
 * tank inventories.
 */
namespace Sollania.Contracts.Zonal;

public sealed record FeedwaterSourceSnapshot
{
    public FeedwaterSourceKind Kind { get; init; }

    public double StepSeconds { get; init; }

    public double SupplyPressureKpaAbsolute { get; init; }

    public double MixtureTemperatureKelvin { get; init; }

    public double MixtureSpecificEnthalpyKjPerKg { get; init; }

    public double MixtureSolidsPpm { get; init; }

    /// <summary>
    /// These nullable values can be left unset, so readers must handle null.
    /// </summary>
    public double? ReturnTemperatureKelvin { get; init; }

    public double? MakeupTemperatureKelvin { get; init; }

    public double? ReturnMassFraction { get; init; }

    public double? ReturnSolidsPpm { get; init; }

    public double? MakeupSolidsPpm { get; init; }

    public double? SuctionPressureKpaAbsolute { get; init; }

    public double? EconomizerInletTemperatureKelvin { get; init; }

    public double TotalMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Defaults to an all-zero inventory rather than null, so reading it works even when never set.
    /// </summary>
    public FeedwaterTankInventorySnapshot LocalReturn { get; init; } = new(0d, 0d, 0d);

    public FeedwaterTankInventorySnapshot LocalMakeup { get; init; } = new(0d, 0d, 0d);
}

/// <summary>
/// Positional record, so two inventories are equal when their mass, enthalpy and solids match.
/// </summary>
public sealed record FeedwaterTankInventorySnapshot(
    double MassKg,
    double EnthalpyKj,
    double SolidsKg);
