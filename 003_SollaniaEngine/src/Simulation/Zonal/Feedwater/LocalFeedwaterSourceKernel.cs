/*
 * Provides a feedwater source at fixed supply pressure whose water is a constant mass-fraction mix
 * of a return stream and a makeup stream. The constructor works out the mixture once and exposes
 * it as a pump source boundary, borrowing the NPSH parameters from the tank configuration.
 * Describe then splits each step's pumped mass between the two streams for reporting, using the
 * stream enthalpies fixed at construction.
 */
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Thermodynamics;
namespace Sollania.Engine.Simulation.Zonal.Feedwater;
internal sealed class LocalFeedwaterSourceKernel
{
    private readonly ZonalLocalFeedwaterConfiguration p;
    private readonly double returnH, makeupH;
    internal FeedwaterSourceBoundary Source { get; }
    internal LocalFeedwaterSourceKernel(ZonalLocalFeedwaterConfiguration parameters, ZonalFeedwaterTankConfiguration pumpSuction)
    {
        Validate(parameters); p = parameters;
        // An inactive stream's enthalpy stays zero and carries zero weight, so a temperature
        // Validate did not check against saturation never reaches a property call.
        returnH = p.ReturnMassFraction > 0 ? Enthalpy(p.SupplyPressureKpaAbsolute, p.ReturnTemperatureKelvin) : 0;
        makeupH = p.ReturnMassFraction < 1 ? Enthalpy(p.SupplyPressureKpaAbsolute, p.MakeupTemperatureKelvin) : 0;
        // Mass-weighted mixture enthalpy; e.g. a fraction of 0.4 with return at 300 and makeup at
        // 100 kJ/kg gives 180 kJ/kg.
        double h = p.ReturnMassFraction * returnH + (1 - p.ReturnMassFraction) * makeupH;
        double temp = SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(p.SupplyPressureKpaAbsolute, h);
        double rho = 1 / SeuIf97PrimitiveAdapter.EvaluateSpecificVolumeFromPressureTemperature(p.SupplyPressureKpaAbsolute, temp);
        // Static head is zero and the available mass is 1e9 kg, so no inventory limit applies;
        // solids mix by the same fractions, e.g. 0.4 at 50 ppm and 0.6 at 10 ppm give 26 ppm,
        // stored as the mass fraction 2.6e-5.
        Source = new(p.SupplyPressureKpaAbsolute, temp, h, rho, SeuIf97PrimitiveAdapter.EvaluateSaturationPressureFromTemperature(temp), 0, 1e9,
            (p.ReturnMassFraction * p.ReturnSolidsPpm + (1 - p.ReturnMassFraction) * p.MakeupSolidsPpm) * 1e-6,
            pumpSuction.NpshrInterceptMetres, pumpSuction.NpshrQuadratic, pumpSuction.NpshMarginMetres);
    }
    internal static void Validate(ZonalLocalFeedwaterConfiguration p)
    {
        ArgumentNullException.ThrowIfNull(p);
        Range(p.ReturnMassFraction, 0, 1, nameof(p.ReturnMassFraction));
        Range(p.SupplyPressureKpaAbsolute, 1, 20000, nameof(p.SupplyPressureKpaAbsolute));
        Range(p.ReturnTemperatureKelvin, 273.16, 623.15, nameof(p.ReturnTemperatureKelvin));
        Range(p.MakeupTemperatureKelvin, 273.16, 623.15, nameof(p.MakeupTemperatureKelvin));
        Range(p.ReturnSolidsPpm, 0, 1e5, nameof(p.ReturnSolidsPpm));
        Range(p.MakeupSolidsPpm, 0, 1e5, nameof(p.MakeupSolidsPpm));
        double sat = SeuIf97PrimitiveAdapter.EvaluateSaturationAtPressure(p.SupplyPressureKpaAbsolute).TemperatureKelvin;
        // Only active streams must be subcooled at the supply pressure: a fraction of 0 exempts
        // the return and a fraction of 1 exempts the makeup.
        if ((p.ReturnMassFraction > 0 && p.ReturnTemperatureKelvin >= sat) || (p.ReturnMassFraction < 1 && p.MakeupTemperatureKelvin >= sat))
            throw new ArgumentException("Active local water streams must remain liquid at the configured supply pressure.");
    }
    internal FeedwaterSourceSnapshot Describe(double dt, FeedwaterManifoldResult pump, double? inletTemperature)
    {
        // The step mass splits by the fixed fraction; e.g. 10 kg/s over 0.02 s at a fraction of
        // 0.25 gives 0.05 kg of return and 0.15 kg of makeup.
        double total = dt * pump.Hydraulics.TotalMassFlowKgPerSecond, ret = total * p.ReturnMassFraction, mak = total - ret;
        return new()
        {
            Kind = FeedwaterSourceKind.LocalConfigured, StepSeconds = dt,
            SupplyPressureKpaAbsolute = Source.PressureKpaAbsolute, MixtureTemperatureKelvin = Source.TemperatureKelvin,
            MixtureSpecificEnthalpyKjPerKg = Source.SpecificEnthalpyKjPerKg, MixtureSolidsPpm = Source.SolidsMassFraction * 1e6,
            ReturnTemperatureKelvin = p.ReturnTemperatureKelvin, MakeupTemperatureKelvin = p.MakeupTemperatureKelvin,
            ReturnMassFraction = p.ReturnMassFraction, ReturnSolidsPpm = p.ReturnSolidsPpm, MakeupSolidsPpm = p.MakeupSolidsPpm,
            SuctionPressureKpaAbsolute = pump.Hydraulics.SuctionPressureKpaAbsolute,
            EconomizerInletTemperatureKelvin = inletTemperature, TotalMassFlowKgPerSecond = pump.Hydraulics.TotalMassFlowKgPerSecond,
            LocalReturn = new(ret, ret * returnH, ret * p.ReturnSolidsPpm * 1e-6), LocalMakeup = new(mak, mak * makeupH, mak * p.MakeupSolidsPpm * 1e-6),
        };
    }
    private static double Enthalpy(double pressure, double temperature) => SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(pressure, temperature);
    /// <summary>
    /// Throws for non-finite values as well as for values outside the inclusive range.
    /// </summary>
    private static void Range(double value, double min, double max, string name) { if (!double.IsFinite(value) || value < min || value > max) throw new ArgumentOutOfRangeException(name); }
}
