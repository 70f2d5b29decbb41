/*
 * Plain value records for the solver: an operating point of two fan speed ratios, two openings and
 * a furnace gas mass transfer; a guess of the two bed transfer rates; and one node's absolute and
 * gauge pressures.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

internal readonly record struct AirGasOperatingPoint(
    double ForcedDraftSpeedRatio,
    double InducedDraftSpeedRatio,
    double BagasseOpening,
    double GasOpening,
    double FurnaceGasMassTransferKgPerSecond);

/// <summary>The two bed mass-transfer rates.</summary>
internal readonly record struct AirGasFlowGuess(double BagasseKgPerSecond, double GasKgPerSecond);
internal readonly record struct AirGasNodeResult(AirGasNode Id, double AbsolutePressurePa, double GaugePressurePa);
