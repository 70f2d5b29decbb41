/*
 * Determines how much drum steam a feedwater-cooled condenser can condense and at what outlet
 * state. Evaluate calls Prepare, which checks the inputs and stores drum saturation and feedwater
 * temperature limits in a CondenserContext. Evaluate then tries the largest allowed flow with
 * EvaluateAtFlow and, if that fails, brackets the flow between zero and that bound with a
 * false-position search. EvaluateAtFlow runs a similar inner search on condensate outlet enthalpy
 * through Exchange. Materialize turns the chosen candidate into a result and rechecks its energy
 * balance. A WaterSupplyWork value passed by ref counts property calls, flow trials and root
 * iterations throughout.
 */
namespace Sollania.Engine.Simulation.Zonal.Attemperation;

using Thermo = Sollania.Engine.Simulation.Zonal.Thermodynamics;
/// <summary>Owns immutable condenser parameters and evaluates condenser cases.</summary>
internal sealed partial class SweetwaterCondenserKernel
{
   /// <summary>
   /// Kelvin margin added to or subtracted from temperature limits so the subcooling and approach
   /// minimums are met strictly rather than only touched.
   /// </summary>
   const double Guard = 1e-7;
   readonly SweetwaterCondenserParameters parameters;
   internal SweetwaterCondenserParameters Parameters { get => parameters; }
   /// <summary>Validates and stores the immutable condenser kernel.</summary>
   public SweetwaterCondenserKernel(SweetwaterCondenserParameters parameters)
   {
      ArgumentNullException.ThrowIfNull(parameters);
      // Conductance and the two resistances need only be finite and non-negative. Maximum
      // condensate flow and the three minimum temperature differences must be strictly positive. A
      // zero conductance passes here, but Prepare then reports CondenserCapacity.
      Check(parameters.OverallConductanceKwPerKelvin); Check(parameters.MaximumCondensateMassFlowKgPerSecond, true); Check(parameters.SteamExtractionResistanceKpaPerMassFlowSquared); Check(parameters.ColdSideResistanceKpaPerMassFlowSquared); Check(parameters.MinimumApproachKelvin, true); Check(parameters.MinimumCondensateSubcoolingKelvin, true); Check(parameters.MinimumFeedwaterOutletSubcoolingKelvin, true);
      this.parameters = parameters;
   }
   /// <summary>
   /// Returns early with Restriction set at the first blocking condition. In that case Drum,
   /// ColdTemperature and ColdMaximumEnthalpy keep their default or zero values, so callers must
   /// test Restriction before using them.
   /// </summary>
   internal CondenserContext Prepare(SweetwaterCondenserInput input, ref WaterSupplyWork work)
   {
      Finite(input.DrumPressureKpaAbsolute); Finite(input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg); Check(input.FeedwaterMassFlowKgPerSecond); Check(input.RequestedCondensateMassFlowKgPerSecond); Check(input.AvailableDrumSteamMassFlowKgPerSecond);
      // Cold-side loss grows with the square of feedwater flow, for example resistance 0.5 and 10
      // kg/s give 50 kPa. It is stored for the result and plays no part in the solve.
      double coldPressureLoss = parameters.ColdSideResistanceKpaPerMassFlowSquared * input.FeedwaterMassFlowKgPerSecond * input.FeedwaterMassFlowKgPerSecond; Finite(coldPressureLoss);
      var prepared = new CondenserContext(this, input, default, 0d, 0d, coldPressureLoss, SweetwaterCondenserRestriction.None);
      var limit = SweetwaterCondenserRestriction.None;
      // The three zero-flow checks combine as flags so that several can be reported together;
      // negative values were already rejected by Check.
      if(input.RequestedCondensateMassFlowKgPerSecond == 0d) limit |= SweetwaterCondenserRestriction.NoDemand;
      if(input.FeedwaterMassFlowKgPerSecond == 0d) limit |= SweetwaterCondenserRestriction.NoCoolingFlow;
      if(input.AvailableDrumSteamMassFlowKgPerSecond == 0d) limit |= SweetwaterCondenserRestriction.InsufficientDrumSteam;
      if(limit != SweetwaterCondenserRestriction.None) { prepared.Restriction = limit; return prepared; }
      if(!ValidPressure(input.DrumPressureKpaAbsolute)) { prepared.Restriction = SweetwaterCondenserRestriction.InvalidPressure; return prepared; }
      try
      {
         Thermo.SaturatedEnthalpyProperties drum = Saturation(input.DrumPressureKpaAbsolute, ref work);
         // Feedwater enthalpy below the liquid enthalpy at 273.15 K and drum pressure cannot be
         // mapped to a temperature, so it is refused before the inversion.
         if(input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg < Enthalpy(input.DrumPressureKpaAbsolute, 273.15, ref work)) { prepared.Restriction = SweetwaterCondenserRestriction.InvalidThermodynamicState; return prepared; }
         double coldTemperature = Temperature(input.DrumPressureKpaAbsolute, input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg, drum, ref work);
         // Feedwater must be subcooled liquid at drum pressure to act as the cooling stream.
         if(input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg >= drum.LiquidSpecificEnthalpyKjPerKg || coldTemperature < 273.15) { prepared.Restriction = SweetwaterCondenserRestriction.FeedwaterNotLiquid; return prepared; }
         // Hottest allowed feedwater outlet, for example a 500 K drum and 5 K minimum subcooling
         // give 494.9999999 K. Feedwater already at or above it has no room to absorb heat.
         double maximumOutletTemperature = drum.TemperatureKelvin - parameters.MinimumFeedwaterOutletSubcoolingKelvin - Guard;
         if(coldTemperature >= maximumOutletTemperature) { prepared.Restriction = SweetwaterCondenserRestriction.FeedwaterOutletSubcooling; return prepared; }
         if(parameters.OverallConductanceKwPerKelvin == 0d) { prepared.Restriction = SweetwaterCondenserRestriction.CondenserCapacity; return prepared; }
         // ColdMaximumEnthalpy is the feedwater enthalpy at that outlet limit and caps the heat
         // each kilogram of feedwater can take.
         prepared.Drum = drum; prepared.ColdTemperature = coldTemperature; prepared.ColdMaximumEnthalpy = LiquidEnthalpy(input.DrumPressureKpaAbsolute, maximumOutletTemperature, drum, ref work);
         return prepared;
      }
      catch(ArgumentException) { prepared.Restriction = SweetwaterCondenserRestriction.InvalidThermodynamicState; return prepared; }
   }
   /// <summary>Evaluates a complete condenser case using only fluid and heat-transfer restrictions.</summary>
   public SweetwaterCondenserResult Evaluate(SweetwaterCondenserInput input)
   {
      var work = new WaterSupplyWork(); CondenserContext context = Prepare(input, ref work);
      if(context.Restriction != SweetwaterCondenserRestriction.None) return Materialize(context, default, context.Restriction, ref work);
      // Upper flow bound, for example requested 3, available 2 and maximum 5 give 2 kg/s, tagged
      // InsufficientDrumSteam below.
      double upper = Math.Min(input.RequestedCondensateMassFlowKgPerSecond, Math.Min(input.AvailableDrumSteamMassFlowKgPerSecond, parameters.MaximumCondensateMassFlowKgPerSecond));
      var limit = SweetwaterCondenserRestriction.None;
      // Flags are set only when the bound actually cuts below the request. A tie between available
      // steam and the maximum sets both flags.
      if(upper < input.RequestedCondensateMassFlowKgPerSecond){ if(upper == input.AvailableDrumSteamMassFlowKgPerSecond) limit |= SweetwaterCondenserRestriction.InsufficientDrumSteam; if(upper == parameters.MaximumCondensateMassFlowKgPerSecond) limit |= SweetwaterCondenserRestriction.MaximumCondensateFlow; }
      CondenserCandidate highCandidate = EvaluateAtFlow(context, upper, ref work);
      if(highCandidate.IsAdmissible) return Materialize(context, highCandidate, limit, ref work);
      // The bracket starts with zero flow on the admissible side, given a nominal margin of 1, and
      // the failed upper flow on the other side. admissible stays default until a trial passes, so
      // convergence without any passing trial yields a zero-flow result.
      double lowFlow = 0d, highFlow = upper; double lowMargin = 1d; double highMargin = highCandidate.Margin; CondenserCandidate admissible = default; var highLimit = highCandidate.Restriction; bool? lastLow = null;
      const int iterationLimit = 48; const double rootCapacityTolerance = 1e-11;
      for(int i = 0; i < iterationLimit; i++)
      {
         work.Roots++; double flow = Trial(lowFlow, highFlow, lowMargin, highMargin, i);
         CondenserCandidate candidate = EvaluateAtFlow(context, flow, ref work);
         // Illinois-style step: when the same side is replaced twice in a row, the opposite end's
         // margin is halved so that the interpolation keeps shrinking the bracket.
         if(candidate.IsAdmissible){ lowFlow = flow; lowMargin = candidate.Margin; admissible = candidate; if(lastLow == true) highMargin *= .5; } else { highFlow = flow; highMargin = candidate.Margin; highLimit = candidate.Restriction; if(lastLow == false) lowMargin *= .5; }
         lastLow = candidate.IsAdmissible;
         // Stops when the bracket is narrower than 1e-10 times max(1, upper), for example 2e-10
         // kg/s for upper 2, or when the best admissible margin is nearly zero. The restriction
         // from the last failing trial is reported with the bound flags.
         if((highFlow - lowFlow) <= 1e-10 * Math.Max(1d, upper) || (admissible.IsAdmissible && admissible.Margin <= rootCapacityTolerance)) return Materialize(context, admissible, limit | highLimit, ref work);
      }
      throw new SweetwaterCondenserConvergenceException("Condenser admission exhausted its bounded solve.");
   }
   /// <summary>Solves the enthalpy and finite exchange equalities at a positive flow.</summary>
   internal CondenserCandidate EvaluateAtFlow(in CondenserContext context, double flow, ref WaterSupplyWork work)
   {
      // A context carries the values precomputed by the kernel that prepared it, so a context from
      // another kernel is refused.
      if(!ReferenceEquals(context.Owner, this)) throw new ArgumentException("Foreign condenser context.");
      // Flow must be strictly positive. Evaluate always passes a positive flow, because Prepare
      // refuses zero requests and the maximum is positive.
      Check(flow, true); work.Flows++;
      if(context.Restriction != SweetwaterCondenserRestriction.None) return Failed(context.Restriction,-1d);
      double maximum = Math.Min(context.Input.RequestedCondensateMassFlowKgPerSecond, Math.Min(context.Input.AvailableDrumSteamMassFlowKgPerSecond, parameters.MaximumCondensateMassFlowKgPerSecond));
      // Negative margins scale with the excess flow so that the outer search can interpolate on
      // them.
      if(flow > maximum) return Failed(SweetwaterCondenserRestriction.MaximumCondensateFlow, (maximum-flow)/Math.Max(1d,maximum));
      // Extraction pressure falls with the square of flow, for example 1000 kPa, resistance 2 and
      // 3 kg/s give 982 kPa.
      double pressure = context.Input.DrumPressureKpaAbsolute - parameters.SteamExtractionResistanceKpaPerMassFlowSquared*flow*flow;
      if(!ValidPressure(pressure)) return Failed(SweetwaterCondenserRestriction.InvalidPressure,-1d);
      try
      {
         // With no pressure drop, the saturation data cached in the context is reused instead of
         // calling the property routine again.
         Thermo.SaturatedEnthalpyProperties hot = pressure == context.Input.DrumPressureKpaAbsolute ? context.Drum : Saturation(pressure, ref work);
         double hotMaximum = hot.TemperatureKelvin - parameters.MinimumCondensateSubcoolingKelvin - Guard;
         double coldMinimum = context.ColdTemperature + parameters.MinimumApproachKelvin + Guard;
         // The condensate must stay both the minimum subcooling below saturation and the minimum
         // approach above the feedwater inlet; an empty window fails here.
         if(hotMaximum <= coldMinimum || hotMaximum <= 273.15) return Failed(SweetwaterCondenserRestriction.NoCoolingApproach,(hotMaximum-coldMinimum)/100d);
         if(context.Drum.VaporSpecificEnthalpyKjPerKg <= hot.LiquidSpecificEnthalpyKjPerKg) return Failed(SweetwaterCondenserRestriction.InvalidThermodynamicState,-1d);
         double low = LiquidEnthalpy(pressure, coldMinimum, hot, ref work);
         // Lowest condensate enthalpy the feedwater can accept, since flow times (drum vapor minus
         // outlet) cannot exceed feedwater flow times its headroom. For example, headroom 100
         // kJ/kg, 10 kg/s feedwater and 1 kg/s steam give drum vapor enthalpy minus 1000.
         double desuperheatOutlet = context.Drum.VaporSpecificEnthalpyKjPerKg - (context.ColdMaximumEnthalpy-context.Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg)*context.Input.FeedwaterMassFlowKgPerSecond/flow;
         var extra = desuperheatOutlet > low ? SweetwaterCondenserRestriction.Desuperheating : SweetwaterCondenserRestriction.None;
         low = Math.Max(low, desuperheatOutlet);
         double high = LiquidEnthalpy(pressure, hotMaximum, hot, ref work);
         // No outlet enthalpy satisfies both the approach limit and the feedwater cap. The margin
         // is the gap converted to feedwater terms and scaled.
         if(low > high) return Failed(SweetwaterCondenserRestriction.FeedwaterOutletSubcooling, (high-low)*flow/context.Input.FeedwaterMassFlowKgPerSecond/2000d);
         double highSubcooling=(hotMaximum-coldMinimum)/100d;
         // If the lowest allowed outlet already satisfies the exchange, it is accepted directly,
         // since it releases the most heat for this flow.
         CondenserExchange lowExchange = Exchange(context,flow,pressure,low,hot,ref work); if(lowExchange.Margin >= 0d) return new(flow,pressure,low,hot,lowExchange,Math.Min(highSubcooling,CapacityMargin(context,flow,high)),extra);
         // If even the highest allowed outlet fails the exchange, no outlet enthalpy at this flow
         // can succeed.
         CondenserExchange highExchange = Exchange(context,flow,pressure,high,hot,ref work); if(highExchange.Margin < 0d) return Failed(highExchange.Limit,highExchange.Margin);
         double lowMargin = lowExchange.Margin, highMargin = highExchange.Margin, admissibleMargin = Math.Min(highSubcooling,Math.Min(CapacityMargin(context,flow,high),highExchange.Margin)); bool? lowSign=null;
         const int iterationLimit = 48; const double enthalpyTolerance = 1e-8; const double capacityTolerance = 1e-9;
         for(int iteration=0; iteration < iterationLimit; iteration++)
         {
            work.Roots++; double value = Trial(low,high,lowMargin,highMargin,iteration); CondenserExchange candidate = Exchange(context,flow,pressure,value,hot,ref work);
            // The high end always keeps a non-negative exchange margin, so the returned enthalpy
            // is the lowest one found that the exchanger can achieve.
            if(candidate.Margin < 0d){ low=value; lowMargin=candidate.Margin; if(lowSign==true) highMargin *= .5; }
            else { high=value; highMargin=candidate.Margin; highExchange=candidate; if(lowSign==false) lowMargin *= .5; }
            lowSign = candidate.Margin < 0d;
            // && binds before ||, so the second test accepts a high end whose margin is
            // non-negative and below the tolerance. The restriction returned is the exchange
            // limit, not the Desuperheating flag.
            if((high-low) <= enthalpyTolerance || highExchange.Margin >= 0d && highExchange.Margin < capacityTolerance) return new(flow,pressure,high,hot,highExchange,admissibleMargin,highExchange.Limit);
         }
         throw new SweetwaterCondenserConvergenceException("Condenser enthalpy solve exhausted its bounded iterations.");
      }
      catch(ArgumentException) { return Failed(SweetwaterCondenserRestriction.InvalidThermodynamicState,-1d); }
   }
   /// <summary>
   /// Margin is capped at -1e-14 so a failed candidate is always strictly negative, which both
   /// searches rely on as their sign test.
   /// </summary>
   static CondenserCandidate Failed(SweetwaterCondenserRestriction restriction,double margin)=>new(0d,0d,0d,default,default,Math.Min(-1e-14,margin),restriction);
   /// <summary>
   /// Feedwater headroom left after absorbing the condensing duty, scaled by 2000 and floored at
   /// 1e-12 so that it stays positive.
   /// </summary>
   static double CapacityMargin(in CondenserContext c,double flow,double outlet) => Math.Max(1e-12,(c.ColdMaximumEnthalpy-c.Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg-flow*(c.Drum.VaporSpecificEnthalpyKjPerKg-outlet)/c.Input.FeedwaterMassFlowKgPerSecond)/2000d);

