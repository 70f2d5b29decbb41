// Stand-in for the Rca.Physical wrapper of the SEUIF97 steam tables.
// Only the members the engine calls; the IAPWS-IF97 values come from the native libseuif97 stand-in.
using System.Runtime.InteropServices;

namespace Rca.Physical
{
    /// <summary>
    /// A unit as its scale and offset against the SI unit: SI = value * Factor + Offset.
    /// </summary>
    public sealed class PhysicalUnit
    {
        internal PhysicalUnit(double factor, double offset = 0.0)
        {
            Factor = factor;
            Offset = offset;
        }

        internal double Factor { get; }
        internal double Offset { get; }
    }

    public static class PhysicalUnits
    {
        public static readonly PhysicalUnit Celsius = new(1.0, 273.15);
        public static readonly PhysicalUnit CubicMetrePerKilogram = new(1.0);
        public static readonly PhysicalUnit KilojoulePerKilogram = new(1000.0);
        internal static readonly PhysicalUnit Bar = new(1e5);
        internal static readonly PhysicalUnit Megapascal = new(1e6);
    }

    public sealed class PhysicalValue
    {
        private readonly PhysicalUnit _unit;

        internal PhysicalValue(double value, PhysicalUnit unit)
        {
            Value = value;
            _unit = unit;
        }

        public double Value { get; }
        public PhysicalValue Convert(PhysicalUnit unit) => new((Value * _unit.Factor + _unit.Offset - unit.Offset) / unit.Factor, unit);
    }

    public static class Pressure
    {
        public static PhysicalValue FromBars(double bars) => new(bars, PhysicalUnits.Bar);
    }

    public static class ThermodynamicTemperature
    {
        public static PhysicalValue FromCelsius(double celsius) => new(celsius, PhysicalUnits.Celsius);
    }
}

namespace Rca.Physical.If97
{
    /// <summary>
    /// Saturated water and steam: UpdateP sets the saturation temperature at a pressure, UpdateTX the
    /// state at a saturation temperature and quality.
    /// </summary>
    public sealed class Water
    {
        private double _saturationCelsius = double.NaN, _volume = double.NaN, _enthalpy = double.NaN;

        public PhysicalValue SaturationTemperature => new(_saturationCelsius, PhysicalUnits.Celsius);
        public PhysicalValue SpecificVolume => new(_volume, PhysicalUnits.CubicMetrePerKilogram);
        public PhysicalValue SpecificEnthalpy => new(_enthalpy, PhysicalUnits.KilojoulePerKilogram);

        public void UpdateP(PhysicalValue pressure)
            => _saturationCelsius = Checked(seupx(pressure.Convert(PhysicalUnits.Megapascal).Value, 0.0, 1));

        public void UpdateTX(PhysicalValue temperature, double quality)
        {
            double celsius = temperature.Convert(PhysicalUnits.Celsius).Value;
            _volume = Checked(seutx(celsius, quality, 3));
            _enthalpy = Checked(seutx(celsius, quality, 4));
            _saturationCelsius = celsius;
        }

        /// <summary>
        /// The native library returns -1 outside its range.
        /// </summary>
        private static double Checked(double value)
            => value == -1.0 ? throw new ArgumentOutOfRangeException(null, "State is outside the IAPWS-IF97 range of libseuif97.") : value;

        [DllImport("libseuif97.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern double seupx(double pressure, double quality, int property);

        [DllImport("libseuif97.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern double seutx(double temperature, double quality, int property);
    }
}
