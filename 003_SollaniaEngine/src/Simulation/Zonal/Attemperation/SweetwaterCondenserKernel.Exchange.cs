namespace Sollania.Engine.Simulation.Zonal.Attemperation;

using Thermo = Sollania.Engine.Simulation.Zonal.Thermodynamics;

internal sealed partial class SweetwaterCondenserKernel
{
   /// <summary>
   /// Counterflow exchange for one condensate outlet enthalpy. The extracted drum steam gives up
   /// desuperheating, condensing and subcooling duty, in that order from the hot end; the
   /// feedwater enters at the cold end. Each section needs Q/LMTD of conductance. The margin is the
   /// smaller of the spare conductance over the available UA and the approach excess over the
   /// minimum approach scaled by 100 K, so it grows with the outlet enthalpy and is negative when
   /// the exchange cannot be met.
   /// </summary>
   CondenserExchange Exchange(in CondenserContext c, double flow, double pressure, double outlet, Thermo.SaturatedEnthalpyProperties hot, ref WaterSupplyWork work)
   {
      work.Exchanges++;
      double inlet = c.Drum.VaporSpecificEnthalpyKjPerKg, feed = c.Input.FeedwaterMassFlowKgPerSecond, drumPressure = c.Input.DrumPressureKpaAbsolute;
      // Steam throttled to a lower pressure may arrive wet or superheated; only the part above the
      // saturated vapour enthalpy is desuperheating duty.
      double subcooling = flow * (hot.LiquidSpecificEnthalpyKjPerKg - outlet);
      double condensation = flow * (Math.Min(inlet, hot.VaporSpecificEnthalpyKjPerKg) - hot.LiquidSpecificEnthalpyKjPerKg);
      double desuperheating = flow * Math.Max(0d, inlet - hot.VaporSpecificEnthalpyKjPerKg);
      // Feedwater enthalpy after each section, counted from the cold end.
      double cold1 = c.Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg + subcooling / feed;
      double cold2 = cold1 + condensation / feed, cold3 = cold2 + desuperheating / feed;
      double t1 = Temperature(drumPressure, cold1, c.Drum, ref work), t2 = Temperature(drumPressure, cold2, c.Drum, ref work);
      double t3 = desuperheating > 0d ? Temperature(drumPressure, cold3, c.Drum, ref work) : t2;
      double hotOut = Temperature(pressure, outlet, hot, ref work), hotIn = desuperheating > 0d ? Temperature(pressure, inlet, hot, ref work) : hot.TemperatureKelvin;
      CondenserThermalSection Section(CondenserThermalPhase phase, double duty, double hotEnd, double coldEnd)
      {
         double approach = Math.Min(hotEnd, coldEnd);
         double required = duty <= 0d ? 0d : approach > 0d ? duty / LogMeanTemperatureDifference(hotEnd, coldEnd) : double.PositiveInfinity;
         return new(phase, Math.Max(0d, duty), required, approach);
      }
      var sub = Section(CondenserThermalPhase.Subcooling, subcooling, hot.TemperatureKelvin - t1, hotOut - c.ColdTemperature);
      var cond = Section(CondenserThermalPhase.Condensation, condensation, hot.TemperatureKelvin - t2, hot.TemperatureKelvin - t1);
      var des = Section(CondenserThermalPhase.Desuperheating, desuperheating, hotIn - t3, hot.TemperatureKelvin - t2);
      double approach = Math.Min(sub.MinimumApproachKelvin, Math.Min(cond.MinimumApproachKelvin, desuperheating > 0d ? des.MinimumApproachKelvin : double.PositiveInfinity));
      double ua = sub.RequiredConductanceKwPerKelvin + cond.RequiredConductanceKwPerKelvin + des.RequiredConductanceKwPerKelvin;
      double approachMargin = (approach - parameters.MinimumApproachKelvin) / 100d;
      double capacityMargin = double.IsFinite(ua) ? (parameters.OverallConductanceKwPerKelvin - ua) / parameters.OverallConductanceKwPerKelvin : -1d;
      double margin = Math.Min(approachMargin, capacityMargin);
      var limit = approachMargin < 0d ? SweetwaterCondenserRestriction.NoCoolingApproach
         : capacityMargin < 0d ? SweetwaterCondenserRestriction.CondenserCapacity : SweetwaterCondenserRestriction.None;
      return new CondenserExchange(double.IsFinite(ua) ? ua : 0d, approach, margin, limit, sub, cond, des);
   }
}
