/*
 * Immutable record holding one flue-gas reading: dry oxygen and carbon dioxide mole fractions,
 * oxygen trim state, and gas flow on mass, actual-volume and normal-volume bases. Members marked
 * required must be set in the object initializer, while the rest fall back to defaults.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record FlueGasMeasurementSnapshot
{
    /// <summary>
    /// Falls back to the StackNodeIds.StackTop constant rather than null when an initializer omits
    /// it.
    /// </summary>
    public string MeasurementPortId { get; init; } = StackNodeIds.StackTop;

    /// <summary>
    /// Not required, so an omitted pressure reads as 0 instead of failing construction.
    /// </summary>
    public double ActualPressureKpaAbsolute { get; init; }

    /// <summary>
    /// Null when no temperature is supplied; it is the only nullable member, with no numeric
    /// fallback.
    /// </summary>
    public double? MaterialTemperatureKelvin { get; init; }

    public bool MaterialFlowAvailable { get; init; }

    public required double RawOxygenDryMoleFraction { get; init; }

    public required double RawCarbonDioxideDryMoleFraction { get; init; }

    public required double MeasuredOxygenDryMoleFraction { get; init; }

    public required double OxygenSetpointFraction { get; init; }

    public required double OxygenTrimOutput { get; init; }

    public required bool OxygenTrimEnabled { get; init; }

    public required bool CoupledAirTrimAuthority { get; init; }

    public required double WetGasMassFlowKgPerSecond { get; init; }

    public required double DryGasMassFlowKgPerSecond { get; init; }

    public required double ActualWetVolumeFlowCubicMetresPerSecond { get; init; }

    public required double NormalWetVolumeFlowCubicMetresPerSecond { get; init; }

    public required double NormalDryVolumeFlowCubicMetresPerSecond { get; init; }
}

public static class StackNodeIds
{
    public const string StackTop = "ST-TOP";
}
