/*
 * Builds the header's combined state of water/steam plus dry air by adding an ideal-gas dry-air
 * partial pressure to a water-steam state from HeaderWaterSteamStateResolver. The three state
 * builders find the water state in different ways: from ambient saturation, from mass and energy,
 * or from total pressure and mass. All three then finish in Wrap, which adds the air pressure,
 * picks the phase and mixes temperatures. Dry air follows p = m·R·T/V with constant heat
 * capacities, and at or below a trace partial pressure it counts as absent.
 */
using Sollania.Engine.Simulation.Zonal.Coupling;

namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

internal static class HeaderAirWaterStateResolver
{
    /// <summary>
    /// Gas constant and heat capacities are in kJ/(kg·K), so Cv = 1.005 − 0.28705 = 0.71795, which
    /// turns stored air energy into temperature.
    /// </summary>
    private const double DryAirR = 0.287050;
    private const double DryAirCp = 1.005;
    private const double DryAirCv = DryAirCp - DryAirR;
    /// <summary>
    /// Both Wrap and ClampTraceDryAirMass use this cut-off for when dry air counts as absent.
    /// </summary>
    private const double TraceDryAirPressureKpa = 0.001;

    public static HeaderThermodynamicState CreateAtmosphericInitial(
        SteamOutletParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        var water = SaturatedWaterProperties.AtTemperature(parameters.AmbientTemperatureKelvin);
        // The header starts as saturated vapour at ambient temperature, with dry air making up the
        // rest of atmospheric pressure. A saturation pressure at or above atmospheric would leave
        // no positive air pressure.
        if (water.PressureKpaAbsolute >= parameters.AtmosphericPressureKpaAbsolute)
            throw new HeaderWaterSteamStateResolutionException(
                "Ambient water saturation pressure must remain below atmospheric pressure.");
        // This is the water mass that fills the whole header volume as saturated vapour.
        double waterMass = parameters.HeaderVolumeCubicMetres / water.VaporSpecificVolumeCubicMetresPerKg;
        var waterState = HeaderWaterSteamStateResolver.ResolveAtPressureAndMass(
            water.PressureKpaAbsolute, waterMass, parameters);
        double dryAirMass = InitialDryAirMassKg(parameters);
        // Air energy m·Cv·T_ambient makes Wrap recover exactly ambient air temperature. The phase
        // is forced to atmospheric air whatever the mixture test says.
        return Wrap(waterState, dryAirMass,
            dryAirMass * DryAirCv * parameters.AmbientTemperatureKelvin, parameters, true);
    }

    public static HeaderThermodynamicState Resolve(double waterMassKg,
        double waterStoredInternalEnergyKj, double dryAirMassKg,
        double dryAirStoredInternalEnergyKj, SteamOutletParameters parameters)
    {
        // Air with mass but no positive energy would give a non-positive temperature. Zero mass
        // with zero energy is the air-free case.
        if (!double.IsFinite(dryAirMassKg) || dryAirMassKg < 0d ||
            !double.IsFinite(dryAirStoredInternalEnergyKj) || dryAirStoredInternalEnergyKj < 0d ||
            (dryAirMassKg > 0d && dryAirStoredInternalEnergyKj <= 0d))
            throw new HeaderWaterSteamStateResolutionException(
                "Header dry-air mass and energy must remain physical.");
        var water = HeaderWaterSteamStateResolver.Resolve(
            waterMassKg, waterStoredInternalEnergyKj, parameters);
        return Wrap(water, dryAirMassKg, dryAirStoredInternalEnergyKj, parameters, false);
    }

    public static HeaderThermodynamicState ResolveAtPressureAndWaterMass(
        double totalPressureKpaAbsolute, double waterMassKg,
        SteamOutletParameters parameters)
    {
        // Air is taken at its initial amount and ambient temperature, so Wrap recomputes this same
        // partial pressure and the reported total equals the requested one. The 1e-6 allowance
        // admits rounding just below atmospheric.
        double dryAirPressure = InitialDryAirPressureKpa(parameters);
        double waterPressure = totalPressureKpaAbsolute - dryAirPressure;
        if (!double.IsFinite(totalPressureKpaAbsolute) ||
            totalPressureKpaAbsolute < parameters.AtmosphericPressureKpaAbsolute - 1e-6 ||
            totalPressureKpaAbsolute > parameters.MaximumHeaderPressureKpaAbsolute ||
            waterPressure < parameters.MinimumWaterPartialPressureKpaAbsolute)
            throw new HeaderWaterSteamStateResolutionException(
                "Header total pressure is outside the configured air-water domain.");
        var water = HeaderWaterSteamStateResolver.ResolveAtPressureAndMass(
            waterPressure, waterMassKg, parameters);
        double dryAirMass = InitialDryAirMassKg(parameters);
        return Wrap(water, dryAirMass, dryAirMass * DryAirCv * parameters.AmbientTemperatureKelvin,
            parameters, false);
    }

