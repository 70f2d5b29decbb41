using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>Публичный результат Zone 3 без enrichment и потоков ступеней внутри поезда.</summary>
/// <param name="GasIn">Горячий газ перед пакетом Zone 3.</param>
/// <param name="SuperheaterTrain">Детерминированный обмен Superheater 4․2/4․3.</param>
/// <param name="Evaporator2">Детерминированный обмен Evaporator 2.</param>
/// <param name="Envelope">Результат общей оболочки Zone 3.</param>
/// <param name="MinimumBalanceReferencePowerKw">Положительная мощность закрытия баланса.</param>
public sealed record ConvectivePassZoneResult
{
    /// <summary>Создаёт результат Zone 3 из согласованного обмена, оболочки и одного порога баланса.</summary>
    internal ConvectivePassZoneResult(
        HotGasStream gasIn,
        SuperheaterTrainResult superheaterTrain,
        ConvectiveEvaporatorMetalResult evaporator2,
        ConvectivePassEnvelopeResult envelope,
        double minimumBalanceReferencePowerKw)
    {
        ZoneId = ThermalZoneId.ConvectiveZone2;
        GasIn = gasIn;
        // The zone outlet is the envelope's outlet, not the evaporator's, so the casing exchange
        // is already included in the enthalpy passed on.
        GasOut = envelope.GasOut;
        SuperheaterTrain = superheaterTrain;
        Evaporator2 = evaporator2;
        Envelope = envelope;
        Evaporator2MetalNode = evaporator2.MetalNodeOut;
        EnvelopeNode = envelope.EnvelopeNodeAfter;
        InputPowerKw = gasIn.EnthalpyFlowKw;
        SuperheaterGasToMetalPowerKw = superheaterTrain.TotalGasToMetalPowerKw;
        SuperheaterMetalToSteamPowerKw = superheaterTrain.TotalMetalToSteamPowerKw;
        SuperheaterMetalStorageRateKw = superheaterTrain.TotalMetalStorageRateKw;
        Evaporator2ConvectivePowerKw = evaporator2.GasToMetalPowerKw;
        Evaporator2MetalToWaterPowerKw = evaporator2.MetalToWaterPowerKw;
        Evaporator2MetalStorageRateKw = evaporator2.MetalStorageRateKw;
        // Useful heat counts what metal passes to steam and water, not what gas passes to metal.
        // The difference between the two is metal storage, which goes into StorageRateKw instead.
        // Counting it in both places would charge it twice in the balance.
        UsefulHeatToSteamPowerKw = SuperheaterMetalToSteamPowerKw + Evaporator2MetalToWaterPowerKw;
        EnvironmentLossPowerKw = envelope.EnvironmentLossPowerKw;
        EnvironmentHeatGainPowerKw = envelope.EnvironmentHeatGainPowerKw;
        EnvironmentNetPowerKw = envelope.EnvironmentNetPowerKw;
        // Storage adds the superheater metal, the evaporator metal and the envelope. Each one must
        // appear exactly once, because the balance subtracts this total from the input.
        StorageRateKw = SuperheaterMetalStorageRateKw + Evaporator2MetalStorageRateKw + envelope.StorageRateKw;
        ReemittedDownstreamPowerKw = envelope.ReemittedDownstreamPowerKw;
        // This is the same enthalpy as GasOut, so the balance closes through the stream actually
        // handed to the next zone.
        ToRecoveryPowerKw = GasOut.EnthalpyFlowKw;
        GasInTemperatureKelvin = GasIn.TemperatureKelvin;
        // Taken from the Primary segment's outlet, the same point used by the train-to-evaporator
        // continuity check below.
        AfterSuperheaterTemperatureKelvin = superheaterTrain.Primary.GasOut.TemperatureKelvin;
        AfterEvaporator2TemperatureKelvin = evaporator2.GasOut.TemperatureKelvin;
        GasOutTemperatureKelvin = GasOut.TemperatureKelvin;
        EnvelopeTemperatureKelvin = EnvelopeNode.TemperatureKelvin;
        // Clamps are concatenated in a fixed order, superheater then evaporator then envelope. No
        // entries are merged or removed, so repeated clamps stay in the list.
        Clamps = superheaterTrain.Clamps
            .AddRange(evaporator2.Clamps)
            .AddRange(envelope.Clamps);
        // This is fixed at one. Any iteration inside the superheater train shows up only in
        // InternalIterationCount.
        InternalSubstepCount = 1;
        // Only the superheater train's solver evaluations are counted. The evaporator and envelope
        // contribute nothing to this count.
        InternalIterationCount = superheaterTrain.SolverEvaluations;

        // Balance closes on the gas leaving to the next zone: input enthalpy against useful heat,
        // environment loss and gain, storage and the outflow. The last argument is the one
        // positive reference power shared by every residual in this result, so all of them are
        // scaled the same way.
        Balance = new ThermalPowerBalance(
            InputPowerKw,
            UsefulHeatToSteamPowerKw,
            EnvironmentLossPowerKw,
            EnvironmentHeatGainPowerKw,
            StorageRateKw,
            ToRecoveryPowerKw,
            minimumBalanceReferencePowerKw);
        // Compares the zone inlet with the stream the superheater train actually started from.
        InputContinuityResidual = ThermalResidual.FromPowerTerms(
            InputPowerKw,
            superheaterTrain.GasIn.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        // The gas leaving the superheater train is taken from Primary, not from the train as a
        // whole. This residual checks that the evaporator received exactly that stream. Reading a
        // different segment's outlet here would hide a gap between the two stages.
        SuperheaterTrainToEvaporatorContinuityResidual = ThermalResidual.FromPowerTerms(
            superheaterTrain.Primary.GasOut.EnthalpyFlowKw,
            evaporator2.GasIn.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        // Checks that the envelope received the evaporator's outlet stream unchanged.
        EvaporatorToEnvelopeContinuityResidual = ThermalResidual.FromPowerTerms(
            evaporator2.GasOut.EnthalpyFlowKw,
            envelope.GasIn.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        // Both sides are built from the same two properties, so this residual is zero by
        // construction here. It only reports a mismatch if the formula for
        // UsefulHeatToSteamPowerKw is changed without changing this one.
        UsefulHeatCouplingResidual = ThermalResidual.FromPowerTerms(
            UsefulHeatToSteamPowerKw,
            SuperheaterMetalToSteamPowerKw + Evaporator2MetalToWaterPowerKw,
            minimumBalanceReferencePowerKw);
    }

    /// <summary>Идентификатор зоны.</summary>
    public ThermalZoneId ZoneId { get; }

    /// <summary>Вход газа до первого состояния Superheater 4․2.</summary>
    public HotGasStream GasIn { get; }

    /// <summary>Выход газа после оболочки и до Zone 4.</summary>
    public HotGasStream GasOut { get; }

    /// <summary>Внутренний результат Superheater 4․2/4․3.</summary>
    public SuperheaterTrainResult SuperheaterTrain { get; }

    /// <summary>Внутренний результат Evaporator 2.</summary>
    public ConvectiveEvaporatorMetalResult Evaporator2 { get; }

    /// <summary>Внутренний результат оболочки.</summary>
    public ConvectivePassEnvelopeResult Envelope { get; }

    /// <summary>Обновлённое состояние оболочки после устойчивой точки.</summary>
    public ThermalNodeState EnvelopeNode { get; }

    /// <summary>Обновлённое металлическое состояние Evaporator 2.</summary>
    public ThermalNodeState Evaporator2MetalNode { get; }

    /// <summary>Вход горячего газа в Superheater 4․2.</summary>
    public double InputPowerKw { get; }

    /// <summary>Суммарный конвективный газовый поток в обоих внутренних сегментах.</summary>
    public double SuperheaterGasToMetalPowerKw { get; }

    /// <summary>Сумма 4․3/4․2 металл-пар.</summary>
    public double SuperheaterMetalToSteamPowerKw { get; }

    /// <summary>Чистое накопление тепла обоих металлических состояний.</summary>
    public double SuperheaterMetalStorageRateKw { get; }

    /// <summary>Конвективный поток Evaporator 2.</summary>
    public double Evaporator2ConvectivePowerKw { get; }

    /// <summary>Металл-вода Evaporator 2.</summary>
    public double Evaporator2MetalToWaterPowerKw { get; }

    /// <summary>Накопление Evaporator 2.</summary>
    public double Evaporator2MetalStorageRateKw { get; }

    /// <summary>Полезное тепло Zone 3: металл-пар плюс металл-вода, а не газ-вода.</summary>
    public double UsefulHeatToSteamPowerKw { get; }

    /// <summary>Потеря оболочки наружу.</summary>
    public double EnvironmentLossPowerKw { get; }

    /// <summary>Положительный входящий поток от окружения.</summary>
    public double EnvironmentHeatGainPowerKw { get; }

    /// <summary>Чистый обмен оболочки с окружением.</summary>
    public double EnvironmentNetPowerKw { get; }

    /// <summary>Чистое накопление тепла Zone 3.</summary>
    public double StorageRateKw { get; }

    /// <summary>Переизлучение оболочки к последующим ступеням.</summary>
    public double ReemittedDownstreamPowerKw { get; }

    /// <summary>Полная энтальпия выхода в Zone 4.</summary>
    public double ToRecoveryPowerKw { get; }

    /// <summary>Температура горячего входа.</summary>
    public double GasInTemperatureKelvin { get; }

    /// <summary>Температура газа после обоих сегментов Superheater.</summary>
    public double AfterSuperheaterTemperatureKelvin { get; }

    /// <summary>Температура после Evaporator 2.</summary>
    public double AfterEvaporator2TemperatureKelvin { get; }

    /// <summary>Температура газового выхода.</summary>
    public double GasOutTemperatureKelvin { get; }

    /// <summary>Температура оболочки.</summary>
    public double EnvelopeTemperatureKelvin { get; } 

    /// <summary>Сводные границы внутренних обменов и оболочки.</summary>
    public ImmutableArray<ThermalClamp> Clamps { get; }

    /// <summary>Всегда один подшаг; циклы 4․2/4․3 выполняются внутри этого вызова.</summary>
    public int InternalSubstepCount { get; }

    /// <summary>Число вычислений решателя поезда Superheater 4․2/4․3.</summary>
    public int InternalIterationCount { get; }

    /// <summary>Явное замыкание баланса через выход в Zone 4.</summary>
    public ThermalPowerBalance Balance { get; }

    /// <summary>Непрерывность входа Zone 3 и Superheater 4․2.</summary>
    public ThermalResidual InputContinuityResidual { get; }

    /// <summary>Непрерывность Superheater 4․3 и Evaporator 2.</summary>
    public ThermalResidual SuperheaterTrainToEvaporatorContinuityResidual { get; }

    /// <summary>Непрерывность Evaporator 2 и общей оболочки Zone 3.</summary>
    public ThermalResidual EvaporatorToEnvelopeContinuityResidual { get; }

    /// <summary>Согласованность полезного тепла с суммой металл-пар и металл-вода.</summary>
    public ThermalResidual UsefulHeatCouplingResidual { get; }

    /// <summary>Residual баланса конвективного прохода.</summary>
    public ThermalResidual ZoneBalanceResidual => Balance.Residual;
}
