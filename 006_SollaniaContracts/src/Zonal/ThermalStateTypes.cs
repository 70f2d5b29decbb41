/*
 * Immutable snapshot records for thermal state: gas and steam streams, a thermal node, and
 * fractions of a power balance. A stream's temperature counts as observable only when its mass
 * flow is strictly positive. The hot-gas record derives this from its own fields, while the steam
 * record stores both values and offers static helpers to compute them before construction. The
 * fractions record divides each balance term by input power, or leaves every fraction null when
 * input power is below the balance's minimum reference power.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record HotGasStreamSnapshot
{
    /// <summary>
    /// Only strictly positive flow counts, so zero or negative mass flow means no material flow.
    /// </summary>
    public bool HasMaterialFlow => MassFlowKgPerSecond > 0d;

    /// <summary>
    /// Null without flow, so a stagnant stream's stored temperature is never reported; for example,
    /// a flow of 0 at 900 K gives null.
    /// </summary>
    public double? ObservableTemperatureKelvin => HasMaterialFlow ? TemperatureKelvin : null;

    public required double MassFlowKgPerSecond { get; init; }

    public required double TemperatureKelvin { get; init; }

    public required double SpecificEnthalpyKjPerKg { get; init; }

    public required double EnthalpyFlowKw { get; init; }

    public required double HeatCapacityRateKwPerKelvin { get; init; }

    public required GasCompositionSnapshot Composition { get; init; }
}

public sealed record ThermalNodeSnapshot
{
    public required ThermalNodeId NodeId { get; init; }

    public required double TemperatureKelvin { get; init; }

    public required double StoredEnergyKj { get; init; }

    public required double StorageRateKw { get; init; }
}

public sealed record SteamStreamSnapshot
{
    public required double MassFlowKgPerSecond { get; init; }

    /// <summary>
    /// This value is stored rather than derived, so it matches MassFlowKgPerSecond only when it is
    /// built with IsMaterialFlowObservable.
    /// </summary>
    public required bool HasMaterialFlow { get; init; }

    public required double PressureKpaAbsolute { get; init; }

    public required double TemperatureKelvin { get; init; }

    /// <summary>
    /// ProjectObservableTemperatureKelvin yields this value, returning null at zero flow.
    /// </summary>
    public required double? ObservableTemperatureKelvin { get; init; }

    public required double SpecificEnthalpyKjPerKg { get; init; }

    public required double? VaporQualityFraction { get; init; }

    public static bool IsMaterialFlowObservable(double massFlowKgPerSecond) => massFlowKgPerSecond > 0;

    public static double? ProjectObservableTemperatureKelvin(
        double massFlowKgPerSecond,
        double temperatureKelvin)
    {
        return IsMaterialFlowObservable(massFlowKgPerSecond) ? temperatureKelvin : null;
    }
}

public sealed record ThermalComparableFractionsSnapshot
{
    public required bool IsAvailable { get; init; }

    public required double? UsefulHeatFraction { get; init; }

    public required double? LossFraction { get; init; }

    public required double? EnvironmentHeatGainFraction { get; init; }

    public required double? EnvironmentNetFraction { get; init; }

    public required double? StorageFraction { get; init; }

    public required double? PassThroughFraction { get; init; }

    public static ThermalComparableFractionsSnapshot FromBalance(
        ThermalPowerBalance balance)
    {
        // Below the reference, no fractions are computed; for example, 0.5 kW input against a 1 kW
        // minimum gives an unavailable snapshot with all fractions null.
        if (balance.InputPowerKw < balance.MinimumReferencePowerKw)
        {
            return new ThermalComparableFractionsSnapshot
            {
                IsAvailable = false,
                UsefulHeatFraction = null,
                LossFraction = null,
                EnvironmentHeatGainFraction = null,
                EnvironmentNetFraction = null,
                StorageFraction = null,
                PassThroughFraction = null,
            };
        }

        // Each fraction is its term divided by input power; for example, 40 kW of useful heat from
        // 100 kW of input gives 0.4.
        return new ThermalComparableFractionsSnapshot
        {
            IsAvailable = true,
            UsefulHeatFraction = balance.UsefulHeatToSteamKw / balance.InputPowerKw,
            LossFraction = balance.EnvironmentLossKw / balance.InputPowerKw,
            EnvironmentHeatGainFraction =
                balance.EnvironmentHeatGainKw / balance.InputPowerKw,
            EnvironmentNetFraction = balance.EnvironmentNetPowerKw / balance.InputPowerKw,
            StorageFraction = balance.StorageRateKw / balance.InputPowerKw,
            PassThroughFraction = balance.DownstreamPowerKw / balance.InputPowerKw,
        };
    }
}
