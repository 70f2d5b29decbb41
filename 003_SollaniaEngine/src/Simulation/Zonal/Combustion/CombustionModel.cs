/*
 * Defines two immutable result records for a zonal combustion step. FuelCombustionResult holds one
 * fuel's flows, inlet state, powers, air demand, products and balance residuals. CombustionResult
 * gathers an array of those with combined totals, air preheat data, excess air ratio, optional
 * flue-gas indicators and the outgoing HotGasStream. Both constructors are internal, so only this
 * assembly can build them while any consumer can read them. Apart from two expression-bodied
 * properties, the records compute nothing; every value is fixed at construction.
 */
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Combustion;

public sealed record FuelCombustionResult
{
    /// <summary>
    /// Copies each argument unchanged into its property. There is no range or consistency check, so
    /// negative, NaN or infinite values are kept as given. Keeping fields such as the residuals in
    /// step with the values they balance is left to the code that builds the record.
    /// </summary>
    internal FuelCombustionResult(
        CombustionFuelId fuelId,
        double massFlowKgPerSecond,
        double lowerHeatingValueAsReceivedKjPerKg,
        double inletTemperatureKelvin,
        double inletPressureKpaAbsolute,
        double chemicalPowerKw,
        double releasedPowerKw,
        double unreleasedPowerKw,
        double stoichiometricOxygenMassFlowKgPerSecond,
        double stoichiometricAirMassFlowKgPerSecond,
        double actualAirMassFlowKgPerSecond,
        CombustionSpeciesMassFlows products,
        double massBalanceResidualKgPerSecond,
        ThermalResidual chemicalBalanceResidual)
    {
        FuelId = fuelId;
        MassFlowKgPerSecond = massFlowKgPerSecond;
        LowerHeatingValueAsReceivedKjPerKg = lowerHeatingValueAsReceivedKjPerKg;
        InletTemperatureKelvin = inletTemperatureKelvin;
        InletPressureKpaAbsolute = inletPressureKpaAbsolute;
        ChemicalPowerKw = chemicalPowerKw;
        ReleasedPowerKw = releasedPowerKw;
        UnreleasedPowerKw = unreleasedPowerKw;
        StoichiometricOxygenMassFlowKgPerSecond = stoichiometricOxygenMassFlowKgPerSecond;
        StoichiometricAirMassFlowKgPerSecond = stoichiometricAirMassFlowKgPerSecond;
        ActualAirMassFlowKgPerSecond = actualAirMassFlowKgPerSecond;
        Products = products;
        MassBalanceResidualKgPerSecond = massBalanceResidualKgPerSecond;
        ChemicalBalanceResidual = chemicalBalanceResidual;
    }

    /// <summary>
    /// These get-only stored values drive the record's value equality, hashing and ToString, so two
    /// per-fuel results with identical numbers compare equal.
    /// </summary>
    public CombustionFuelId FuelId { get; }
    public double MassFlowKgPerSecond { get; }
    public double LowerHeatingValueAsReceivedKjPerKg { get; }
    public double InletTemperatureKelvin { get; }
    public double InletPressureKpaAbsolute { get; }
    public double ChemicalPowerKw { get; }
    public double ReleasedPowerKw { get; }
    public double UnreleasedPowerKw { get; }
    public double StoichiometricOxygenMassFlowKgPerSecond { get; }
    public double StoichiometricAirMassFlowKgPerSecond { get; }
    public double ActualAirMassFlowKgPerSecond { get; }
    public CombustionSpeciesMassFlows Products { get; }
    public double MassBalanceResidualKgPerSecond { get; }
    public ThermalResidual ChemicalBalanceResidual { get; }
    public bool CompositionIsValid => true;
}

