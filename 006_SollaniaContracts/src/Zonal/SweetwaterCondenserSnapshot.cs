/*
 * Holds one immutable set of condenser readings: an active flag, a restriction value, and
 * pressures, flows, enthalpies, temperatures, conductances and residuals. As a readonly record
 * struct with init-only properties, it is filled by an object initializer and compared by value,
 * and an unset property stays null when nullable or 0 when not.
 */
namespace Sollania.Contracts.Zonal;

public readonly record struct SweetwaterCondenserSnapshot
{
    public bool IsActive { get; init; }

    public AttemperatorWaterSupplyRestriction Restrictions { get; init; }

    public double? DrumPressureKpaAbsolute { get; init; }

    public double? CondenserPressureKpaAbsolute { get; init; }

    public double? AvailableDrumSteamMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Unlike the nullable drum steam flow above, an unset extracted flow reads as 0 rather than
    /// absent.
    /// </summary>
    public double ExtractedSteamMassFlowKgPerSecond { get; init; }

    public double CondensateMassFlowKgPerSecond { get; init; }

    public double? ExtractedSteamSpecificEnthalpyKjPerKg { get; init; }

    public double? HotInletTemperatureKelvin { get; init; }

    public double? HotInletVaporQuality { get; init; }

    public double? CondensateSpecificEnthalpyKjPerKg { get; init; }

    public double? CondensateTemperatureKelvin { get; init; }

    public double? FeedwaterInletTemperatureKelvin { get; init; }

    public double? FeedwaterOutletTemperatureKelvin { get; init; }

    public double? MinimumApproachKelvin { get; init; }

    public double FeedwaterMassFlowKgPerSecond { get; init; }

    public double? PostEconomizerFeedwaterSpecificEnthalpyKjPerKg { get; init; }

    public double? PostCondenserFeedwaterSpecificEnthalpyKjPerKg { get; init; }

    public double HeatToFeedwaterKw { get; init; }

    public double? AvailableConductanceKwPerKelvin { get; init; }

    public double? RequiredConductanceKwPerKelvin { get; init; }

    public double? ColdSidePressureLossKpa { get; init; }

    /// <summary>
    /// The four residuals are plain doubles, so a default snapshot reports 0 for each.
    /// </summary>
    public double MassResidualKgPerSecond { get; init; }

    public double ColdSideEnergyResidualKw { get; init; }

    public double HotSideEnergyResidualKw { get; init; }

    public double ExtractionEnergyResidualKw { get; init; }
}
