namespace Sollania.Contracts.Zonal;

/// <summary>
/// Solved plant-wide main steam header state, bulk properties, and factory-line law diagnostics.
/// </summary>
public sealed record ProcessHeaderFactorySnapshot
{
    /// <summary>Requested manual valve opening.</summary>
    public required double RequestedValveOpening { get; init; }

    /// <summary>Effective valve opening.</summary>
    public required double EffectiveValveOpening { get; init; }

    /// <summary>Valve capacity mass flow in kg/s.</summary>
    public required double ValveCapacityMassFlowKgPerSecond { get; init; }

    /// <summary>Main-header inlet mass flow in kg/s.</summary>
    public required double HeaderInletMassFlowKgPerSecond { get; init; }

    /// <summary>Solved header pressure in kPa absolute.</summary>
    public required double HeaderPressureKpaAbsolute { get; init; }

    /// <summary>Solved header temperature in Kelvin.</summary>
    public required double HeaderTemperatureKelvin { get; init; }

    /// <summary>
    /// Dry-air plus water-vapour bulk gas temperature in Kelvin.
    /// </summary>
    public double HeaderGasMixtureTemperatureKelvin { get; init; }

    /// <summary>
    /// Steam quality fraction, when available.
    /// </summary>
    public required double? HeaderVaporQualityFraction { get; init; }

    /// <summary>Use-boundary pressure in kPa absolute.</summary>
    public required double FactoryBoundaryPressureKpaAbsolute { get; init; }

    /// <summary>Solved pressure drop from header to factory boundary in kPa.</summary>
    public required double FactoryLinePressureDropKpa { get; init; }

    /// <summary>
    /// Total header mass in kg.
    /// </summary>
    public required double HeaderMassKg { get; init; }

    /// <summary>Stored internal energy of the header in kJ.</summary>
    public required double HeaderStoredInternalEnergyKj { get; init; }

    /// <summary>
    /// Dry-air mass held in the header in kg.
    /// </summary>
    public double HeaderDryAirMassKg { get; init; }

    /// <summary>Internal energy contributed by the dry-air mass in kJ.</summary>
    public double HeaderDryAirStoredInternalEnergyKj { get; init; }

    /// <summary>Water vapour mass in the header in kg.</summary>
    public double HeaderWaterVaporMassKg { get; init; }

    /// <summary>Condensed liquid water mass in the header in kg.</summary>
    public double HeaderCondensedWaterMassKg { get; init; }

    /// <summary>Water vapour partial pressure in kPa absolute.</summary>
    public double HeaderWaterPartialPressureKpaAbsolute { get; init; }

    /// <summary>Header mass balance residual in kg/s.</summary>
    public required double HeaderMassBalanceResidualKgPerSecond { get; init; }

    /// <summary>Header energy balance residual in kW.</summary>
    public required double HeaderEnergyBalanceResidualKw { get; init; }

    /// <summary>Dry-air mass balance residual in kg/s.</summary>
    public double HeaderDryAirMassBalanceResidualKgPerSecond { get; init; }

    /// <summary>Total mixture energy balance residual in kW.</summary>
    public double HeaderTotalEnergyBalanceResidualKw { get; init; }

    /// <summary>
    /// Factory line law residual in kPa.
    /// </summary>
    public required double FactoryLineLawResidualKpa { get; init; }

    /// <summary>Total factory service mass flow in kg/s.</summary>
    public required double FactoryMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Water portion of the factory service flow in kg/s.
    /// </summary>
    public double FactoryWaterMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Dry-air portion of the factory service flow in kg/s.
    /// </summary>
    public double FactoryDryAirMassFlowKgPerSecond { get; init; }

    /// <summary>Specific enthalpy of the water delivered to the factory in kJ/kg.</summary>
    public double FactoryWaterSpecificEnthalpyKjPerKg { get; init; }

    /// <summary>Specific enthalpy of the dry air delivered to the factory in kJ/kg.</summary>
    public double FactoryDryAirSpecificEnthalpyKjPerKg { get; init; }
}

/// <summary>
/// Solved boiler drum level values and deviation status.
/// </summary>
public sealed record DrumLevelDynamicsSnapshot
{
    /// <summary>True drum level in metres.</summary>
    public required double TrueLevelMetres { get; init; }

    /// <summary>False drum level in metres.</summary>
    public required double FalseLevelMetres { get; init; }

    /// <summary>Indicated drum level in metres.</summary>
    public required double IndicatedLevelMetres { get; init; }

    /// <summary>Flashing deviation high status.</summary>
    public required bool FlashingDeviationHigh { get; init; }
}