    public static double ClampTraceDryAirMass(
        double dryAirMassKg, SteamOutletParameters parameters)
    {
        if (!double.IsFinite(dryAirMassKg) || dryAirMassKg < 0d)
            throw new ArgumentOutOfRangeException(nameof(dryAirMassKg));
        // The pressure is judged at ambient temperature, not the air's own. Example: in 1 m³ at
        // 300 K the 0.001 kPa cut-off is about 1.16e-5 kg, and any mass at or below that returns
        // zero.
        double pressure = dryAirMassKg * DryAirR * parameters.AmbientTemperatureKelvin /
            parameters.HeaderVolumeCubicMetres;
        return pressure <= TraceDryAirPressureKpa ? 0d : dryAirMassKg;
    }

    private static HeaderThermodynamicState Wrap(
        HeaderThermodynamicState water, double dryAirMassKg,
        double dryAirStoredInternalEnergyKj,
        SteamOutletParameters parameters,
        bool forceAtmosphericPhase)
    {
        // A null quality means single-phase water, counted wholly as vapour. The clamp keeps
        // rounding from producing negative liquid.
        double vaporMass = water.MassKg * (water.VaporQualityFraction ?? 1d);
        double liquidMass = Math.Max(0d, water.MassKg - vaporMass);
        double steamH = water.SpecificEnthalpyKjPerKg;
        // In two-phase states the reported steam enthalpy is that of saturated vapour at the water
        // partial pressure, not the mixture value.
        if (water.VaporQualityFraction.HasValue)
            steamH = SaturatedWaterProperties.AtPressure(
                water.PressureKpaAbsolute).VaporSpecificEnthalpyKjPerKg;
        // Example: 1 kg of air holding 215.385 kJ gives 215.385 / 0.71795 = 300 K, and in 1 m³
        // that is 0.28705 × 300 = 86.115 kPa. Without air, the water temperature stands in.
        double dryAirTemperature = dryAirMassKg > 0d
            ? dryAirStoredInternalEnergyKj / (dryAirMassKg * DryAirCv)
            : water.TemperatureKelvin;
        if (!double.IsFinite(dryAirTemperature) || dryAirTemperature <= 0d)
            throw new HeaderWaterSteamStateResolutionException(
                "Header dry-air energy does not define a positive temperature.");
        double dryAirPressure = dryAirMassKg * DryAirR * dryAirTemperature /
            parameters.HeaderVolumeCubicMetres;
        bool dryAirPresent = dryAirPressure > TraceDryAirPressureKpa;
        // The forced atmospheric phase wins first. With real air present, more than 1e-9 kg of
        // liquid gives air-steam with condensate, otherwise air-steam mixture. With only trace
        // air, the water's own phase is kept.
        var phase = forceAtmosphericPhase ? HeaderWaterSteamPhase.AtmosphericAir
            : dryAirPresent
                ? liquidMass > 1e-9 ? HeaderWaterSteamPhase.AirSteamCondensate : HeaderWaterSteamPhase.AirSteamMixture
                : water.Phase;
        double total = vaporMass + dryAirMassKg;
        // The weighting covers vapour and air only; liquid is left out. Example: 0.5 kg of vapour
        // at 400 K with 1 kg of air at 300 K gives 500 / 1.5 ≈ 333.3 K.
        double bulkTemperature = total > 0d
            ? (vaporMass * water.TemperatureKelvin + dryAirMassKg * dryAirTemperature) / total
            : water.TemperatureKelvin;
        // Total pressure is the sum of the partial pressures. Quality is dropped whenever air is
        // present, and air enthalpy is Cp·T.
        return new HeaderThermodynamicState(
            water.MassKg, water.StoredInternalEnergyKj,
            water.PressureKpaAbsolute + dryAirPressure,
            water.TemperatureKelvin, water.SpecificInternalEnergyKjPerKg,
            steamH, water.SpecificVolumeCubicMetresPerKg,
            dryAirPresent ? null : water.VaporQualityFraction,
            phase, dryAirMassKg, vaporMass, liquidMass,
            water.PressureKpaAbsolute, dryAirStoredInternalEnergyKj,
            DryAirCp * dryAirTemperature, dryAirTemperature, bulkTemperature);
    }

    private static double InitialDryAirPressureKpa(SteamOutletParameters parameters) =>
        parameters.AtmosphericPressureKpaAbsolute -
        SaturatedWaterProperties.AtTemperature(
            parameters.AmbientTemperatureKelvin).PressureKpaAbsolute;

    /// <summary>
    /// Ideal-gas air mass at the ambient partial pressure, volume and temperature.
    /// </summary>
    private static double InitialDryAirMassKg(SteamOutletParameters parameters) =>
        InitialDryAirPressureKpa(parameters) * parameters.HeaderVolumeCubicMetres /
        (DryAirR * parameters.AmbientTemperatureKelvin);
}
