/*
 * Holds the immutable settings for a boiler's air and flue-gas path: two fan definitions, a set of
 * flow resistances, four control loops and scalar setpoints. Every property is required and
 * init-only, so an instance can only be built complete and cannot be changed afterwards. The
 * resistances are declared from air intake, through the furnace and heat-exchange sections, out to
 * the stack.
 */
namespace Sollania.Contracts.Zonal;

public sealed record ZonalAirGasConfiguration
{
    /// <summary>
    /// The same source text is attached to every attributed field in this record, so changing it
    /// relabels all five at once.
    /// </summary>
    private const string Source =
        "Assumed aerodynamic/control data; 2026-09-18; not plant calibration. See RED_AIRE_GASES_L4_RESULTADOS.md.";

    /// <summary>
    /// Bounds 0.1 and 1 on a fraction keep the startup pressure between a tenth and the whole;
    /// being ResetRequired, a change needs a reset to apply.
    /// </summary>
    [ZonalConfigurationField(
        Sollania.Contracts.Thermal.ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired, 0.1, 1, Source)]
    public required double StartupPressureFraction { get; init; }

    public required ZonalAirGasFanConfiguration ForcedDraft { get; init; }
    public required ZonalAirGasFanConfiguration InducedDraft { get; init; }
    public required ZonalAirGasResistanceConfiguration Intake { get; init; }
    /// <summary>
    /// Separate from the ForcedDraft fan settings above: this is the fan's own entry among the
    /// resistances, and InducedDraftFan below mirrors it.
    /// </summary>
    public required ZonalAirGasResistanceConfiguration ForcedDraftFan { get; init; }
    public required ZonalAirGasResistanceConfiguration CommonDuct { get; init; }
    public required ZonalAirGasResistanceConfiguration AirPreheaterAir { get; init; }
    public required ZonalAirGasResistanceConfiguration BagasseDamper { get; init; }
    public required ZonalAirGasResistanceConfiguration GrateAndBed { get; init; }
    public required ZonalAirGasResistanceConfiguration GasDamper { get; init; }
    public required ZonalAirGasResistanceConfiguration GasBurnerHead { get; init; }
    public required ZonalAirGasResistanceConfiguration FinalSuperheater { get; init; }
    public required ZonalAirGasResistanceConfiguration PrimarySuperheater { get; init; }
    public required ZonalAirGasResistanceConfiguration Evaporator { get; init; }
    public required ZonalAirGasResistanceConfiguration Economizer { get; init; }
    public required ZonalAirGasResistanceConfiguration AirPreheaterGas { get; init; }
    public required ZonalAirGasResistanceConfiguration InducedDraftDuct { get; init; }
    public required ZonalAirGasResistanceConfiguration InducedDraftFan { get; init; }
    public required ZonalAirGasResistanceConfiguration DischargeDuct { get; init; }
    public required ZonalAirGasResistanceConfiguration Stack { get; init; }
    public required ZonalAirGasLoopConfiguration CollectorPressureLoop { get; init; }
    public required ZonalAirGasLoopConfiguration FurnaceDraftLoop { get; init; }
    public required ZonalAirGasLoopConfiguration BagasseFlowLoop { get; init; }
    public required ZonalAirGasLoopConfiguration GasFlowLoop { get; init; }

    [ZonalConfigurationField(
        Sollania.Contracts.Thermal.ThermalQuantityUnit.Metres,
        ZonalConfigurationMutability.ResetRequired, 0, 200, Source)]
    public required double StackHeightMetres { get; init; }

    [ZonalConfigurationField(
        Sollania.Contracts.Thermal.ThermalQuantityUnit.PascalsDifference,
        ZonalConfigurationMutability.ResetRequired, 0, 3000, Source)]
    public required double CollectorSetpointPaGauge { get; init; }

    /// <summary>
    /// The bounds -1000 and 0 admit only zero or negative gauge pressure for the furnace, whereas
    /// the collector's 0 to 3000 admit only zero or positive.
    /// </summary>
    [ZonalConfigurationField(
        Sollania.Contracts.Thermal.ThermalQuantityUnit.PascalsDifference,
        ZonalConfigurationMutability.ResetRequired, -1000, 0, Source)]
    public required double FurnaceSetpointPaGauge { get; init; }

    /// <summary>
    /// A lower bound of 1.01 keeps the ratio strictly above one.
    /// </summary>
    [ZonalConfigurationField(
        Sollania.Contracts.Thermal.ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired, 1.01, 2, Source)]
    public required double FuelAirSafetyRatio { get; init; }
}
