namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>Selected pump-suction boundary provided by the engine-owned source context.</summary>
/// <param name="PressureKpaAbsolute">Absolute source pressure.</param>
/// <param name="TemperatureKelvin">Water/steam temperature.</param>
/// <param name="SpecificEnthalpyKjPerKg">Source enthalpy.</param>
/// <param name="DensityKgPerCubicMetre">Water/steam density.</param>
/// <param name="VaporPressureKpaAbsolute">Saturation pressure at <paramref name="TemperatureKelvin"/>.</param>
/// <param name="HeightAbovePumpMetres">Source level relative to pump suction.</param>
/// <param name="AvailableMassKg">Source inventory available to the pump.</param>
/// <param name="SolidsMassFraction">Carried dissolved-solids fraction.</param>
/// <param name="NpshrInterceptMetres">Constant term of NPSH required.</param>
/// <param name="NpshrQuadratic">Quadratic term of NPSH required.</param>
/// <param name="NpshMarginMetres">Required protective margin.</param>
public readonly record struct FeedwaterSourceBoundary(
    double PressureKpaAbsolute,
    double TemperatureKelvin,
    double SpecificEnthalpyKjPerKg,
    double DensityKgPerCubicMetre,
    double VaporPressureKpaAbsolute,
    double HeightAbovePumpMetres,
    double AvailableMassKg,
    double SolidsMassFraction,
    double NpshrInterceptMetres,
    double NpshrQuadratic,
    double NpshMarginMetres)
{
    /// <summary>Static suction pressure after adding hydrostatic head.</summary>
    public double SuctionStaticPressureKpa
        => PressureKpaAbsolute + DensityKgPerCubicMetre * 9.80665d * HeightAbovePumpMetres / 1000d;
}

/// <summary>Immutable named feedwater segment state carrying a revision number.</summary>
public readonly record struct FeedwaterTankState(long Revision, double MassKg, double EnthalpyKj,
    double SolidsKg, double TemperatureKelvin, double DensityKgPerCubicMetre, bool MakeupOpen);

/// <summary>Transition preview for one feedwater segment.</summary>
public readonly record struct FeedwaterTankPreview(FeedwaterTankKernel Owner, FeedwaterTankState Before,
    FeedwaterTankState Mixed, FeedwaterSourceBoundary Source, FeedwaterTankBoundary Boundary,
    FeedwaterTransfer Makeup, FeedwaterTransfer Vent, FeedwaterTransfer Overflow,
    double HeatLossKj, int ThermalEvaluations, double StepSeconds);
