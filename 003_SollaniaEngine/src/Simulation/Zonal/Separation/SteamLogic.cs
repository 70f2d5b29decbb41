using System;
using System.Runtime.CompilerServices;
using Rca.Physical;
using Sollania.Engine.Simulation.Zonal.Safety;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Separation;

/// <summary>
/// Immutable state retained by a steam drum between executed macro-steps.
/// </summary>
public sealed record SteamSeparationState
{
  /// <summary>
  /// Represents a drum without a prior filtered entrainment value.
  /// </summary>
  public static SteamSeparationState Empty { get; } = new SteamSeparationState(0.0);

  /// <summary>
  /// Initializes a separation state with an exponentially filtered carryover ratio.
  /// </summary>
  public SteamSeparationState(double filteredCarryoverLiquidToVaporRatio)
  {
    // NaN fails IsFinite, so a NaN ratio is rejected here along with infinities and negative
    // values.
    if (!double.IsFinite(filteredCarryoverLiquidToVaporRatio)
        || filteredCarryoverLiquidToVaporRatio < 0.0)
    {
      throw new ArgumentOutOfRangeException(
        nameof(filteredCarryoverLiquidToVaporRatio),
        filteredCarryoverLiquidToVaporRatio,
        "Filtered carryover ratio must be finite and non-negative.");
    }

    // Stored as given. The non-negative finite check above is the only range rule this state
    // applies.
    FilteredCarryoverLiquidToVaporRatio = filteredCarryoverLiquidToVaporRatio;
  }

  /// <summary>
  /// Gets the first-order filtered liquid-to-vapor ratio that was actually applied.
  /// </summary>
  public double FilteredCarryoverLiquidToVaporRatio { get; }
}

/// <summary>
/// Evidence for one stateless drum-separation calculation and its corresponding state transition.
/// </summary>
/// <remarks>
/// All non-trivially derivable dimensioned values are retained. The liquid-return
/// enthalpy flow and the separation residuals are exposed directly.
/// </remarks>
public sealed record SteamSeparationResult
{
  internal SteamSeparationResult(
    SteamSeparationInput input,
    SteamSeparationState stateBefore,
    SteamSeparationState stateAfter,
    double saturatedLiquidDensityKgPerCubicMetre,
    double saturatedVaporDensityKgPerCubicMetre,
    double superficialVelocityMetresPerSecond,
    double maximumVelocityMetresPerSecond,
    double soudersBrownVaporCapacityKgPerSecond,
    double velocityRatio,
    double targetCarryoverLiquidToVaporRatio,
    double desiredCarryoverLiquidMassFlowKgPerSecond,
    double carryoverLiquidMassFlowKgPerSecond,
    double separatedLiquidReturnMassFlowKgPerSecond,
    bool liquidAvailabilityLimited,
    SteamStream? processSteam,
    double saturatedLiquidSpecificEnthalpyKjPerKg)
  {
    Input = input;
    StateBefore = stateBefore;
    StateAfter = stateAfter;

    SaturatedLiquidDensityKgPerCubicMetre =
      saturatedLiquidDensityKgPerCubicMetre;
    SaturatedVaporDensityKgPerCubicMetre =
      saturatedVaporDensityKgPerCubicMetre;
    SuperficialVelocityMetresPerSecond =
      superficialVelocityMetresPerSecond;
    MaximumVelocityMetresPerSecond =
      maximumVelocityMetresPerSecond;
    VelocityRatio = velocityRatio;
    SoudersBrownVaporCapacityKgPerSecond =
      soudersBrownVaporCapacityKgPerSecond;
    TargetCarryoverLiquidToVaporRatio =
      targetCarryoverLiquidToVaporRatio;
    DesiredCarryoverLiquidMassFlowKgPerSecond =
      desiredCarryoverLiquidMassFlowKgPerSecond;
    // The inlet phase split is copied from the input, so the residuals below use the same values
    // the calculation saw.
    InletVaporMassFlowKgPerSecond =
      input.InletVaporMassFlowKgPerSecond;
    InletLiquidMassFlowKgPerSecond =
      input.InletLiquidMassFlowKgPerSecond;
    CarryoverLiquidMassFlowKgPerSecond =
      carryoverLiquidMassFlowKgPerSecond;
    SeparatedLiquidReturnMassFlowKgPerSecond =
      separatedLiquidReturnMassFlowKgPerSecond;
    LiquidAvailabilityLimited =
      liquidAvailabilityLimited;
    ProcessSteam = processSteam;
    // A missing process stream is treated as zero flow, so the residuals below can still be
    // computed.
    ProcessMassFlowKgPerSecond =
      processSteam?.MassFlowKgPerSecond ?? 0.0;
    // Stays null rather than zero when there is no process stream, because quality is undefined
    // without a stream.
    PostDemisterVaporQualityFraction =
      processSteam?.VaporQualityFraction;
    // Process flow should equal inlet vapor plus carried-over liquid, so any nonzero value here
    // shows the split lost or created mass.
    ProcessSplitMassResidualKgPerSecond =
      ProcessMassFlowKgPerSecond
      - (InletVaporMassFlowKgPerSecond
         + CarryoverLiquidMassFlowKgPerSecond);
    // Whole-drum mass balance: wet steam in minus process out and returned liquid. When there is
    // no process stream, process flow counts as zero.
    OverallMassResidualKgPerSecond =
      input.WetSteamIn.MassFlowKgPerSecond
      - (ProcessMassFlowKgPerSecond
         + SeparatedLiquidReturnMassFlowKgPerSecond);
    SaturatedLiquidSpecificEnthalpyKjPerKg =
      saturatedLiquidSpecificEnthalpyKjPerKg;
    // Returned liquid is assumed to leave at saturated-liquid enthalpy, for example 2 kg/s at 1000
    // kJ/kg gives 2000 kW.
    ReturnedLiquidEnthalpyFlowKw =
      separatedLiquidReturnMassFlowKgPerSecond
      * saturatedLiquidSpecificEnthalpyKjPerKg;
    // Energy balance over the drum. Returned liquid is charged at saturated-liquid enthalpy, so
    // this residual also shows any mismatch between the process stream's enthalpy and the liquid
    // properties.
    EnergyResidualKw =
      input.WetSteamIn.EnthalpyFlowKw
      - ((processSteam?.EnthalpyFlowKw ?? 0.0) + ReturnedLiquidEnthalpyFlowKw);
  }

