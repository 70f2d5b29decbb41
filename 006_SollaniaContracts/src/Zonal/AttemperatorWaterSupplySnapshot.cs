/*
 * Readonly record struct describing the attemperator water feed: its source, admitted flow,
 * optional nozzle inlet state, restrictions, text bases and a nested pressurization snapshot.
 * Because it is a value type, it is copied on assignment, and every required member must be set at
 * creation.
 */
namespace Sollania.Contracts.Zonal;

public readonly record struct AttemperatorWaterSupplySnapshot
{
    public required AttemperatorWaterSupplySource Source { get; init; }
    public required double AdmittedMassFlowKgPerSecond { get; init; }
    public required double? NozzleInletPressureKpaAbsolute { get; init; }
    public required double? NozzleInletTemperatureKelvin { get; init; }
    public required double? SpecificEnthalpyKjPerKg { get; init; }
    public required bool NozzlePressureSufficient { get; init; }
    public required AttemperatorWaterSupplyRestriction Restrictions { get; init; }
    public required string PurityBasis { get; init; }
    public required string ChemicalQualification { get; init; }
    public required string PressurizationBasis { get; init; }
    public required CondensatePressurizationSnapshot Pressurization { get; init; }
}
