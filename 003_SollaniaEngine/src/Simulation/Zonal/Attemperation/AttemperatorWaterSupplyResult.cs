using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Feedwater;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>Reusable public result contract for the pure algebraic spray water model.</summary>
public readonly record struct AttemperatorWaterSupplyResult(
    AttemperatorResult Attemperator,
    FeedwaterManifoldResult RequestedFeedwater,
    FeedwaterManifoldResult Feedwater)
{
    /// <summary>
    /// Source and Condensate are explicit init properties, not positional parameters, so a result
    /// built from the three positional values defaults to the default source with no condensate
    /// data.
    /// </summary>
    private readonly AttemperatorWaterSupplySource source;
    private readonly CondensateWaterSupplyResult? condensateSupply;

    public AttemperatorWaterSupplySource Source
    {
        get => source;
        init => source = value;
    }

    internal CondensateWaterSupplyResult? Condensate
    {
        get => condensateSupply;
        init => condensateSupply = value;
    }

    /// <summary>Water purity assumption for the condensate source.</summary>
    public string? PurityBasis =>
        Source == AttemperatorWaterSupplySource.DrumSteamCondenser
            ? "AssumedDrySaturatedSteamCondensate"
            : null;

    /// <summary>Silica/hardness/oxygen limits are not present in this project model.</summary>
    public string ChemicalQualification => "NotAssessed";

    /// <summary>Pressurization assumption for the condensate source.</summary>
    public string? PressurizationBasis =>
        Source == AttemperatorWaterSupplySource.DrumSteamCondenser
            ? "AssumedAlgebraicPressurization"
            : null;

    /// <summary>
    /// Without condensate data the extraction flow, condenser heat and auxiliary power all read
    /// zero.
    /// </summary>
    public double ExtractedSteamMassFlowKgPerSecond =>
        Condensate?.SprayMassFlowKgPerSecond ?? 0d;
    public double CondenserHeatToFeedwaterKw => Condensate?.Condenser.HeatTransferKw ?? 0d;
    public double AuxiliaryElectricalPowerKw => Condensate?.ElectricalPowerKw ?? 0d;

    /// <summary>Spray nozzle inlet temperature of the active water source.</summary>
    public double? SprayNozzleTemperatureKelvin =>
        Source == AttemperatorWaterSupplySource.DrumSteamCondenser
            ? Condensate?.Pressurization?.NozzleInletTemperatureKelvin
            : Feedwater.Thermodynamics.SprayNozzleInletTemperatureKelvin;
}
