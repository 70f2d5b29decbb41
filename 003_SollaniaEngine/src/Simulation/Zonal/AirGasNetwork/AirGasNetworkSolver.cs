/*
 * Finds steady air and flue-gas flows along a fixed 17-component path from ambient intake to stack
 * top, where parallel bagasse and gas branches feed the furnace. Only two unknowns are iterated:
 * the bagasse and gas mass flows. For a trial pair, Evaluate marches static pressure forward from
 * ambient through the air side and backward from stack-top atmosphere through the exhaust side.
 * Each branch residual is the furnace pressure mismatch between the two marches. A damped Newton
 * loop with a central-difference 2×2 Jacobian drives both residuals below tolerance. Materialize
 * then rechecks every component balance, Mach number and domain into a result. The working arrays
 * are instance state, so each call overwrites the previous call's values.
 */
using System; using System.Collections.Generic; using System.Linq;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;
internal sealed class AirGasNetworkSolver {
 /// <summary>
 /// _pressure is indexed by node and holds the current trial's static pressures. _hydro and
 /// _midpoint are indexed by component id and hold each component's hydrostatic factor and its
 /// square root. PrepareThermalCoefficients fixes them once per call.
 /// </summary>
 private readonly AirGasNetworkParameters _p; private int _evaluations; private AirGasOperatingPoint _point; private readonly double[] _pressure=new double[17],_hydro=new double[17],_midpoint=new double[17];
 private AirGasThermalBoundary? _thermal;
 internal AirGasNetworkSolver(AirGasNetworkParameters parameters)=>_p=parameters ?? throw new ArgumentNullException(nameof(parameters));

