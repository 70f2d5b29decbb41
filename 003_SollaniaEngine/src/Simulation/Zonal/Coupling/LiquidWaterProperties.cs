/*
 * Groups the specific volume, specific internal energy and specific enthalpy of liquid water into
 * one immutable value.
 */
using Rca.Physical.If97;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

internal readonly record struct LiquidWaterProperties(
    double SpecificVolumeCubicMetresPerKg,
    double SpecificInternalEnergyKjPerKg,
    double SpecificEnthalpyKjPerKg);
