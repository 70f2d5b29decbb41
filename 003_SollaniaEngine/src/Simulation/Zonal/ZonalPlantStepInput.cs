using Sollania.Engine.Simulation.Zonal.Feedwater;

namespace Sollania.Engine.Simulation.Zonal;

/// <summary>
/// Every required member must be set in the object initializer or the code will not compile. The
/// optional members keep their defaults: false, 0 or null.
/// </summary>
public sealed record ZonalPlantStepInput
{
    /// <summary>Baz yakit debisi (Q_b): normalize haritada kütle debisi kg/sn birimi olarak tasinir.</summary>
    public required double BaseFuelMassFlowKgPerSecond { get; init; }
    /// <summary>Destek yakit debisi (Q_D): normalize haritada kütle debisi kg/sn birimi olarak tasinir.</summary>
    public required double AssistFuelMassFlowKgPerSecond { get; init; }
    /// <summary>Baz yakıt fazla hava oranı (λ_b): tipli kontrat alanı boyutsuz ratio birimindedir.</summary>
    public required double BaseFuelExcessAirRatio { get; init; }
    /// <summary>Destek yakıt fazla hava oranı (λ_d): tipli kontrat alanı boyutsuz ratio birimindedir.</summary>
    public required double AssistFuelExcessAirRatio { get; init; }
    /// <summary>Baz yakit neminin kütle yüzdesi (φ_b).</summary>
    public double? BaseFuelMoistureMassFraction { get; init; }
    /// <summary>Destek yakit neminin kütle yüzdesi (φ_D).</summary>
    public double? AssistFuelMoistureMassFraction { get; init; }
    /// <summary>
    /// Left unset, this is 0. Nothing in this type checks its range.
    /// </summary>
    public double ProcessValveOpening { get; init; }
    public bool SafetyValveManualOverride { get; init; }
    public bool SuperheaterSafetyValveManualOverride { get; init; }

    public bool AirGasAutomaticEnabled { get; init; }
    public bool OxygenTrimEnabled { get; init; }
    public required FeedwaterSupplyDemand WaterSupply { get; init; }
    /// <summary>
    /// Null when no tank boundary is given. UseFiniteFeedwaterTank is a separate flag and is not
    /// derived from this value.
    /// </summary>
    public FeedwaterTankBoundary? TankBoundary { get; init; }
    public bool UseFiniteFeedwaterTank { get; init; }
    public required double RequestedBlowdownMassFlowKgPerSecond { get; init; }
    public required double CombustionAirInletTemperatureKelvin { get; init; }
    public required double FactoryBoundaryPressureKpaAbsolute { get; init; }
}

/// <summary>
/// The default value of this struct has both ratios at zero.
/// </summary>
public readonly record struct BurnerExcessAirRatios(
    double BaseFuel,
    double AssistFuel);
