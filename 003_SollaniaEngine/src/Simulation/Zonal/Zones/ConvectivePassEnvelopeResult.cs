/*
 * Holds one step of the convective-pass casing: inlet and outlet gas, the casing node before and
 * after, and its power terms. The constructor splits each signed power (environment, and
 * gas-to-casing) into two non-negative parts. It then builds two checks. The first is an overall
 * power balance over gas enthalpy in, environment loss and gain, storage, and gas enthalpy out,
 * with zero useful heat to steam. The second is a casing-only residual built from gas-to-casing
 * power against environment power plus storage.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// One-step residual-specific result for the external convective-pass casing
/// with weatherproof protective layer. Result-only.
/// </summary>
public sealed record ConvectivePassEnvelopeResult
{
    internal ConvectivePassEnvelopeResult(
        HotGasStream gasIn,
        HotGasStream gasOut,
        ThermalNodeState envelopeNodeBefore,
        ThermalNodeState envelopeNodeAfter,
        double environmentNetPowerKw,
        double storageRateKw,
        double netGasToEnvelopePowerKw,
        ImmutableArray<ThermalClamp> clamps,
        double minimumBalanceReferencePowerKw)
    {
        GasIn = gasIn;
        GasOut = gasOut;
        EnvelopeNodeBefore = envelopeNodeBefore;
        EnvelopeNodeAfter = envelopeNodeAfter;

        // Positive net environment power counts as loss and negative as gain, so at most one of
        // the two is non-zero; -3 kW gives loss 0 and gain 3.
        EnvironmentLossPowerKw = Math.Max(0.0, environmentNetPowerKw);
        EnvironmentHeatGainPowerKw = Math.Max(0.0, -environmentNetPowerKw);
        EnvironmentNetPowerKw = environmentNetPowerKw;
        StorageRateKw = storageRateKw;
        NetGasToEnvelopePowerKw = netGasToEnvelopePowerKw;

        // The same split for gas-to-casing power: +5 kW gives absorbed 5 and re-emitted 0, while
        // -2 kW gives absorbed 0 and re-emitted 2.
        AbsorbedFromGasPowerKw = Math.Max(0.0, netGasToEnvelopePowerKw);
        ReemittedDownstreamPowerKw = Math.Max(0.0, -netGasToEnvelopePowerKw);

        Clamps = clamps;
        // This reads the GasIn and GasOut properties, so their assignments must stay above this
        // call.
        Balance = new ThermalPowerBalance(
            inputPowerKw: GasIn.EnthalpyFlowKw,
            usefulHeatToSteamKw: 0.0,
            environmentLossKw: EnvironmentLossPowerKw,
            environmentHeatGainKw: EnvironmentHeatGainPowerKw,
            storageRateKw: storageRateKw,
            downstreamPowerKw: GasOut.EnthalpyFlowKw,
            minimumReferencePowerKw: minimumBalanceReferencePowerKw);
        // Covers the casing alone: the power it takes from gas should match what leaves to the
        // environment plus what is stored in the node.
        EnvelopeBalanceResidual = ThermalResidual.FromPowerTerms(
            netGasToEnvelopePowerKw,
            environmentNetPowerKw + storageRateKw,
            minimumBalanceReferencePowerKw);
        // Kept beside the casing-only residual so a caller can compare the whole-stream balance
        // with the node-level balance.
        OverallBalanceResidual = Balance.Residual;
    }

    /// <summary>Structured envelope stage identity; never PlantSection.</summary>
    public ThermalStageId StageId { get; } = ThermalStageId.ConvectiveEnvelope;

    public HotGasStream GasIn { get; }

    public HotGasStream GasOut { get; }

    public ThermalNodeState EnvelopeNodeBefore { get; }

    public ThermalNodeState EnvelopeNodeAfter { get; }

    public double EnvironmentLossPowerKw { get; }

    public double EnvironmentHeatGainPowerKw { get; }

    public double EnvironmentNetPowerKw { get; }

    public double StorageRateKw { get; }

    public double NetGasToEnvelopePowerKw { get; }

    public double AbsorbedFromGasPowerKw { get; }

    public double ReemittedDownstreamPowerKw { get; }

    public ImmutableArray<ThermalClamp> Clamps { get; }

    public ThermalPowerBalance Balance { get; }

    public ThermalResidual EnvelopeBalanceResidual { get; }

    public ThermalResidual OverallBalanceResidual { get; }
}
