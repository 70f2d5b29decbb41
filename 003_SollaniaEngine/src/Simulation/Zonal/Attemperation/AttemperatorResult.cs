using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Admitted steady mixing state together with the controller demand that produced it.
/// </summary>
public sealed record AttemperatorResult(
    SteamStream SteamIn,
    SprayWaterRequest RequestedInput,
    SprayWaterPoint RequestedSupply,
    SprayWaterPoint Supply,
    SteamStream SteamOut,
    AttemperatorThermalCapacity Capacity,
    AttemperatorRestriction Restrictions,
    int AdmissionEvaluations,
    int TotalHydraulicEvaluations)
{
    /// <summary>Valve opening requested by the public controller input.</summary>
    public double RequestedOpening => RequestedInput.Opening;

    /// <summary>Actual opening after preferring no lower demanded pressure at the same flow.</summary>
    public double EffectiveOpening => Supply.EffectiveOpening;

    /// <summary>Spray mass flow demanded by the valve before mixing restrictions.</summary>
    public double AttemptedWaterMassFlowKgPerSecond => RequestedSupply.AttemptedMassFlowKgPerSecond;

    /// <summary>Mass flow admitted to the outlet control volume.</summary>
    public double AdmittedWaterMassFlowKgPerSecond => Supply.MassFlowKgPerSecond;

    /// <summary>Enthalpy carried by the admitted spray, in kW.</summary>
    public double WaterEnthalpyFlowKw =>
        AdmittedWaterMassFlowKgPerSecond > 0.0 ? AdmittedWaterMassFlowKgPerSecond * Supply.SpecificEnthalpyKjPerKg!.Value : 0.0;

    /// <summary>Outlet minus inlet and admitted water mass flow, in kg/s.</summary>
    public double MassResidualKgPerSecond =>
        SteamOut.MassFlowKgPerSecond - SteamIn.MassFlowKgPerSecond - AdmittedWaterMassFlowKgPerSecond;

    /// <summary>Outlet minus inlet and admitted water enthalpy, in kW.</summary>
    public double EnergyResidualKw =>
        SteamOut.EnthalpyFlowKw - SteamIn.EnthalpyFlowKw - WaterEnthalpyFlowKw;

    /// <summary>Outlet minus limiting inlet pressure, in kPa absolute.</summary>
    public double PressureResidualKpa => SteamOut.PressureKpaAbsolute - SteamIn.PressureKpaAbsolute;
}