  /// <summary>
  /// Gets the exact drum input passed to the calculation.
  /// </summary>
  public SteamSeparationInput Input { get; }

  /// <summary>
  /// Gets the filtered state used in the target-carryover calculation.
  /// </summary>
  public SteamSeparationState StateBefore { get; }

  /// <summary>
  /// Gets the filtered state that may be committed after accepted process transport.
  /// </summary>
  public SteamSeparationState StateAfter { get; }

  /// <summary>
  /// Gets the saturated-liquid density evaluated at drum pressure.
  /// </summary>
  public double SaturatedLiquidDensityKgPerCubicMetre { get; }

  /// <summary>
  /// Gets the saturated-vapor density evaluated at drum pressure.
  /// </summary>
  public double SaturatedVaporDensityKgPerCubicMetre { get; }
  public double SuperficialVelocityMetresPerSecond { get; }
  public double MaximumVelocityMetresPerSecond { get; }
  public double VelocityRatio { get; }
  public double SoudersBrownVaporCapacityKgPerSecond { get; }
  public double TargetCarryoverLiquidToVaporRatio { get; }
  /// <summary>
  /// The carryover asked for by the filtered ratio before any limit from the inlet liquid is
  /// applied.
  /// </summary>
  public double DesiredCarryoverLiquidMassFlowKgPerSecond { get; }
  public double InletVaporMassFlowKgPerSecond { get; }
  public double InletLiquidMassFlowKgPerSecond { get; }
  public double CarryoverLiquidMassFlowKgPerSecond { get; }
  public double SeparatedLiquidReturnMassFlowKgPerSecond { get; }
  /// <summary>
  /// True when carryover was cut below the desired flow because the inlet did not hold enough
  /// liquid.
  /// </summary>
  public bool LiquidAvailabilityLimited { get; }
  public SteamStream? ProcessSteam { get; }
  public double ProcessMassFlowKgPerSecond { get; }
  public double? PostDemisterVaporQualityFraction { get; }
  public double ProcessSplitMassResidualKgPerSecond { get; }
  public double OverallMassResidualKgPerSecond { get; }
  public double SaturatedLiquidSpecificEnthalpyKjPerKg { get; }
  public double ReturnedLiquidEnthalpyFlowKw { get; }
  public double EnergyResidualKw { get; }
}
