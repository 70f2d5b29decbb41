using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Exhaust;

/// <summary>
/// Immutable stage-local operation point of the stack exhaust gas-to-shell transfer.
/// <para>
/// Three balances are evaluated in kW when the value is built:
/// </para>
/// <list type="bullet">
/// <item><description>the hot gas, from inflow to gas-to-shell transfer and exhaust;</description></item>
/// <item><description>the stack shell, from applied transfer to environment loss and storage rate;</description></item>
/// <item><description>the whole stage, from gas inflow to loss, storage and exhaust.</description></item>
/// </list>
/// </summary>
public sealed record StackExhaustResult
{
    /// <summary>
    /// The balances are computed once, from the arguments alone, so callers must pass a gas outlet
    /// whose enthalpy already reflects the applied transfer. The minimum reference power is handed
    /// to every residual and sets the floor they are scaled against when the flows are small.
    /// </summary>
    internal StackExhaustResult(
        HotGasStream gasIn,
        HotGasStream gasOut,
        ThermalNodeState shellNodeIn,
        ThermalNodeState shellNodeOut,
        double minimumExitTemperatureKelvin,
        double requestedGasToShellPowerKw,
        double appliedGasToShellPowerKw,
        double shellEnvironmentLossPowerKw,
        double shellStorageRateKw,
        ImmutableArray<ThermalClamp> clamps,
        int internalIterationCount,
        double minimumBalanceReferencePowerKw)
    {
        GasIn = gasIn;
        GasOut = gasOut;
        ShellNodeIn = shellNodeIn;
        ShellNodeOut = shellNodeOut;
        MinimumExitTemperatureKelvin = minimumExitTemperatureKelvin;
        RequestedGasToShellPowerKw = requestedGasToShellPowerKw;
        AppliedGasToShellPowerKw = appliedGasToShellPowerKw;
        // The split keeps both parts non-negative so that exactly one of them is nonzero. For
        // example, an applied value of -3 kW gives 0 absorbed and 3 reemitted; +5 kW gives 5
        // absorbed and 0 reemitted.
        AbsorbedFromGasPowerKw = System.Math.Max(0.0, appliedGasToShellPowerKw);
        ReemittedToGasPowerKw = System.Math.Max(0.0, -appliedGasToShellPowerKw);
        ShellEnvironmentLossPowerKw = shellEnvironmentLossPowerKw;
        ShellStorageRateKw = shellStorageRateKw;
        // This is copied from the outlet stream so that the exhaust figure and the outflow term of
        // the overall balance always agree.
        ExhaustEnthalpyFlowKw = gasOut.EnthalpyFlowKw;
        Clamps = clamps;
        InternalIterationCount = internalIterationCount;

        // The applied transfer is what gets checked here, not the requested one, since only the
        // applied power reaches the gas enthalpy. A pinch-limited point should therefore still
        // close this balance.
        GasBalanceResidual = ThermalResidual.FromPowerTerms(
            gasIn.EnthalpyFlowKw,
            appliedGasToShellPowerKw + gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);

        // This balance uses the signed transfer. When heat flows from shell to gas, the negative
        // value is matched by a shell that is cooling, so loss plus storage is negative too.
        ShellBalanceResidual = ThermalResidual.FromPowerTerms(
            appliedGasToShellPowerKw,
            shellEnvironmentLossPowerKw + shellStorageRateKw,
            minimumBalanceReferencePowerKw);

        // The overall balance omits the transfer term on purpose: gas-to-shell power leaves the
        // gas and enters the shell inside the same control volume, so it cancels. Adding the gas
        // and shell balances gives inflow = loss + storage + outflow, which is what this records.
        Balance = new ThermalPowerBalance(
            inputPowerKw: gasIn.EnthalpyFlowKw,
            usefulHeatToSteamKw: 0.0,
            environmentLossKw: shellEnvironmentLossPowerKw,
            environmentHeatGainKw: 0.0,
            storageRateKw: shellStorageRateKw,
            downstreamPowerKw: gasOut.EnthalpyFlowKw,
            minimumReferencePowerKw: minimumBalanceReferencePowerKw);

        // This is taken from the stored balance rather than recomputed, so the property and the
        // residual of the balance cannot drift apart.
        OverallBalanceResidual = Balance.Residual;
    }

    /// <summary>
    /// Logical identity carried by <see cref="ShellNodeIn"/> and
    /// <see cref="ShellNodeOut"/>.
    /// </summary>
    public ThermalStageId ShellStageId { get; } = ThermalStageId.StackShell;

    /// <summary>
    /// Logical identity carried by <see cref="GasIn"/> and
    /// <see cref="GasOut"/>.
    /// </summary>
    public ThermalStageId ExhaustStageId { get; } = ThermalStageId.StackExhaust;

    /// <summary>
    /// Hot-gas state on the upstream side of the stack exchanger.
    /// </summary>
    public HotGasStream GasIn { get; }

    /// <summary>
    /// Hot-gas state after the applied transfer to the shell.
    /// </summary>
    public HotGasStream GasOut { get; }

    /// <summary>
    /// Stack-shell state on the upstream side of the transfer.
    /// </summary>
    public ThermalNodeState ShellNodeIn { get; }

    /// <summary>
    /// Stack-shell state after the transfer.
    /// </summary>
    public ThermalNodeState ShellNodeOut { get; }

    /// <summary>
    /// Lowest gas exit temperature allowed by the pinch rule.
    /// </summary>
    public double MinimumExitTemperatureKelvin { get; }

    /// <summary>
    /// Signed transfer power requested before pinch limiting.
    /// Positive means gas to shell.
    /// </summary>
    public double RequestedGasToShellPowerKw { get; }

    /// <summary>
    /// Transfer power actually imprinted on gas enthalpy and shell storage.
    /// A negative value means heat flows from shell to gas.
    /// </summary>
    public double AppliedGasToShellPowerKw { get; }

    /// <summary>
    /// Non-negative gas-to-shell part of <see cref="AppliedGasToShellPowerKw"/>.
    /// </summary>
    public double AbsorbedFromGasPowerKw { get; }

    /// <summary>
    /// Non-negative shell-to-gas part of <see cref="AppliedGasToShellPowerKw"/>.
    /// </summary>
    public double ReemittedToGasPowerKw { get; }

    /// <summary>
    /// Stack-shell heat loss to the environment in kW.
    /// </summary>
    public double ShellEnvironmentLossPowerKw { get; }

    /// <summary>
    /// Stack-shell storage rate in kW.
    /// </summary>
    public double ShellStorageRateKw { get; }

    /// <summary>
    /// Exhaust enthalpy flow of <see cref="GasOut"/> in kW.
    /// </summary>
    public double ExhaustEnthalpyFlowKw { get; }

    /// <summary>
    /// Clamps applied while computing this operating point.
    /// </summary>
    public ImmutableArray<ThermalClamp> Clamps { get; }

    /// <summary>
    /// Number of internal iterations used to compute this operating point.
    /// </summary>
    public int InternalIterationCount { get; }

    /// <summary>
    /// Residual of the hot-gas balance: inflow against transfer plus outflow.
    /// </summary>
    public ThermalResidual GasBalanceResidual { get; }

    /// <summary>
    /// Residual of the shell balance: applied transfer against loss plus storage.
    /// </summary>
    public ThermalResidual ShellBalanceResidual { get; }

    /// <summary>
    /// Overall power balance from which the overall residual is taken.
    /// </summary>
    public ThermalPowerBalance Balance { get; }

    /// <summary>
    /// Overall residual for this stage-local control volume.
    /// </summary>
    public ThermalResidual OverallBalanceResidual { get; }
}
