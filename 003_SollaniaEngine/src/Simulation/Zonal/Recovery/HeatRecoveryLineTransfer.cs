using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.State;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>Stores one finite-line recovery calculation.</summary>
/// <param name="LineNodeOut">The validated end-of-step line-node state.</param>
/// <param name="UsefulHeatToColdPowerKw">The non-negative power actually delivered to the cold stream.</param>
/// <param name="UnconstrainedUsefulHeatToColdPowerKw">The hot-to-cold transfer before the remaining line limit.</param>
/// <param name="StorageRateKw">The heat accumulated in the line node during the step.</param>
/// <param name="Residual">The calculation-time burner-to-recovery balance term.</param>
internal sealed record HeatRecoveryLineTransfer(
    ThermalNodeState LineNodeOut,
    double UsefulHeatToColdPowerKw,
    double UnconstrainedUsefulHeatToColdPowerKw,
    double StorageRateKw,
    ThermalResidual Residual);
