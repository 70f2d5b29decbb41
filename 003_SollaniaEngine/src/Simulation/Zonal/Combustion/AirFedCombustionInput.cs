namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Complete flow-owned input for a base/assist fuel pair.
/// </summary>
internal readonly record struct AirFedCombustionInput(
    double BaseFuelMassFlowKgPerSecond,
    double AssistFuelMassFlowKgPerSecond,
    CombustionAirBranch BaseAir,
    CombustionAirBranch AssistAir,
    double? BaseFuelMoistureMassFraction = null,
    double? AssistFuelMoistureMassFraction = null);
