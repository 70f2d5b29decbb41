namespace Sollania.Engine.Simulation.Zonal.Thermodynamics;

/// <summary>
/// One primitive's liquid or vapor reference row.
/// </summary>
internal readonly record struct PrimitivePhaseProperties(
    double SpecificVolumeCubicMetresPerKg,
    double SpecificInternalEnergyKjPerKg,
    double SpecificEnthalpyKjPerKg);