 internal AirGasNetworkResult Solve(AirGasThermalBoundary thermal,AirGasOperatingPoint point,AirGasFlowGuess? initialGuess=null){
  ArgumentNullException.ThrowIfNull(thermal,nameof(thermal)); Validate(point); _thermal=thermal; _point=point; _evaluations=0; PrepareThermalCoefficients();
  // With both fans stopped and no furnace gas transfer, zero flow is returned at once, with zero
  // iterations, if it already balances both residuals within 1e-8 Pa.
  if(point.ForcedDraftSpeedRatio==0&&point.InducedDraftSpeedRatio==0&&point.FurnaceGasMassTransferKgPerSecond==0&&Evaluate(0,0,out var z1,out var z2)&&Math.Max(Math.Abs(z1),Math.Abs(z2))<=1e-8)return Materialize(0,0,0);
  // Reference flows scale the default guess and the finite-difference steps. Each is the damper
  // opening when the damper is open and its loss coefficient is positive, else 1; an opening of
  // 0.4 on a lossy damper gives a 0.4 kg/s default.
  double bref=BranchScale(AirGasComponent.BagasseDamper,point.BagasseOpening), gref=BranchScale(AirGasComponent.GasDamper,point.GasOpening);
  var w=initialGuess ?? new AirGasFlowGuess(bref,gref); AirGasNetworkParameters.Finite(w.BagasseKgPerSecond); AirGasNetworkParameters.Finite(w.GasKgPerSecond);
  // A closed damper pins its branch flow to zero. An open branch with a zero guess restarts from
  // its reference so the Newton steps have a nonzero scale.
  if(point.BagasseOpening==0)w=w with{BagasseKgPerSecond=0}; if(point.GasOpening==0)w=w with{GasKgPerSecond=0};
  if(w.BagasseKgPerSecond==0&&point.BagasseOpening>0)w=w with{BagasseKgPerSecond=bref};
  if(w.GasKgPerSecond==0&&point.GasOpening>0)w=w with{GasKgPerSecond=gref};
  // Halves both flows up to 24 times until the marches succeed. If they never do, the first Newton
  // evaluation fails and reports it.
  int trials=0; while(trials++<24&&!Evaluate(w.BagasseKgPerSecond,w.GasKgPerSecond,out _,out _)){ w=new(w.BagasseKgPerSecond*0.5,w.GasKgPerSecond*0.5);}
  for(int k=0;k<_p.Options.MaximumIterations;k++){
   if(!Evaluate(w.BagasseKgPerSecond,w.GasKgPerSecond,out var F1,out var F2))return Failed(k,w.BagasseKgPerSecond,w.GasKgPerSecond,"Invalid trial pressures or local pressure iteration.");
   double F=Math.Max(Math.Abs(F1),Math.Abs(F2)); if(F<=_p.Options.PressureTolerancePa)return Materialize(k,w.BagasseKgPerSecond,w.GasKgPerSecond);
   // Steps are 1e-5 of the current flow but never below 1e-5 of the reference. A 0.02 kg/s guess
   // with reference 1 therefore uses 1e-5 kg/s rather than 2e-7.
   double hb=Math.Max(1e-5*bref,Math.Abs(w.BagasseKgPerSecond)*1e-5), hg=Math.Max(1e-5*gref,Math.Abs(w.GasKgPerSecond)*1e-5);
   if(!Evaluate(w.BagasseKgPerSecond+hb,w.GasKgPerSecond,out var f1p,out var f2p)||!Evaluate(w.BagasseKgPerSecond-hb,w.GasKgPerSecond,out var f1m,out var f2m)||!Evaluate(w.BagasseKgPerSecond,w.GasKgPerSecond+hg,out var g1p,out var g2p)||!Evaluate(w.BagasseKgPerSecond,w.GasKgPerSecond-hg,out var g1m,out var g2m))return Failed(k,w.BagasseKgPerSecond,w.GasKgPerSecond,"Cannot evaluate reduced Jacobian.");
   // a and c are the bagasse and gas residual slopes with respect to bagasse flow; b and d are the
   // slopes with respect to gas flow.
   double a=(f1p-f1m)/(2*hb),c=(f2p-f2m)/(2*hb),b=(g1p-g1m)/(2*hg),d=(g2p-g2m)/(2*hg); double det=a*d-b*c; if(!double.IsFinite(det)||Math.Abs(det)<1e-16)return Failed(k,w.BagasseKgPerSecond,w.GasKgPerSecond,"Singular reduced network; no unique branch operating point.");
   // Solves J·[db, dg] = −[F1, F2] by Cramer's rule. It then tries step fractions 1, 1/2, … 1/4096
   // (13 tries) and accepts the first that strictly lowers the larger residual. Closed branches
   // stay at zero throughout.
   double db=(-F1*d+b*F2)/det,dg=(c*F1-a*F2)/det; bool accepted=false; for(double lam=1;lam>=1.0/4096;lam*=0.5){ var b2=point.BagasseOpening==0?0:w.BagasseKgPerSecond+lam*db; var g2=point.GasOpening==0?0:w.GasKgPerSecond+lam*dg; if(Evaluate(b2,g2,out var n1,out var n2)&&Math.Max(Math.Abs(n1),Math.Abs(n2))<F){w=new(b2,g2);accepted=true;break;} }
   if(!accepted)return Failed(k+1,w.BagasseKgPerSecond,w.GasKgPerSecond,"Damped Newton failed to decrease the pressure residual.");
  }
  // Reached when every iteration accepted a step without meeting the pressure tolerance.
  return Failed(_p.Options.MaximumIterations,w.BagasseKgPerSecond,w.GasKgPerSecond,"Iteration budget exhausted.");
 }