   /// <summary>
   /// Heat is flow times (drum vapor minus outlet enthalpy), added to the feedwater per kilogram.
   /// For example, 2 kg/s, 2800 and 800 kJ/kg give 4000 kW, which raises 20 kg/s of feedwater by
   /// 200 kJ/kg.
   /// </summary>
   internal SweetwaterCondenserResult Materialize(in CondenserContext c,in CondenserCandidate candidate,SweetwaterCondenserRestriction limit, ref WaterSupplyWork work)
   {
      if(!ReferenceEquals(c.Owner,this)) throw new ArgumentException("Foreign condenser context.");
      bool ok = candidate.IsAdmissible; double flow = ok?candidate.Flow:0d; double q = ok?flow*(c.Drum.VaporSpecificEnthalpyKjPerKg-candidate.OutletEnthalpy):0d; double feedwater = ok?c.Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg+q/c.Input.FeedwaterMassFlowKgPerSecond:c.Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg;
      // The desuperheating section is listed only when it carries heat. The vapor fraction of drum
      // steam at extraction pressure is null when the drum vapor enthalpy exceeds saturated vapor
      // enthalpy there.
      SweetwaterCondenserState? state=null; if(ok){ var sections=candidate.Exchange.Desuperheating.HeatTransferKw>0d?System.Collections.Immutable.ImmutableArray.Create(candidate.Exchange.Subcooling,candidate.Exchange.Condensation,candidate.Exchange.Desuperheating):System.Collections.Immutable.ImmutableArray.Create(candidate.Exchange.Subcooling,candidate.Exchange.Condensation); double? vapor=c.Drum.VaporSpecificEnthalpyKjPerKg>candidate.Hot.VaporSpecificEnthalpyKjPerKg?null:(c.Drum.VaporSpecificEnthalpyKjPerKg-candidate.Hot.LiquidSpecificEnthalpyKjPerKg)/(candidate.Hot.VaporSpecificEnthalpyKjPerKg-candidate.Hot.LiquidSpecificEnthalpyKjPerKg); state=new(candidate.Pressure,c.Drum.VaporSpecificEnthalpyKjPerKg,Temperature(candidate.Pressure,c.Drum.VaporSpecificEnthalpyKjPerKg,candidate.Hot,ref work),vapor,candidate.OutletEnthalpy,Temperature(candidate.Pressure, candidate.OutletEnthalpy,candidate.Hot, ref work),c.ColdTemperature,Temperature(c.Input.DrumPressureKpaAbsolute,feedwater,c.Drum,ref work),candidate.Exchange.MinimumApproach,sections); }
      var result=new SweetwaterCondenserResult(c.Input,limit|(ok?candidate.Restriction:c.Restriction),flow,feedwater,q,parameters.OverallConductanceKwPerKelvin,ok?candidate.Exchange.Ua:0d,c.ColdPressureLoss,state){Work=work.Snapshot};
      // Cold, hot and extraction energy residuals above 1e-6 kW, or non-positive heat or UA, throw
      // instead of returning an inconsistent result.
      if(ok && (!double.IsFinite(q) || q <= 0d || !double.IsFinite(candidate.Exchange.Ua) || candidate.Exchange.Ua <= 0d || Math.Abs(result.ColdSideEnergyResidualKw) > 1e-6 || Math.Abs(result.HotSideEnergyResidualKw) > 1e-6 || Math.Abs(result.ExtractionEnergyResidualKw) > 1e-6)) throw new SweetwaterCondenserConvergenceException("Condenser candidate cannot represent its local energy balance accurately.");
      return result;
   }
   /// <summary>
   /// The false-position fraction is fLow/(fLow-fHigh), for example low 0, high 4, fLow 1 and fHigh
   /// -3 give 0.25 and x = 1. It falls back to the midpoint when the fraction is not strictly
   /// inside (0,1), from iteration 36 on, or when x lands on an end.
   /// </summary>
   internal static double Trial(double low,double high,double fLow,double fHigh, int iteration) { double candidate=fLow/(fLow-fHigh); if(!double.IsFinite(candidate) || candidate<=0d || candidate>=1d || iteration>=36) candidate=.5; double x=low+Math.Clamp(candidate,1e-12,.999999999999)*(high-low); return x>low && x<high?x:low+(high-low)/2d; }
   /// <summary>
   /// Inverts temperature to enthalpy by bracketed secant between the 273.15 K liquid enthalpy and
   /// the saturated liquid enthalpy, starting from Enthalpy(p, target). The first step assumes
   /// about 5 kJ/kg per kelvin. It stops within 1e-9 K or throws after 24 steps.
   /// </summary>
   internal static double LiquidEnthalpy(double pressure,double target,Thermo.SaturatedEnthalpyProperties sat, ref WaterSupplyWork work){if(target <= 273.15 || target >= sat.TemperatureKelvin) throw new ArgumentOutOfRangeException(nameof(target));double low=Enthalpy(pressure, 273.15,ref work),high=sat.LiquidSpecificEnthalpyKjPerKg,value=Enthalpy(pressure,target,ref work),old=value,oldError=0d;for(int i=0;i<24;i++){work.Roots++;double error=Temperature(pressure,value,sat,ref work)-target; if(Math.Abs(error)<=1e-9)return value;if(error<0)low=value; else high=value;double secant=i==0||error==oldError?value-error*5d:value-error*(value-old)/(error-oldError);old=value;oldError=error;value=secant>low&&secant<high?secant:low+(high-low)/2d;}throw new SweetwaterCondenserConvergenceException("Condenser liquid inversion exhausted its bounded iterations.");}
   /// <summary>
   /// When the two differences are within about 0.1 percent, a series in their relative gap
   /// replaces the logarithm form to avoid cancellation. For example, 10 and 10.01 give mean 10.005
   /// and ratio -0.0005.
   /// </summary>
   internal static double LogMeanTemperatureDifference(double first,double second) { Check(first, true); Check(second, true); double mean=first/2d+second/2d,ratio=(first/2d-second/2d)/mean; if(Math.Abs(ratio)<1e-3){double r2=ratio*ratio;return mean*(1d-r2/3d-4d*r2*r2/45d-44d*r2*r2*r2/945d);}return (first-second)/(Math.Log(first)-Math.Log(second));}
   /// <summary>
   /// One saturation call is counted as three property evaluations.
   /// </summary>
   internal static Thermo.SaturatedEnthalpyProperties Saturation(double p, ref WaterSupplyWork work){work.If97+=3;return Thermo.SeuIf97PrimitiveAdapter.EvaluateSaturatedEnthalpiesAtPressure(p);}
   internal static double Enthalpy(double p,double t, ref WaterSupplyWork work){work.If97++;return Thermo.SeuIf97PrimitiveAdapter.EvaluateEnthalpyFromPressureTemperature(p,t);}
   /// <summary>
   /// Inside the two-phase band the saturation temperature is returned without a property call or
   /// count.
   /// </summary>
   internal static double Temperature(double p,double h,Thermo.SaturatedEnthalpyProperties sat, ref WaterSupplyWork work){if(h>=sat.LiquidSpecificEnthalpyKjPerKg && h<=sat.VaporSpecificEnthalpyKjPerKg)return sat.TemperatureKelvin;work.If97++;return Thermo.SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(p,h);}
   /// <summary>
   /// Pressures are accepted from 0.612 kPa up to, but not including, 22064 kPa.
   /// </summary>
   internal static bool ValidPressure(double p)=>double.IsFinite(p) && p>=0.612 && p<22064d;
   internal static void Finite(double value){if(!double.IsFinite(value))throw new ArgumentOutOfRangeException(nameof(value));}
   /// <summary>
   /// positive selects a strict greater-than-zero test instead of a non-negative one.
   /// </summary>
   internal static void Check(double value,bool positive=false){Finite(value);if(positive?value<=0:value<0)throw new ArgumentOutOfRangeException(nameof(value));}
}
