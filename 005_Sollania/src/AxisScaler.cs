/*
 * Picks rounded axis bounds and tick spacing for a radial gauge from a raw value range.
 * GaugeAutoScaler.Apply divides the range by the wanted tick count and snaps that step to 1, 2,
 * 2.5, 5 or 10 times a power of ten via AxisScaler.NiceNumber. It then widens the bounds to whole
 * steps with NiceFloor and NiceCeil, and can trim a bound back one step when its overshoot is
 * small. Finally it counts the major ticks, chooses display decimals, writes all of this to the
 * gauge and returns the same figures in a Result.
 */
namespace Sollania
{
    public static class AxisScaler
    {
        /// <summary>
        /// Splits x into a mantissa f in [1,10) and a power of ten. With round set, f snaps to the
        /// nearest nice value (37 gives f 3.7, hence 50); otherwise it goes to the next nice value
        /// at or above f. Non-positive input returns 0.
        /// </summary>
        public static double NiceNumber(double x, bool round)
        {
            if (x <= 0) return 0;
            double exp = System.Math.Floor(System.Math.Log10(x));
            double f = x / System.Math.Pow(10, exp);
            double nf;
            if (round) { if (f < 1.5) nf = 1; else if (f < 2.25) nf = 2; else if (f < 3.5) nf = 2.5; else if (f < 7.5) nf = 5; else nf = 10; }
            else { if (f <= 1) nf = 1; else if (f <= 2) nf = 2; else if (f <= 2.5) nf = 2.5; else if (f <= 5) nf = 5; else nf = 10; }
            return nf * System.Math.Pow(10, exp);
        }
        /// <summary>
        /// A zero step leaves the value unchanged instead of dividing by zero.
        /// </summary>
        public static double NiceCeil(double value, double step) => step == 0 ? value : System.Math.Ceiling(value / step) * step;
        public static double NiceFloor(double value, double step) => step == 0 ? value : System.Math.Floor(value / step) * step;
        /// <summary>
        /// Counts the decimals needed to print multiples of step: 0.25 gets 1 from its power of ten
        /// plus 1 because its mantissa is 2.5, so 2.
        /// </summary>
        public static int DecimalsFromStep(double step)
        {
            if (step <= 0) return 0; double exp = System.Math.Log10(step);
            int dec = System.Math.Max(0, -(int)System.Math.Floor(exp));
            double f = step / System.Math.Pow(10, System.Math.Floor(System.Math.Log10(step)));
            if (System.Math.Abs(f - 2.5) < 1e-12) dec++;
            return dec;
        }
        public static string FormatTick(double value, int decimals) => value.ToString("F" + decimals);
    }
    public static class GaugeAutoScaler
    {
        public sealed class Result
        {
            public double MinNice { get; init; }
            public double MaxNice { get; init; }
            public double Step { get; init; }
            public int MajorCount { get; init; }
            public int Decimals { get; init; }
        }

        public static Result Apply(RadialGauge g, double minValue, double maxValue,
                                   int desiredMajorTicks = 11,
                                   bool clampSmallOverflow = true,
                                   string unitText = null,
                                   int? forceDecimals = null)
        {
            // Normalize min and max in spite of caller order.
            if (maxValue < minValue)
            {
                var tmp = maxValue;
                maxValue = minValue;
                minValue = tmp;
            }

            if (desiredMajorTicks < 2) desiredMajorTicks = 2;
            // The floor keeps the step positive when min equals max.
            double initialRange = System.Math.Max(1e-12, maxValue - minValue);
            double roughStep = initialRange / (desiredMajorTicks - 1);

            double niceStep = AxisScaler.NiceNumber(roughStep, true);
            double niceMin = AxisScaler.NiceFloor(minValue, niceStep);
            double niceMax = AxisScaler.NiceCeil(maxValue, niceStep);

            if (clampSmallOverflow)
            {
                double span = niceMax - niceMin;
                if (span > 0)
                {
                    double leftOv = niceMin - minValue;
                    double rightOv = niceMax - maxValue;
                    // A bound that overshoots the data by under 5% of the span is pulled back one
                    // step, so the display can end inside the data. For example, 0 to 97 with 11
                    // ticks gives step 10 and bounds 0 to 100, and the 3% overshoot drops the
                    // maximum to 90.
                    if (leftOv > 0 && leftOv / span < 0.05) niceMin += niceStep;
                    if (rightOv > 0 && rightOv / span < 0.05) niceMax -= niceStep;
                }
            }

            // Rounding absorbs floating error in the division; 0 to 90 with step 10 gives 10
            // ticks.
            int majorCount = (int)System.Math.Round((niceMax - niceMin) / niceStep) + 1;
            // A collapsed range would yield a single tick, so two ticks spanning the whole range
            // are used instead.
            if (majorCount < 2)
            {
                majorCount = 2;
                niceStep = niceMax - niceMin;
            }

            int decimals = forceDecimals ?? CalculateOptimalDecimals(niceMin, niceMax);

            g.UseCustomDisplayRange = true;
            g.DisplayMinimum = niceMin;
            g.DisplayMaximum = niceMax;
            g.MajorTicks = majorCount;
            g.ValueFormat = "F" + decimals;
            if (!string.IsNullOrWhiteSpace(unitText)) g.UnitText = unitText;

            return new Result
            {
                MinNice = niceMin,
                MaxNice = niceMax,
                Step = niceStep,
                MajorCount = majorCount,
                Decimals = decimals
            };
        }

        // Overload for min == 0
        public static Result Apply(RadialGauge g,
                                   double maxValue,
                                   int desiredMajorTicks = 11,
                                   bool clampSmallOverflow = true,
                                   string unitText = null,
                                   int? forceDecimals = null)
            => Apply(g, 0, maxValue, desiredMajorTicks, clampSmallOverflow, unitText, forceDecimals);

        private static int CalculateOptimalDecimals(double minNice, double maxNice)
        {
            // Decimals follow the size of the largest absolute bound, not the step; 90 has
            // magnitude 2 and gets 1 decimal.
            double range = System.Math.Max(System.Math.Abs(minNice), System.Math.Abs(maxNice));
            if (range == 0) return 0;
            if (range < 1) return 2;

            int magnitude = (int)System.Math.Floor(System.Math.Log10(range)) + 1;
            return magnitude switch
            {
                1 => 2,  // 1-10 → 2 decimals
                2 => 1,  // 10-100 → 1 decimal
                _ => 0   // >100 → 0 decimals
            };
        }
    }
}
