/*
 * Computes specific enthalpy and heat capacity of a five-gas ideal mixture, in kJ/kg and
 * kJ/(kg·K), as mass-fraction-weighted sums of per-species piecewise polynomial correlations, and
 * inverts enthalpy back to temperature. Each species holds segments ordered by rising upper
 * temperature; its constructor shifts later segments so enthalpy is continuous across boundaries
 * and zero at the reference temperature. The inverse solver calls the forward mixture enthalpy
 * repeatedly inside a bisection, so both directions use the same anchored curves.
 */
namespace Sollania.Engine.Simulation.Zonal.Streams;

internal static class ShomateIdealGasThermodynamics
{
    /// <summary>
    /// Top of every species' last segment; the solver searches no higher, and targets above the
    /// mixture enthalpy here are reported as unsolvable.
    /// </summary>
    internal const double MaximumCorrelationTemperatureKelvin = 6000d;
    /// <summary>
    /// Zero-enthalpy datum for every species and the lower bound of the inverse search.
    /// </summary>
    private const double ReferenceTemperatureKelvin = 298.15d;

    /// <summary>
    /// Arguments are molecular weight in kg/kmol, then segments in ascending order of upper
    /// temperature; the first segment's upper bound must exceed the reference temperature so the
    /// datum is taken from segment 0.
    /// </summary>
    private static readonly SpeciesCorrelation CarbonDioxide = new(
        44.0095d,
        new ShomateSegment(1200d, 24.99735d, 55.18696d, -33.69137d, 7.948387d, -0.136638d, -403.6075d, -393.5224d),
        new ShomateSegment(6000d, 58.16639d, 2.720074d, -0.492289d, 0.038844d, -6.447293d, -425.9186d, -393.5224d));

    private static readonly SpeciesCorrelation WaterVapor = new(
        18.0153d,
        new ShomateSegment(1700d, 30.092d, 6.832514d, 6.793435d, -2.53448d, 0.082139d, -250.881d, -241.8264d),
        new ShomateSegment(6000d, 41.96426d, 8.622053d, -1.49978d, 0.098119d, -11.15764d, -272.1797d, -241.8264d));

    private static readonly SpeciesCorrelation Nitrogen = new(
        28.0134d,
        new ShomateSegment(500d, 28.98641d, 1.853978d, -9.647459d, 16.63537d, 0.000117d, -8.671914d, 0d),
        new ShomateSegment(2000d, 19.50583d, 19.88705d, -8.598535d, 1.369784d, 0.527601d, -4.935202d, 0d),
        new ShomateSegment(6000d, 35.51872d, 1.128728d, -0.196103d, 0.014662d, -4.55376d, -18.97091d, 0d));

    private static readonly SpeciesCorrelation Oxygen = new(
        31.9988d,
        new ShomateSegment(700d, 31.32234d, -20.23531d, 57.86644d, -36.50624d, -0.007374d, -8.903471d, 0d),
        new ShomateSegment(2000d, 30.03235d, 8.772972d, -3.988133d, 0.788313d, -0.741599d, -11.32468d, 0d),
        new ShomateSegment(6000d, 20.91111d, 10.72071d, -2.020498d, 0.146449d, 9.245722d, 5.337651d, 0d));

    private static readonly SpeciesCorrelation SulfurDioxide = new(
        64.064d,
        new ShomateSegment(1200d, 21.43049d, 74.35094d, -57.75217d, 16.35534d, 0.086731d, -305.7688d, -296.8422d),
        new ShomateSegment(6000d, 57.48188d, 1.009328d, -0.07629d, 0.005174d, -4.045401d, -324.414d, -296.8422d));

    /// <summary>
    /// Weighted sum of per-species specific enthalpies; the mass fractions are used as given, not
    /// renormalised.
    /// </summary>
    public static double GetMixtureSpecificEnthalpyKjPerKg(
        GasComposition composition,
        double temperatureKelvin)
    {
        return
            composition.CarbonDioxideMassFraction * CarbonDioxide.GetSpecificEnthalpyKjPerKg(temperatureKelvin) +
            composition.WaterVaporMassFraction * WaterVapor.GetSpecificEnthalpyKjPerKg(temperatureKelvin) +
            composition.NitrogenMassFraction * Nitrogen.GetSpecificEnthalpyKjPerKg(temperatureKelvin) +
            composition.OxygenMassFraction * Oxygen.GetSpecificEnthalpyKjPerKg(temperatureKelvin) +
            composition.SulfurDioxideMassFraction * SulfurDioxide.GetSpecificEnthalpyKjPerKg(temperatureKelvin);
    }