 /// <summary>
 /// Runs one Evaluate at the given flows with no Newton iteration. On success it materializes
 /// without the closure check, so status is NoConvergence unless a domain limit gives
 /// OutsideDomain.
 /// </summary>
 internal AirGasNetworkResult EvaluateFlowTrial(AirGasThermalBoundary thermal,AirGasOperatingPoint point,AirGasFlowGuess flow){Validate(point);_thermal=thermal;_point=point;_evaluations=0;PrepareThermalCoefficients();return Evaluate(flow.BagasseKgPerSecond,flow.GasKgPerSecond,out _,out _)?Materialize(0,flow.BagasseKgPerSecond,flow.GasKgPerSecond,require:false):Failed(0,flow.BagasseKgPerSecond,flow.GasKgPerSecond,"Invalid prescribed-flow numerical trial.");}
 private double BranchScale(AirGasComponent damper,double opening)=>opening>0&&_p.Resistances[(int)damper].LossCoefficient>0?opening:1;
 /// <summary>
 /// Speeds and transfer must be non-negative. Openings must lie in 0 to 1 and not be NaN.
 /// </summary>
 private void Validate(AirGasOperatingPoint point){AirGasNetworkParameters.NonNegative(point.ForcedDraftSpeedRatio);AirGasNetworkParameters.NonNegative(point.InducedDraftSpeedRatio);AirGasNetworkParameters.NonNegative(point.FurnaceGasMassTransferKgPerSecond);if(double.IsNaN(point.BagasseOpening)||double.IsNaN(point.GasOpening)||point.BagasseOpening<0||point.BagasseOpening>1||point.GasOpening<0||point.GasOpening>1)throw new ArgumentOutOfRangeException(nameof(point));}
 /// <summary>
 /// exp(−g·Δz / mean R·T) is the isothermal barometric ratio across a component. A 10 m rise with
 /// R·T near 86100 J/kg (287 × 300 K) gives 0.99886, so 101325 Pa falls about 115 Pa. The square
 /// root is the same ratio to mid-height.
 /// </summary>
 private void PrepareThermalCoefficients(){foreach(var edge in _p.Topology.Connections){GetStates(edge,out var a,out var b);double r=0.5*(a.GasConstantJPerKgKelvin*a.TemperatureKelvin+b.GasConstantJPerKgKelvin*b.TemperatureKelvin);int id=(int)edge.Id;_hydro[id]=Math.Exp(-9.80665*(_p.ElevationsMetres[(int)edge.Outlet]-_p.ElevationsMetres[(int)edge.Inlet])/r);_midpoint[id]=Math.Sqrt(_hydro[id]);}}
 /// <summary>
 /// A branch residual is zero when the furnace pressure reached through that branch from the air
 /// side equals the furnace pressure reached backward from stack-top atmosphere.
 /// </summary>
 private bool Evaluate(double bagasse,double gas,out double rb,out double rg){_evaluations++;rb=rg=double.NaN;double burner=bagasse+gas,quaternary=burner+_point.FurnaceGasMassTransferKgPerSecond;_pressure[0]=_thermal!.AmbientPressurePa;
  // Path indices 0–3 run forward with the combined burner flow. Indices 16 down to 8 run backward
  // with the quaternary flow, leaving the exhaust-side furnace pressure in _pressure[7].
  for(int i=0;i<4;i++) if(!March(i,burner,true))return false;_pressure[16]=AmbientAt(AirGasNode.StackTop);for(int i=16;i>=8;i--) if(!March(i,quaternary,false))return false;
  // A closed branch is marched backward at zero flow only to set its plenum pressure. Its residual
  // becomes 100 × its flow, which steers Newton to zero flow there.
  var furnace=_pressure[7];if(_point.BagasseOpening==0){ if(!March(5,0,false))return false; rb=100*bagasse; } else { if(!March(4,bagasse,true)||!March(5,bagasse,true))return false; rb=_pressure[7]-furnace; }
  // Each forward branch march overwrites _pressure[7], so the saved furnace value is restored
  // before the gas branch and again before returning. Materialize reads the exhaust-side value.
  _pressure[7]=furnace; if(_point.GasOpening==0){ if(!March(7,0,false))return false; rg=100*gas; } else { if(!March(6,gas,true)||!March(7,gas,true))return false; rg=_pressure[7]-furnace; }
  _pressure[7]=furnace;return double.IsFinite(rb)&&double.IsFinite(rg);
 }
 /// <summary>
 /// Starts from the hydrostatic estimate and iterates the balance p_out = p_in·h + (q_in − q_out −
 /// loss + rise)·√h. Going forward it solves for p_out; going backward it solves for p_in.
 /// </summary>
 private bool March(int index,double mass,bool forward){var edge=_p.Topology.At(index);int up=(int)(forward?edge.Inlet:edge.Outlet),down=(int)(forward?edge.Outlet:edge.Inlet);double h=_hydro[(int)edge.Id],m=_midpoint[(int)edge.Id];_pressure[down]=forward?_pressure[up]*h:_pressure[up]/h;
  // Densities depend on the pressure being solved, so this is a fixed-point loop. It succeeds when
  // a pass changes the pressure by under 1e-8 Pa within 24 passes; a non-positive or non-finite
  // pressure fails the march.
  for(int iter=0;iter<24;iter++){double old=_pressure[down];if(old<=0||!double.IsFinite(old))return false;Terms(edge,mass,out _,out _,out double qi,out double qo,out double loss,out double rise);double r=(qi-qo-loss+rise)*m;double candidate=forward?_pressure[up]*h+r:(_pressure[up]-r)/h;if(candidate<=0||!double.IsFinite(candidate))return false;_pressure[down]=candidate;if(Math.Abs(candidate-old)<1e-8)return true;} return false;}
 /// <summary>
 /// Grate-and-bed and gas burner head use their inlet state on both sides. Their outlet density is
 /// therefore inlet gas at furnace pressure.
 /// </summary>
 private void GetStates(AirGasConnection edge,out AirGasThermalState inlet,out AirGasThermalState outlet){inlet=_thermal!.At(edge.Inlet);outlet=edge.Id is AirGasComponent.GrateAndBed or AirGasComponent.GasBurnerHead?inlet:_thermal.At(edge.Outlet);}
 /// <summary>
 /// Inlet dynamic pressure is dropped for reservoir inlets, and a zero opening gives zero loss. A
 /// stopped fan adds its stopped-loss coefficient to the passive loss, and fan rise uses inlet
 /// density. The induced-draft speed is read for every edge other than the forced-draft fan but
 /// matters only on fans.
 /// </summary>
 private void Terms(AirGasConnection edge,double mass,out double rhoi,out double rhoo,out double qi,out double qo,out double loss,out double rise){GetStates(edge,out var a,out var b);rhoi=AirGasComponentModels.Density(_pressure[(int)edge.Inlet],a);rhoo=AirGasComponentModels.Density(_pressure[(int)edge.Outlet],b);var r=_p.Resistances[(int)edge.Id];qi=r.InletIsReservoir?0:AirGasComponentModels.DynamicPressure(mass,rhoi,r.InletAreaSquareMetres);qo=AirGasComponentModels.DynamicPressure(mass,rhoo,r.OutletAreaSquareMetres);double o=edge.Id==AirGasComponent.BagasseDamper?_point.BagasseOpening:edge.Id==AirGasComponent.GasDamper?_point.GasOpening:1;var fan=edge.Id==AirGasComponent.ForcedDraftFan?_p.ForcedDraft:edge.Id==AirGasComponent.InducedDraftFan?_p.InducedDraft:null;double speed=edge.Id==AirGasComponent.ForcedDraftFan?_point.ForcedDraftSpeedRatio:_point.InducedDraftSpeedRatio;loss=o==0?0:AirGasComponentModels.PassiveLoss(mass,0.5*(rhoi+rhoo),r,o,fan is not null&&speed==0?fan.StoppedLossCoefficient:0);rise=fan is null?0:AirGasComponentModels.FanRise(mass,rhoi,speed,fan);}
 /// <summary>
 /// Atmospheric pressure at the node's height above the Ambient node, from the ambient thermal
 /// state.
 /// </summary>
 private double AmbientAt(AirGasNode node)=>AirGasComponentModels.Atmosphere(_thermal!.AmbientPressurePa,_p.ElevationsMetres[(int)node]-_p.ElevationsMetres[0],_thermal.Ambient);
 /// <summary>
 /// Each node result pairs absolute pressure with its difference from atmosphere at that node's
 /// elevation.
 /// </summary>
 private AirGasNetworkResult Materialize(int iterations,double b,double g,bool require=true){double quaternary=b+g+_point.FurnaceGasMassTransferKgPerSecond;var nodes=new AirGasNodeResult[17];for(int i=0;i<nodes.Length;i++)nodes[i]=new((AirGasNode)i,_pressure[i],_pressure[i]-AmbientAt((AirGasNode)i));var comps=new AirGasComponentResult[17];string diag=""; List<AirGasFanPressureLimit>? domainLimits=null;bool domain=false;double residual=0;
  // Path order sets each flow: 0–3 carry bagasse plus gas, 4–5 bagasse, 6–7 gas, the rest
  // quaternary. Mach uses √(γRT) at each end, and the pressure fraction is |Δp| / min(p). A fan
  // whose rise pushes the fraction over the limit is listed as a fan limit rather than marking the
  // domain, but it still sets the diagnostic. Later diagnostics overwrite earlier ones.
  for(int i=0;i<comps.Length;i++){var edge=_p.Topology.At(i);double mass=i<4?b+g:i<6?b:i<8?g:quaternary;GetStates(edge,out var ins,out var outs);Terms(edge,mass,out double rhoi,out double rhoo,out double qi,out double qo,out double loss,out double rise);double pu=_pressure[(int)edge.Inlet],pd=_pressure[(int)edge.Outlet],h=_hydro[(int)edge.Id];bool frozen=(edge.Id==AirGasComponent.BagasseDamper&&_point.BagasseOpening==0)||(edge.Id==AirGasComponent.GasDamper&&_point.GasOpening==0);double q=frozen?0:pd-pu*h-(qi-qo-loss+rise)*_midpoint[(int)edge.Id];residual=Math.Max(residual,Math.Abs(q));var r=_p.Resistances[(int)edge.Id];double u=r.InletIsReservoir?0:Math.Abs(mass)/(rhoi*r.InletAreaSquareMetres*Math.Sqrt(ins.HeatCapacityRatio*ins.GasConstantJPerKgKelvin*ins.TemperatureKelvin));double v=Math.Abs(mass)/(rhoo*r.OutletAreaSquareMetres*Math.Sqrt(outs.HeatCapacityRatio*outs.GasConstantJPerKgKelvin*outs.TemperatureKelvin));bool mach=Math.Max(u,v)>_p.Options.MaximumMach;double pressureFraction=Math.Abs(pd-pu)/Math.Min(pu,pd);bool pressureDomain=pressureFraction>_p.Options.MaximumPressureFraction;if(mach||pressureDomain)diag=$"{edge.Id}: low-speed/pressure domain exceeded.";domain|=mach;if(pressureDomain){if(edge.Id is AirGasComponent.ForcedDraftFan or AirGasComponent.InducedDraftFan&&pd>pu&&rise>0)(domainLimits??=new()).Add(new(edge.Id,pressureFraction,_p.Options.MaximumPressureFraction));else domain=true;}
   // A fan outside its characterized curve always marks the domain.
   if(edge.Id==AirGasComponent.ForcedDraftFan&&!AirGasComponentModels.FanInDomain(mass,rhoi,_point.ForcedDraftSpeedRatio,_p.ForcedDraft!)){diag="ForcedDraftFan: characterized curve domain exceeded.";domain=true;}if(edge.Id==AirGasComponent.InducedDraftFan&&!AirGasComponentModels.FanInDomain(mass,rhoi,_point.InducedDraftSpeedRatio,_p.InducedDraft!)){diag="InducedDraftFan: characterized curve domain exceeded.";domain=true;}comps[i]=new(edge.Id,edge.Inlet,edge.Outlet,mass,mass/rhoi,rhoi,rhoo,ins.TemperatureKelvin,outs.TemperatureKelvin,pu-pd,loss,rise,q,frozen);}
  // Any flow more negative than the flow tolerance counts as reverse flow.
  if(b<-_p.Options.FlowToleranceKgPerSecond||g<-_p.Options.FlowToleranceKgPerSecond||quaternary<-_p.Options.FlowToleranceKgPerSecond){diag="Reverse burner/exhaust flow is outside the L1 transport domain.";domain=true;}
  // The closure allows 1% slack over the Newton tolerance. Any diagnostic gives OutsideDomain. Fan
  // limits are returned only when no other domain condition was hit.
  if(require&&residual>_p.Options.PressureTolerancePa*1.01)return Failed(iterations,b,g,"Final component pressure closure failed.");var status=diag.Length!=0?AirGasSolveStatus.OutsideDomain:require?AirGasSolveStatus.Converged:AirGasSolveStatus.NoConvergence;return new(status,diag.Length==0&&!require?"Prescribed-flow numerical trial.":diag,_p.Provenance,new(b,g),quaternary,iterations,_evaluations,residual,Array.AsReadOnly(nodes),Array.AsReadOnly(comps)){MaximumPressureFraction=_p.Options.MaximumPressureFraction,FanPressureLimits=domain||domainLimits is null?[]:domainLimits.AsReadOnly()};}
 /// <summary>
 /// Keeps the last trial flows and exhaust flow, with a NaN residual and empty node and component
 /// lists.
 /// </summary>
 private AirGasNetworkResult Failed(int iterations,double b,double g,string diagnostic)=>new(AirGasSolveStatus.NoConvergence,diagnostic,_p.Provenance,new(b,g),b+g+_point.FurnaceGasMassTransferKgPerSecond,iterations,_evaluations,double.NaN,[],[]);
}
/// <summary>
/// A connection names a component with its inlet and outlet nodes in forward flow order. A port
/// pairs a name with a node.
/// </summary>
internal readonly record struct AirGasConnection(AirGasComponent Id,AirGasNode Inlet,AirGasNode Outlet);internal readonly record struct AirGasPort(string Id,AirGasNode Node);
/// <summary>
/// Fixes the path order the solver indexes by position: 0–3 intake to collector, 4–5 bagasse
/// branch, 6–7 gas branch, 8–16 furnace to stack top. economizerFirst swaps the economizer and the
/// gas-side air preheater at positions 11 and 12. Ports map names to nodes, several sharing the
/// furnace or collector node. Five heat-exchange components get -IN and -OUT ports taken from their
/// connections, so those ports follow the chosen order. At indexes by path position, not by
/// component id.
/// </summary>
internal sealed class AirGasNetworkTopology { internal const int NodeCount=17,ComponentCount=17; private readonly AirGasConnection[] _connections; internal IReadOnlyList<AirGasConnection>Connections{get;} internal IReadOnlyList<AirGasPort>Ports{get;} internal bool EconomizerFirst{get;} internal AirGasNetworkTopology(bool economizerFirst=true){EconomizerFirst=economizerFirst;_connections=[new(AirGasComponent.Intake,AirGasNode.Ambient,AirGasNode.ForcedDraftInlet),new(AirGasComponent.ForcedDraftFan,AirGasNode.ForcedDraftInlet,AirGasNode.ForcedDraftOutlet),new(AirGasComponent.CommonDuct,AirGasNode.ForcedDraftOutlet,AirGasNode.AirPreheaterInlet),new(AirGasComponent.AirPreheaterAir,AirGasNode.AirPreheaterInlet,AirGasNode.Collector),new(AirGasComponent.BagasseDamper,AirGasNode.Collector,AirGasNode.BagassePlenum),new(AirGasComponent.GrateAndBed,AirGasNode.BagassePlenum,AirGasNode.Furnace),new(AirGasComponent.GasDamper,AirGasNode.Collector,AirGasNode.GasBurnerBox),new(AirGasComponent.GasBurnerHead,AirGasNode.GasBurnerBox,AirGasNode.Furnace),new(AirGasComponent.FinalSuperheater,AirGasNode.Furnace,AirGasNode.FinalSuperheaterOutlet),new(AirGasComponent.PrimarySuperheater,AirGasNode.FinalSuperheaterOutlet,AirGasNode.PrimarySuperheaterOutlet),new(AirGasComponent.Evaporator,AirGasNode.PrimarySuperheaterOutlet,AirGasNode.EvaporatorOutlet),new(economizerFirst?AirGasComponent.Economizer:AirGasComponent.AirPreheaterGas,AirGasNode.EvaporatorOutlet,AirGasNode.RecoveryIntermediate),new(economizerFirst?AirGasComponent.AirPreheaterGas:AirGasComponent.Economizer,AirGasNode.RecoveryIntermediate,AirGasNode.RecoveryOutlet),new(AirGasComponent.InducedDraftDuct,AirGasNode.RecoveryOutlet,AirGasNode.InducedDraftInlet),new(AirGasComponent.InducedDraftFan,AirGasNode.InducedDraftInlet,AirGasNode.InducedDraftOutlet),new(AirGasComponent.DischargeDuct,AirGasNode.InducedDraftOutlet,AirGasNode.StackBase),new(AirGasComponent.Stack,AirGasNode.StackBase,AirGasNode.StackTop)];Connections=Array.AsReadOnly(_connections);var p=new List<AirGasPort>{new("ATM-REF",AirGasNode.Ambient),new("AC-01",AirGasNode.ForcedDraftInlet),new("AC-02",AirGasNode.ForcedDraftOutlet),new("APH-A-IN",AirGasNode.AirPreheaterInlet),new("APH-A-OUT",AirGasNode.Collector),new("AC-03",AirGasNode.Collector),new("AB-01",AirGasNode.BagassePlenum),new("AG-01",AirGasNode.GasBurnerBox),new("H-REF",AirGasNode.Furnace),new("H-B",AirGasNode.Furnace),new("H-G",AirGasNode.Furnace),new("H-OUT",AirGasNode.Furnace),new("ID-IN",AirGasNode.InducedDraftInlet),new("ID-OUT",AirGasNode.InducedDraftOutlet),new("ST-BASE",AirGasNode.StackBase),new("ST-TOP",AirGasNode.StackTop)};foreach(var (component,name)in new[]{(AirGasComponent.FinalSuperheater,"SH-F"),(AirGasComponent.PrimarySuperheater,"SH-P"),(AirGasComponent.Evaporator,"EV2"),(AirGasComponent.Economizer,"ECO-G"),(AirGasComponent.AirPreheaterGas,"APH-G")}){var e=_connections.Single(c=>c.Id==component);p.Add(new(name+"-IN",e.Inlet));p.Add(new(name+"-OUT",e.Outlet));}Ports=p.AsReadOnly();}internal AirGasConnection At(int pathIndex)=>_connections[pathIndex];}
