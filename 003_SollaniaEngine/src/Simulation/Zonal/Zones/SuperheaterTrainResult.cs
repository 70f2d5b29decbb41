using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Exogenous inputs for one algebraically closed final-stage-primary
/// intermediate-attemperated superheater train.
/// <para>
/// <see cref="Attemperate"/> maps a steam stream to the attemperator
/// water-supply result used by the train.
/// </para>
/// </summary>
public readonly record struct SuperheaterTrainInput(
    double StepSeconds,
    HotGasStream GasIn,
    SteamStream SteamIn)
{
    public required Func<SteamStream, AttemperatorWaterSupplyResult> Attemperate { get; init; }
}

/// <summary>
/// Result of one superheater train closure.
/// <para>
/// <see cref="WaterSupply"/> carries the attemperator water-supply result;
/// <see cref="Clamps"/> combines the clamps of the primary and final stages.
/// </para>
/// </summary>
public sealed record SuperheaterTrainResult
{
    internal SuperheaterTrainResult(
        SuperheaterTrainInput input,
        SuperheaterStageResult primary,
        AttemperatorWaterSupplyResult waterSupply,
        SuperheaterStageResult final,
        double computedFinalGasOutletEnthalpyFlowKw,
        int solverEvaluations,
        SuperheaterTrainSolveMethod solveMethod,
        bool usedWarmStart,
        bool usedSecant,
        bool usedBisection,
        long steamTemperatureInversionCount,
        double minimumBalanceReferencePowerKw)
    {
        // The inversion count is a tally, so a negative value is rejected before any field is set.
        ArgumentOutOfRangeException.ThrowIfNegative(steamTemperatureInversionCount);
        var attemperator = waterSupply.Attemperator;
        WaterSupply = waterSupply;
        Input = input;
        Primary = primary;
        Attemperator = attemperator;
        Final = final;
        SolverEvaluations = solverEvaluations;
        SolveMethod = solveMethod;
        UsedWarmStart = usedWarmStart;
        UsedSecant = usedSecant;
        UsedBisection = usedBisection;
        SteamTemperatureInversionCount = steamTemperatureInversionCount;
        // This constructor always sets it to true, so every instance built here reports
        // convergence.
        Converged = true;

        ComputedFinalGasOutletEnthalpyFlowKw = computedFinalGasOutletEnthalpyFlowKw;
        // Compares the final-stage gas outlet the solver computed with the gas inlet the primary
        // stage was actually run with. A nonzero value means the two banks were not closed on the
        // same gas state.
        CouplingResidual = ThermalResidual.FromPowerTerms(
            computedFinalGasOutletEnthalpyFlowKw,
            primary.GasIn.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        // Checks the final stage's own gas outlet against the primary inlet. CouplingResidual
        // checks the solver's computed value against the same inlet instead.
        GasContinuityResidual = ThermalResidual.FromPowerTerms(
            final.GasOut.EnthalpyFlowKw,
            primary.GasIn.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        // The attemperator's steam outlet should feed the final stage unchanged.
        SteamContinuityResidual = ThermalResidual.FromPowerTerms(
            attemperator.SteamOut.EnthalpyFlowKw,
            final.SteamIn.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);

        TotalGasToMetalPowerKw = primary.GasToMetalPowerKw + final.GasToMetalPowerKw;
        TotalMetalToSteamPowerKw = primary.MetalToSteamPowerKw + final.MetalToSteamPowerKw;
        TotalMetalStorageRateKw = primary.MetalStorageRateKw + final.MetalStorageRateKw;
        // Spray water joins the steam between the stages, so its enthalpy flow is removed to leave
        // only the heat added by the metal. For example, steam in 1000 kW, water 50 kW and steam
        // out 1300 kW give a rise of 250 kW.
        SteamEnthalpyRisePowerKw = final.SteamOut.EnthalpyFlowKw
            - input.SteamIn.EnthalpyFlowKw
            - attemperator.WaterEnthalpyFlowKw;
        // Gas enters at the final bank and leaves at the primary bank, so this drop spans the
        // whole train.
        GasEnthalpyDropPowerKw = input.GasIn.EnthalpyFlowKw - primary.GasOut.EnthalpyFlowKw;

        // All gas-to-metal power should equal the gas enthalpy lost across both banks.
        GasExtractionResidual = ThermalResidual.FromPowerTerms(
            TotalGasToMetalPowerKw,
            GasEnthalpyDropPowerKw,
            minimumBalanceReferencePowerKw);
        // All metal-to-steam power should equal the steam enthalpy rise, with spray water
        // excluded.
        SteamHeatingResidual = ThermalResidual.FromPowerTerms(
            TotalMetalToSteamPowerKw,
            SteamEnthalpyRisePowerKw,
            minimumBalanceReferencePowerKw);
        // The steam side uses metal-to-steam power, not steam enthalpy flow, so spray water stays
        // out of the gas balance. Metal storage takes up the rest of the gas power.
        Balance = new ThermalPowerBalance(
            inputPowerKw: input.GasIn.EnthalpyFlowKw,
            usefulHeatToSteamKw: TotalMetalToSteamPowerKw,
            environmentLossKw: 0.0,
            environmentHeatGainKw: 0.0,
            storageRateKw: TotalMetalStorageRateKw,
            downstreamPowerKw: primary.GasOut.EnthalpyFlowKw,
            minimumReferencePowerKw: minimumBalanceReferencePowerKw);
        // Primary clamps come first, then final-stage clamps.
        Clamps = primary.Clamps.AddRange(final.Clamps);
    }

    public SuperheaterTrainInput Input { get; }

    /// <summary>Input gas is the final stage bank's gas inlet.</summary>
    public HotGasStream GasIn => Input.GasIn;

    /// <summary>Hot gas between finishing and primary/inlet banks.</summary>
    public HotGasStream GasBetweenBanks => Primary.GasIn;

    public HotGasStream GasOut => Primary.GasOut;

    /// <summary>Superheated steam entering the primary stage.</summary>
    public SteamStream SteamIn => Input.SteamIn;

    /// <summary>Partially heated steam between attemperator and final stage.</summary>
    public SteamStream SteamBetweenBanks => Attemperator.SteamOut;

    /// <summary>
    /// Steam leaving the final stage is the train outlet.
    /// </summary>
    public SteamStream SteamOut => Final.SteamOut;

    public SuperheaterStageResult Primary { get; }
    public AttemperatorResult Attemperator { get; }
    public AttemperatorWaterSupplyResult WaterSupply { get; }
    public SuperheaterStageResult Final { get; }

    public ThermalNodeState PrimaryMetalNodeOut => Primary.MetalNodeOut;
    public ThermalNodeState FinalMetalNodeOut => Final.MetalNodeOut;

    public double ComputedFinalGasOutletEnthalpyFlowKw { get; }
    public double TotalGasToMetalPowerKw { get; }
    public double TotalMetalToSteamPowerKw { get; }
    public double TotalMetalStorageRateKw { get; }
    public double SteamEnthalpyRisePowerKw { get; }
    public double GasEnthalpyDropPowerKw { get; }

    public int SolverEvaluations { get; }
    public SuperheaterTrainSolveMethod SolveMethod { get; }
    public bool UsedWarmStart { get; }
    public bool UsedSecant { get; }
    public bool UsedBisection { get; }
    public long SteamTemperatureInversionCount { get; }
    public bool Converged { get; }

    public ImmutableArray<ThermalClamp> Clamps { get; }

    /// <summary>Residual of computed final-stage gas outlet minus the coupled prediction.</summary>
    public ThermalResidual CouplingResidual { get; }

    public ThermalResidual GasContinuityResidual { get; }

    public ThermalResidual SteamContinuityResidual { get; }

    /// <summary>Total gas-to-metal power against the train gas enthalpy drop.</summary>
    public ThermalResidual GasExtractionResidual { get; }

    public ThermalResidual SteamHeatingResidual { get; }

    /// <summary>Train gas power balance; waste is zero.</summary>
    public ThermalPowerBalance Balance { get; }

    /// <summary>
    /// Residual of the train power balance above.
    /// </summary>
    public ThermalResidual OverallBalanceResidual => Balance.Residual;

    /// <summary>
    /// True when the streams between the stages and the attemperator are shared
    /// by reference and the attemperator's pressure, mass and energy residuals
    /// are within tolerance.
    /// </summary>
    public bool HasExactTopologyContinuity =>
        ReferenceEquals(Final.GasOut, Primary.GasIn) &&
        ReferenceEquals(Primary.SteamOut, Attemperator.SteamIn) &&
        ReferenceEquals(Attemperator.SteamOut, Final.SteamIn) &&
        Attemperator.PressureResidualKpa == 0.0 &&
        Math.Abs(Attemperator.MassResidualKgPerSecond) <= 1e-8 &&
        Math.Abs(Attemperator.EnergyResidualKw) <= 1e-6;
}