    /// <summary>
    /// Same weighting applied to specific heat capacity, evaluated in the segment containing the
    /// temperature.
    /// </summary>
    public static double GetMixtureSpecificHeatCapacityKjPerKgKelvin(
        GasComposition composition,
        double temperatureKelvin)
    {
        return
            composition.CarbonDioxideMassFraction * CarbonDioxide.GetSpecificHeatCapacityKjPerKgKelvin(temperatureKelvin) +
            composition.WaterVaporMassFraction * WaterVapor.GetSpecificHeatCapacityKjPerKgKelvin(temperatureKelvin) +
            composition.NitrogenMassFraction * Nitrogen.GetSpecificHeatCapacityKjPerKgKelvin(temperatureKelvin) +
            composition.OxygenMassFraction * Oxygen.GetSpecificHeatCapacityKjPerKgKelvin(temperatureKelvin) +
            composition.SulfurDioxideMassFraction * SulfurDioxide.GetSpecificHeatCapacityKjPerKgKelvin(temperatureKelvin);
    }

    /// <summary>
    /// Returns null when the target exceeds the mixture enthalpy at 6000 K; otherwise returns a
    /// temperature between 298.15 K and 6000 K found by bisection.
    /// </summary>
    public static double? TrySolveMixtureTemperatureKelvin(
        GasComposition composition,
        double targetSpecificEnthalpyKjPerKg)
    {
        ArgumentNullException.ThrowIfNull(composition);
        if (!double.IsFinite(targetSpecificEnthalpyKjPerKg) || targetSpecificEnthalpyKjPerKg < 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(targetSpecificEnthalpyKjPerKg),
                targetSpecificEnthalpyKjPerKg,
                "Target mixture enthalpy must be finite and non-negative.");
        }

        // Computed first so unreachable targets exit before any iteration; a target exactly equal
        // to this value is still solved.
        double maximumEnthalpy = GetMixtureSpecificEnthalpyKjPerKg(
            composition,
            MaximumCorrelationTemperatureKelvin);
        if (targetSpecificEnthalpyKjPerKg > maximumEnthalpy)
        {
            return null;
        }

        // Zero is the datum, so the reference temperature is returned directly without iterating.
        if (targetSpecificEnthalpyKjPerKg == 0d)
        {
            return ReferenceTemperatureKelvin;
        }

        // Bracket invariant: mixture enthalpy at the lower end is below the target and at the
        // upper end is at least the target; bisection relies on enthalpy rising with temperature.
        double lowerTemperature = ReferenceTemperatureKelvin;
        double upperTemperature = MaximumCorrelationTemperatureKelvin;
        // Sixty-four halvings shrink the 5701.85 K bracket by a factor of 2^64, below double
        // precision at these magnitudes, so the loop runs to a fixed count instead of testing a
        // tolerance.
        for (int iteration = 0; iteration < 64; iteration++)
        {
            double midpoint = 0.5d * (lowerTemperature + upperTemperature);
            double midpointEnthalpy = GetMixtureSpecificEnthalpyKjPerKg(
                composition,
                midpoint);
            if (midpointEnthalpy < targetSpecificEnthalpyKjPerKg)
            {
                lowerTemperature = midpoint;
            }
            else
            {
                upperTemperature = midpoint;
            }
        }

