/*
 * Holds one immutable set of readings for condensate pressurization: flags, mass flow, optional
 * pressures, temperatures, losses and residuals, non-optional power and energy totals, and a
 * restriction value.
 */
namespace Sollania.Contracts.Zonal;

/// <summary>
/// As a readonly record struct, it is copied by value and compares member by member, so two
/// snapshots with the same readings are equal.
/// </summary>
public readonly record struct CondensatePressurizationSnapshot
{
    public bool IsActive { get; init; }

    public bool IsAvailable { get; init; }

    public double MassFlowKgPerSecond { get; init; }

    /// <summary>
    /// The nullable readings from here to ElectricalResidualKw stay null when unset, so a missing
    /// value stays distinct from a real zero.
    /// </summary>
    public double? SuctionPressureKpaAbsolute { get; init; }

    public double? DischargePressureKpaAbsolute { get; init; }

    public double? DifferentialPressureKpa { get; init; }

    public double? SuctionTemperatureKelvin { get; init; }

    public double? NozzleInletPressureKpaAbsolute { get; init; }

    public double? NozzleInletTemperatureKelvin { get; init; }

    public double? SpraySpecificEnthalpyKjPerKg { get; init; }

    public double? InletLossKpa { get; init; }

    public double? LineLossKpa { get; init; }

    public double? RegulationLossKpa { get; init; }

    public double? NozzleLossKpa { get; init; }

    public double? CheckValveLossKpa { get; init; }

    public double? ElevationPressureKpa { get; init; }

    public double? HydraulicResidualKpa { get; init; }

    public double? WaterEnergyResidualKw { get; init; }

    public double? ElectricalResidualKw { get; init; }

    /// <summary>
    /// The power and energy members are not nullable, so an unset one reads as zero.
    /// </summary>
    public double HydraulicPowerKw { get; init; }

    public double WaterPowerKw { get; init; }

    public double ElectricalPowerKw { get; init; }

    public double MotorLossPowerKw { get; init; }

    public double ElevationPowerKw { get; init; }

    public double SuppliedMassKg { get; init; }

    public double HydraulicEnergyKj { get; init; }

    public double WaterEnergyKj { get; init; }

    public double ElectricalEnergyKj { get; init; }

    public double MotorLossEnergyKj { get; init; }

    public double ElevationEnergyKj { get; init; }

    /// <summary>
    /// If not set, this takes the default value of AttemperatorWaterSupplyRestriction.
    /// </summary>
    public AttemperatorWaterSupplyRestriction Restrictions { get; init; }
}
