using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Explicit physical parameters for the internal waterwalls &lt;-&gt; envelope radiative,
/// convective and thermal-resistance exchange, resolved by ZonalPlant from its own
/// declared configuration. The waterwalls minimum approach protects the active
/// internal heat-split loop; the envelope has no inlet and participates only in the
/// internal loss loop.
/// </summary>
internal sealed record FurnaceCoupledExchangeParameters
{
    public required double WaterwallsEffectiveRadiativeExchangeAreaSquareMetres { get; init; }

    public required double EnvelopeEffectiveRadiativeExchangeAreaSquareMetres { get; init; }

    public required double WaterwallsGasConvectiveConductanceKwPerKelvin { get; init; }

    public required double EnvelopeGasConvectiveConductanceKwPerKelvin { get; init; }

    /// <summary>
    /// Keeps the waterwalls metal from getting closer than this many kelvin to the gas, which
    /// protects the active heat-split loop.
    /// </summary>
    public required double WaterwallsMinimumApproachKelvin { get; init; }

    public required double WaterwallsMetalToWaterConductanceKwPerKelvin { get; init; }

    /// <summary>
    /// Only the envelope loses heat to ambient; the waterwalls' external loss goes through the
    /// envelope.
    /// </summary>
    public required double EnvelopeLossConductanceKwPerKelvin { get; init; }

    public required double AmbientTemperatureKelvin { get; init; }

    /// <summary>
    /// Caps the coupling loop, and FurnaceCouplingRelativeTolerance is the convergence test it
    /// uses.
    /// </summary>
    public required int MaximumFurnaceCouplingIterations { get; init; }

    public required double FurnaceCouplingRelativeTolerance { get; init; }

    public required double UnitBalanceAbsoluteToleranceKw { get; init; }

    /// <summary>
    /// Floor for the power that balance residuals are scaled against, so a near-zero duty does not
    /// inflate the relative error.
    /// </summary>
    public required double MinimumBalanceReferencePowerKw { get; init; }

    /// <summary>
    /// Upper bound on how many pieces one step may be split into.
    /// </summary>
    public required int MaximumInternalSubsteps { get; init; }
}

/// <summary>
/// The full internal metal state of the furnace-coupled exchange: the waterwalls
/// resolvable with the active parallel circuit, plus the envelope, which supplies the
/// waterwalls' external loss and participates only in the internal loss balance.
/// </summary>
internal sealed record FurnaceCoupledExchangeState(
    ThermalNodeState WaterwallsMetal,
    ThermalNodeState Envelope);

/// <summary>
/// A one-step call into the internal exchange: the gas reaching the furnace exchange
/// (not yet the waterwalls control gas), the full internal state, the active loop's
/// representative water-side temperature, and the available absorption power (the
/// parallel circuit's remaining downstream absorption capacity).
/// </summary>
internal sealed record FurnaceCoupledExchangeInput(
    double StepSeconds,
    HotGasStream GasIn,
    FurnaceCoupledExchangeState StateIn,
    double WaterSideTemperatureKelvin,
    double AvailableWaterAbsorptionPowerKw);