        // Midpoint of the final bracket.
        return 0.5d * (lowerTemperature + upperTemperature);
    }

    /// <summary>
    /// Piecewise correlation for one species, with per-segment constant offsets that make molar
    /// enthalpy continuous and zero at the reference temperature.
    /// </summary>
    private sealed class SpeciesCorrelation
    {
        private readonly double _molecularWeightKgPerKmol;
        private readonly ShomateSegment[] _segments;
        /// <summary>
        /// Entry 0 stays at its default of zero; each later entry is filled once in the
        /// constructor.
        /// </summary>
        private readonly double[] _segmentMolarEnthalpyOffsetsKjPerMol;
        /// <summary>
        /// Anchored segment-0 enthalpy at 298.15 K, subtracted from every result so the datum is
        /// zero.
        /// </summary>
        private readonly double _referenceMolarEnthalpyKjPerMol;

        public SpeciesCorrelation(
            double molecularWeightKgPerKmol,
            params ShomateSegment[] segments)
        {
            _molecularWeightKgPerKmol = molecularWeightKgPerKmol;
            _segments = segments;
            // Offsets are built in order because each one depends on the previous segment's
            // already-anchored boundary value.
            _segmentMolarEnthalpyOffsetsKjPerMol = new double[segments.Length];

            // NIST WebBook Shomate coefficients are continuous in enthalpy at
            // segment boundaries but not necessarily exactly continuous to the
            // displayed six significant digits. Anchor consecutive segments at
            // those boundaries so both the mixture and its inverse remain exactly
            // continuous across adjacent correlations.
            for (int segmentIndex = 1; segmentIndex < segments.Length; segmentIndex++)
            {
                double boundaryTemperature = segments[segmentIndex - 1].UpperTemperatureKelvin;
                double previousBoundaryEnthalpy =
                    segments[segmentIndex - 1].GetMolarEnthalpyKjPerMol(boundaryTemperature) +
                    _segmentMolarEnthalpyOffsetsKjPerMol[segmentIndex - 1];
                double rawBoundaryEnthalpy =
                    segments[segmentIndex].GetMolarEnthalpyKjPerMol(boundaryTemperature);
                // Offset equals previous anchored enthalpy minus this segment's raw enthalpy at
                // the shared boundary, so evaluating either segment there gives the same value.
                _segmentMolarEnthalpyOffsetsKjPerMol[segmentIndex] =
                    previousBoundaryEnthalpy - rawBoundaryEnthalpy;
            }

            _referenceMolarEnthalpyKjPerMol =
                segments[0].GetMolarEnthalpyKjPerMol(ReferenceTemperatureKelvin) +
                _segmentMolarEnthalpyOffsetsKjPerMol[0];
        }

        public double GetSpecificEnthalpyKjPerKg(double temperatureKelvin)
        {
            if (temperatureKelvin == ReferenceTemperatureKelvin)
            {
                // The physical state at the reference temperature is the zero
                // enthalpy datum, rather than an arbitrary segment offset whose
                // last coefficient is rounded in the NIST WebBook table.
                return 0d;
            }

            // At an exact boundary the lower segment is chosen; the offsets make the upper segment
            // agree there.
            int segmentIndex = SelectSegmentIndex(temperatureKelvin);
            // Example for nitrogen: an anchored molar difference of 1 kJ/mol gives 1000 / 28.0134
            // ≈ 35.70 kJ/kg.
            double molarEnthalpyKjPerMol =
                _segments[segmentIndex].GetMolarEnthalpyKjPerMol(temperatureKelvin) +
                _segmentMolarEnthalpyOffsetsKjPerMol[segmentIndex] -
                _referenceMolarEnthalpyKjPerMol;

            // H/MW yields kJ/kg because H is in kJ/mol and MW is in kg/kmol.
            return molarEnthalpyKjPerMol * 1000d / _molecularWeightKgPerKmol;
        }

        /// <summary>
        /// No offset is applied because offsets are constants and do not change the temperature
        /// derivative; example: 29.1 J/(mol·K) / 28.0134 ≈ 1.04 kJ/(kg·K).
        /// </summary>
        public double GetSpecificHeatCapacityKjPerKgKelvin(double temperatureKelvin)
        {
            ShomateSegment segment = _segments[SelectSegmentIndex(temperatureKelvin)];

            // Cp/MW yields kJ/(kg·K) because Cp is in J/(mol·K) and MW is
            // in kg/kmol.
            return segment.GetMolarHeatCapacityJPerMolKelvin(temperatureKelvin) /
                _molecularWeightKgPerKmol;
        }

        /// <summary>
        /// Returns the first segment whose upper bound is at or above the temperature, so
        /// temperatures below the lowest range use segment 0.
        /// </summary>
        private int SelectSegmentIndex(double temperatureKelvin)
        {
            for (int segmentIndex = 0; segmentIndex < _segments.Length; segmentIndex++)
            {
                if (temperatureKelvin <= _segments[segmentIndex].UpperTemperatureKelvin)
                {
                    return segmentIndex;
                }
            }

            // Temperatures above 6000 K fall through to the last segment and are extrapolated from
            // it.
            return _segments.Length - 1;
        }
    }

    /// <summary>
    /// One temperature range of a Shomate fit: upper bound, coefficients A through F, and the H
    /// constant subtracted to give enthalpy relative to the standard state.
    /// </summary>
    private sealed record ShomateSegment(
        double UpperTemperatureKelvin,
        double A,
        double B,
        double C,
        double D,
        double E,
        double F,
        double H)
    {
        public double GetMolarHeatCapacityJPerMolKelvin(double temperatureKelvin)
        {
            // Coefficients are fitted in kilokelvin; at 1000 K, t = 1 and heat capacity reduces to
            // A + B + C + D + E.
            double t = temperatureKelvin / 1000d;
            double t2 = t * t;
            return A + B * t + C * t2 + D * t2 * t + E / t2;
        }

        public double GetMolarEnthalpyKjPerMol(double temperatureKelvin)
        {
            // NIST Shomate enthalpy expression. The integration constant H is
            // offset by each species' correlation so its standard-state
            // enthalpy becomes zero at the air/fuel-gas reference temperature.
            double t = temperatureKelvin / 1000d;
            double t2 = t * t;
            double t3 = t2 * t;
            double t4 = t3 * t;
            // Integral of the heat capacity polynomial in t, giving kJ/mol because A to E are per
            // kilokelvin.
            return A * t + B * t2 / 2d + C * t3 / 3d + D * t4 / 4d - E / t + F - H;
        }
    }
}
