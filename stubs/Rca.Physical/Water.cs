// Stand-in for the Rca.Physical wrapper of the SEUIF97 steam tables (not served by any registry here).
// API skeleton only; the IAPWS-IF97 computation through libseuif97 is filled in by the steam-table issue.
namespace Rca.Physical
{
    public sealed class PhysicalUnit
    {
    }

    public static class PhysicalUnits
    {
        public static readonly PhysicalUnit Celsius = new();
        public static readonly PhysicalUnit CubicMetrePerKilogram = new();
        public static readonly PhysicalUnit KilojoulePerKilogram = new();
    }

    public sealed class PhysicalValue
    {
        public double Value => throw new NotImplementedException();
        public PhysicalValue Convert(PhysicalUnit unit) => throw new NotImplementedException();
    }

    public static class Pressure
    {
        public static PhysicalValue FromBars(double bars) => throw new NotImplementedException();
    }

    public static class ThermodynamicTemperature
    {
        public static PhysicalValue FromCelsius(double celsius) => throw new NotImplementedException();
    }
}

namespace Rca.Physical.If97
{
    public sealed class Water
    {
        public PhysicalValue SaturationTemperature => throw new NotImplementedException();
        public PhysicalValue SpecificVolume => throw new NotImplementedException();
        public PhysicalValue SpecificEnthalpy => throw new NotImplementedException();
        public void UpdateP(PhysicalValue pressure) => throw new NotImplementedException();
        public void UpdateTX(PhysicalValue temperature, double quality) => throw new NotImplementedException();
    }
}
