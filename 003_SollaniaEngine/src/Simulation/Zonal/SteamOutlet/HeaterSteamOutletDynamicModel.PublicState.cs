/*
 * Holds a read-only snapshot of a header's water-steam state plus optional dry-air and gas-mixture
 * quantities, and exposes the combined stored energy. The constructor is internal and copies every
 * argument as given without validation. The air-related arguments default to zero, so a caller
 * that passes only water-steam values gets a state with no dry air. The gas mixture temperature
 * falls back to the water-steam temperature when it is not supplied.
 */
namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

public sealed record HeaderThermodynamicState
{
    /// <summary>
    /// Only code in this assembly can build a snapshot; nothing here checks that mass, energy,
    /// pressure and specific values agree with each other.
    /// </summary>
    internal HeaderThermodynamicState(
        double massKg,
        double storedInternalEnergyKj,
        double pressureKpaAbsolute,
        double temperatureKelvin,
        double specificInternalEnergyKjPerKg,
        double specificEnthalpyKjPerKg,
        double specificVolumeCubicMetresPerKg,
        double? vaporQualityFraction,
        HeaderWaterSteamPhase phase,
        double dryAirMassKg = 0.0,
        double waterVaporMassKg = 0.0,
        double condensedWaterMassKg = 0.0,
        double waterPartialPressureKpaAbsolute = 0.0,
        double dryAirStoredInternalEnergyKj = 0.0,
        double dryAirSpecificEnthalpyKjPerKg = 0.0,
        double dryAirTemperatureKelvin = 0.0,
        double gasMixtureTemperatureKelvin = 0.0)
    {
        MassKg = massKg;
        StoredInternalEnergyKj = storedInternalEnergyKj;
        PressureKpaAbsolute = pressureKpaAbsolute;
        TemperatureKelvin = temperatureKelvin;
        SpecificInternalEnergyKjPerKg = specificInternalEnergyKjPerKg;
        SpecificEnthalpyKjPerKg = specificEnthalpyKjPerKg;
        SpecificVolumeCubicMetresPerKg = specificVolumeCubicMetresPerKg;
        VaporQualityFraction = vaporQualityFraction;
        Phase = phase;
        DryAirMassKg = dryAirMassKg;
        WaterVaporMassKg = waterVaporMassKg;
        CondensedWaterMassKg = condensedWaterMassKg;
        WaterPartialPressureKpaAbsolute = waterPartialPressureKpaAbsolute;
        DryAirStoredInternalEnergyKj = dryAirStoredInternalEnergyKj;
        DryAirSpecificEnthalpyKjPerKg = dryAirSpecificEnthalpyKjPerKg;
        DryAirTemperatureKelvin = dryAirTemperatureKelvin;
        // Zero, negative or omitted values, including the default 0.0, all fall back to
        // temperatureKelvin; a NaN argument fails the comparison and falls back as well.
        GasMixtureTemperatureKelvin = gasMixtureTemperatureKelvin > 0.0
            ? gasMixtureTemperatureKelvin
            : temperatureKelvin;
    }

    public double MassKg { get; }

    public double StoredInternalEnergyKj { get; }

    public double PressureKpaAbsolute { get; }

    public double TemperatureKelvin { get; }

    public double SpecificInternalEnergyKjPerKg { get; }

    public double SpecificEnthalpyKjPerKg { get; }

    public double SpecificVolumeCubicMetresPerKg { get; }

    public double? VaporQualityFraction { get; }

    public HeaderWaterSteamPhase Phase { get; }

    public double DryAirMassKg { get; }

    public double WaterVaporMassKg { get; }

    public double CondensedWaterMassKg { get; }

    public double WaterPartialPressureKpaAbsolute { get; }

    public double DryAirStoredInternalEnergyKj { get; }

    public double DryAirSpecificEnthalpyKjPerKg { get; }

    public double DryAirTemperatureKelvin { get; }

    public double GasMixtureTemperatureKelvin { get; }

    /// <summary>
    /// Adds the water-steam and dry-air energies; with the air arguments left at their defaults
    /// this equals StoredInternalEnergyKj.
    /// </summary>
    public double TotalStoredInternalEnergyKj =>
        StoredInternalEnergyKj + DryAirStoredInternalEnergyKj;
}
