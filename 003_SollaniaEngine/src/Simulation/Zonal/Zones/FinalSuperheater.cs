using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Zone-level adapter for the single convective stage above the LTSH in the fixed
/// final-stage order; it delegates physics to SuperheaterStage without duplicating
/// the LTSH allocation schedule, obligations or internal loop. Its node id and stage
/// id are zone-level only; they do not extend the fixed eight-node/eight-stage Stage 2
/// contract or allow dynamic addition. It never writes a metal node, a thermal-balance
/// residual, a unit-balance residual or a state: evaluate-then-commit is the caller's.
/// </summary>
public sealed class FinalSuperheater
{
    /// <summary>
    /// The only state this adapter holds; every member forwards to it, so behaviour stays identical
    /// to the shared stage.
    /// </summary>
    private readonly SuperheaterStage _stage;

    public FinalSuperheater(
        ZonalSuperheaterStageConfiguration configuration,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw)
    {
        // Stage and node ids are fixed here, so every instance reports as the final superheater
        // and callers cannot pick another slot.
        _stage = new SuperheaterStage(
            ThermalStageId.FinalSuperheater,
            ThermalNodeId.FinalSuperheaterMetal,
            configuration,
            unitBalanceAbsoluteToleranceKw,
            minimumBalanceReferencePowerKw);
    }

    public ThermalNodeState CreateInitialState(double ambientTemperatureKelvin)
        => _stage.CreateInitialState(ambientTemperatureKelvin);

    public SuperheaterStageResult Evaluate(SuperheaterStageInput input)
        => _stage.Evaluate(input);

    /// <summary>
    /// The internal split into kernel, gas-out, steam-out and materialize lets the caller evaluate
    /// first and commit later; pass the same input and kernel to each step.
    /// </summary>
    internal SuperheaterMetalKernelResult EvaluateKernel(in SuperheaterStageInput input)
        => _stage.EvaluateKernel(in input);

    internal HotGasStream CreateGasOut(in SuperheaterStageInput input, in SuperheaterMetalKernelResult kernel)
        => _stage.CreateGasOut(in input, in kernel);

    internal SteamStream CreateSteamOut(in SuperheaterStageInput input, in SuperheaterMetalKernelResult kernel)
        => _stage.CreateSteamOut(in input, in kernel);

    /// <summary>
    /// Takes the streams built by the two Create calls, so those run before this one.
    /// </summary>
    internal SuperheaterStageResult Materialize(
        in SuperheaterStageInput input,
        in SuperheaterMetalKernelResult kernel,
        HotGasStream gasOut,
        SteamStream steamOut)
        => _stage.Materialize(in input, in kernel, gasOut, steamOut);
}
