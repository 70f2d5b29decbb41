/*
 * Immutable spray-water result that pairs the commanded opening and attempted flow with the
 * effective values, an optional nozzle pressure and enthalpy, and the supply limits.
 */
using System.Diagnostics.CodeAnalysis;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

public readonly record struct SprayWaterPoint(
    double SteamPressureKpaAbsolute,
    double Opening,
    double EffectiveOpening,
    double AttemptedMassFlowKgPerSecond,
    double MassFlowKgPerSecond,
    double? SpecificEnthalpyKjPerKg,
    double? NozzleInletPressureKpaAbsolute,
    bool NozzlePressureSufficient,
    SprayWaterSupplyLimit Limits);