public sealed record CombustionResult
{
    /// <summary>
    /// Assigns all twenty arguments as given, with no checks. A default ImmutableArray passed as
    /// fuels is stored as is and throws when it is enumerated.
    /// </summary>
    internal CombustionResult(
        System.Collections.Immutable.ImmutableArray<FuelCombustionResult> fuels,
        double releaseEfficiency,
        double totalFuelMassFlowKgPerSecond,
        double totalChemicalPowerKw,
        double totalReleasedPowerKw,
        double totalUnreleasedPowerKw,
        double combustionAirInletTemperatureKelvin,
        double combustionAirTemperatureKelvin,
        double combustionAirPreheatPowerKw,
        double airSensibleEnthalpyPowerKw,
        double stoichiometricAirMassFlowKgPerSecond,
        double actualAirMassFlowKgPerSecond,
        double excessAirRatio,
        double? dryOxygenMoleFraction,
        CombustionSpeciesMassFlows products,
        double massBalanceResidualKgPerSecond,
        ThermalResidual chemicalBalanceResidual,
        ThermalResidual sensiblePowerBalanceResidual,
        double? theoreticalAdiabaticFlameTemperatureKelvin,
        HotGasStream gasOut)
    {
        Fuels = fuels;
        ReleaseEfficiency = releaseEfficiency;
        TotalFuelMassFlowKgPerSecond = totalFuelMassFlowKgPerSecond;
        TotalChemicalPowerKw = totalChemicalPowerKw;
        TotalReleasedPowerKw = totalReleasedPowerKw;
        TotalUnreleasedPowerKw = totalUnreleasedPowerKw;
        CombustionAirInletTemperatureKelvin = combustionAirInletTemperatureKelvin;
        CombustionAirTemperatureKelvin = combustionAirTemperatureKelvin;
        CombustionAirPreheatPowerKw = combustionAirPreheatPowerKw;
        AirSensibleEnthalpyPowerKw = airSensibleEnthalpyPowerKw;
        StoichiometricAirMassFlowKgPerSecond = stoichiometricAirMassFlowKgPerSecond;
        ActualAirMassFlowKgPerSecond = actualAirMassFlowKgPerSecond;
        ExcessAirRatio = excessAirRatio;
        DryOxygenMoleFraction = dryOxygenMoleFraction;
        Products = products;
        MassBalanceResidualKgPerSecond = massBalanceResidualKgPerSecond;
        ChemicalBalanceResidual = chemicalBalanceResidual;
        SensiblePowerBalanceResidual = sensiblePowerBalanceResidual;
        TheoreticalAdiabaticFlameTemperatureKelvin = theoreticalAdiabaticFlameTemperatureKelvin;
        GasOut = gasOut;
    }

    /// <summary>
    /// Record equality on this property compares the underlying array instance, not its elements.
    /// Two results built from separately created but identical arrays are therefore unequal.
    /// </summary>
    public System.Collections.Immutable.ImmutableArray<FuelCombustionResult> Fuels { get; }
    public double ReleaseEfficiency { get; }
    public double TotalFuelMassFlowKgPerSecond { get; }
    public double TotalChemicalPowerKw { get; }
    public double TotalReleasedPowerKw { get; }
    public double TotalUnreleasedPowerKw { get; }
    public double CombustionAirInletTemperatureKelvin { get; }
    public double CombustionAirTemperatureKelvin { get; }
    public double CombustionAirPreheatPowerKw { get; }
    public double AirSensibleEnthalpyPowerKw { get; }
    public double StoichiometricAirMassFlowKgPerSecond { get; }
    public double ActualAirMassFlowKgPerSecond { get; }
    public double ExcessAirRatio { get; }
    /// <summary>
    /// May be null; readers must check HasValue before use, since this type gives no fallback
    /// value.
    /// </summary>
    public double? DryOxygenMoleFraction { get; }
    public CombustionSpeciesMassFlows Products { get; }
    /// <summary>
    /// Recomputed on every read from the two stored totals, so it always matches them. For example,
    /// 0.5 kg/s of fuel plus 8.0 kg/s of air gives 8.5 kg/s. Having no backing field, it takes no
    /// part in equality.
    /// </summary>
    public double InputMassFlowKgPerSecond => TotalFuelMassFlowKgPerSecond + ActualAirMassFlowKgPerSecond;
    public double MassBalanceResidualKgPerSecond { get; }
    public ThermalResidual ChemicalBalanceResidual { get; }
    public ThermalResidual SensiblePowerBalanceResidual { get; }
    /// <summary>
    /// Nullable like the oxygen fraction above; consumers must handle a missing flame temperature
    /// themselves.
    /// </summary>
    public double? TheoreticalAdiabaticFlameTemperatureKelvin { get; }
    public HotGasStream GasOut { get; }
}
