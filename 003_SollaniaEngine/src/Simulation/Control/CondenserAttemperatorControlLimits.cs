/*
 * Reduces one step's attemperator and condenser-supply results to a single control limit by
 * checking in a fixed priority. Steam and feedwater availability come first, then drum steam,
 * thermal capacity, a zero request, water state, nozzle minimum, zero spray flow, a met request,
 * and finally which supply cap bound. The first matching case decides the result.
 */
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Attemperation;
namespace Sollania.Engine.Simulation.Control;
internal static class CondenserAttemperatorControlLimits
{
  internal static AttemperatorControlLimit Resolve(in AttemperatorWaterSupplyResult supply,
    ZonalAttemperatorConfiguration configuration)
  {
    AttemperatorResult result = supply.Attemperator;
    // A condenser supply is required, and without one the step fails.
    CondensateWaterSupplyResult condensate = supply.Condensate ??
      throw new InvalidOperationException("Missing selected condenser supply.");
    CondensateWaterSupplyRestriction ss = condensate.Restrictions;
    if (result.SteamIn.MassFlowKgPerSecond < configuration.MinimumSteamMassFlowKgPerSecond ||
      (result.Restrictions & AttemperatorRestriction.InletNotSuperheated) != 0)
      return AttemperatorControlLimit.InsufficientSteam;
    if (condensate.Input.Condenser.FeedwaterMassFlowKgPerSecond <= 0d)
      return AttemperatorControlLimit.CoolingFlowUnavailable;
    if (condensate.Input.Condenser.AvailableDrumSteamMassFlowKgPerSecond <= 0d)
      return AttemperatorControlLimit.DrumSteamUnavailable;
    if ((result.Restrictions & AttemperatorRestriction.NoThermalCapacity) != 0)
      return AttemperatorControlLimit.ThermalMargin;
    // A zero request reports None ahead of the water-state checks, so a closed valve does not
    // report invalid cooling water.
    if (result.RequestedOpening == 0d) return AttemperatorControlLimit.None;
    if ((ss & (CondensateWaterSupplyRestriction.InletNotLiquid |
      CondensateWaterSupplyRestriction.NozzleInletNotLiquid |
      CondensateWaterSupplyRestriction.InvalidThermodynamicState)) != 0)
      return AttemperatorControlLimit.InvalidCoolingWater;
    if ((ss & CondensateWaterSupplyRestriction.NozzleOpeningBelowMinimum) != 0)
      return AttemperatorControlLimit.NozzleOpeningBelowMinimum;
    // No spray flow at all is traced to the first supply restriction that explains it. If none is
    // set, the limit falls back to ThermalMargin.
    if (condensate.SprayMassFlowKgPerSecond == 0d)
    {
      if ((ss & CondensateWaterSupplyRestriction.NoCoolingFlow) != 0)
        return AttemperatorControlLimit.CoolingFlowUnavailable;
      if ((ss & CondensateWaterSupplyRestriction.CondenserCapacity) != 0)
        return AttemperatorControlLimit.CondenserCapacity;
      if ((ss & CondensateWaterSupplyRestriction.MixingCapacity) != 0)
        return AttemperatorControlLimit.ThermalMargin;
      if ((ss & CondensateWaterSupplyRestriction.InsufficientDrumSteam) != 0)
        return AttemperatorControlLimit.DrumSteamUnavailable;
      if ((ss & CondensateWaterSupplyRestriction.PressurizationUnavailable) != 0)
        return AttemperatorControlLimit.PressurizationCapacity;
      if ((ss & (CondensateWaterSupplyRestriction.NozzlePressure |
        CondensateWaterSupplyRestriction.HydraulicCapacity)) != 0)
        return AttemperatorControlLimit.NozzlePressure;
      return AttemperatorControlLimit.ThermalMargin;
    }
    // When the effective opening reaches the request within 1e-10, nothing is limiting.
    if (result.EffectiveOpening >= result.RequestedOpening - 1e-10)
      return AttemperatorControlLimit.None;
    if ((ss & CondensateWaterSupplyRestriction.MixingCapacity) != 0)
      return AttemperatorControlLimit.ThermalMargin;
    if ((ss & CondensateWaterSupplyRestriction.CondenserCapacity) != 0)
      return AttemperatorControlLimit.CondenserCapacity;
    // Drum steam only counts as the limit once spray flow has reached the available drum steam
    // flow.
    if ((ss & CondensateWaterSupplyRestriction.InsufficientDrumSteam) != 0 &&
      condensate.SprayMassFlowKgPerSecond >=
      condensate.Input.Condenser.AvailableDrumSteamMassFlowKgPerSecond - 1e-10)
      return AttemperatorControlLimit.DrumSteamCapacity;
    // The condensate cap is the smaller of the two maxima. For example, with 5 and 4 kg/s, spray
    // flow at 4 kg/s reports CondensateFlowLimit.
    if ((ss & CondensateWaterSupplyRestriction.MaximumFlow) != 0 &&
      condensate.SprayMassFlowKgPerSecond >= Math.Min(
      configuration.SweetwaterCondenser.MaximumCondensateMassFlowKgPerSecond,
      configuration.CondensatePressurization.MaximumModeledMassFlowKgPerSecond)
      - 1e-10) return AttemperatorControlLimit.CondensateFlowLimit;
    // Once the requested condensate flow is met, the limit reports whichever cap is tighter. If
    // the fixed spray maximum is at or below ratio × steam flow, it is MaximumSprayFlow,
    // otherwise WaterSteamRatio.
    if (condensate.SprayMassFlowKgPerSecond >= condensate.Input.Condenser
      .RequestedCondensateMassFlowKgPerSecond - 1e-10)
      return configuration.MaximumSprayMassFlowKgPerSecond <=
        configuration.MaximumWaterSteamRatio * result.SteamIn.MassFlowKgPerSecond
        ? AttemperatorControlLimit.MaximumSprayFlow
        : AttemperatorControlLimit.WaterSteamRatio;
    // The request is unmet and no flagged supply cap explains it, so the shortfall is attributed
    // to the actuator's dynamic response.
    return AttemperatorControlLimit.DynamicActuatorResponse;
  }
}
