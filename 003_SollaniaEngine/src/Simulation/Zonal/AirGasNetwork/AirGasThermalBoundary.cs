/*
 * Validates and stores the ambient pressure and one gas state for each of seventeen nodes. Ambient
 * reads entry 0, and At indexes the array by the node's integer value.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>Steady-state gas properties of one node.</summary>
internal readonly record struct AirGasThermalState(
    double TemperatureKelvin,
    double GasConstantJPerKgKelvin,
    double HeatCapacityRatio = 1.4);

/// <summary>Fresh-air source state and complete node thermal state.</summary>
internal sealed class AirGasThermalBoundary
{
    private readonly AirGasThermalState[] _states;
    internal AirGasThermalBoundary(double ambientPressurePa, IReadOnlyList<AirGasThermalState> states)
    {
        AirGasNetworkParameters.Positive(ambientPressurePa);
        if (states.Count != 17) throw new ArgumentException("Incomplete thermal boundary.");
        foreach (var s in states)
        {
            // Temperature must be finite and between 200 and 2500 K inclusive.
            if (!double.IsFinite(s.TemperatureKelvin) || s.TemperatureKelvin is < 200 or > 2500) throw new ArgumentOutOfRangeException(nameof(states));
            AirGasNetworkParameters.Positive(s.GasConstantJPerKgKelvin);
            // R·T is checked separately because a huge finite gas constant times up to 2500 K can
            // overflow to infinity.
            AirGasNetworkParameters.Positive(s.GasConstantJPerKgKelvin * s.TemperatureKelvin);
            // The heat capacity ratio must lie in (1, 1.67]; NaN is rejected explicitly.
            if (!double.IsFinite(s.HeatCapacityRatio) || s.HeatCapacityRatio <= 1 || s.HeatCapacityRatio > 1.67)
                throw new ArgumentOutOfRangeException(nameof(states));
        }
        AmbientPressurePa = ambientPressurePa;
        // The private copy keeps later edits to the caller's list from changing the stored states.
        _states = states.ToArray();
    }
    internal double AmbientPressurePa { get; }
    internal AirGasThermalState Ambient => _states[0];
    /// <summary>
    /// A node whose integer value falls outside 0–16 makes the array access throw
    /// IndexOutOfRangeException.
    /// </summary>
    internal AirGasThermalState At(AirGasNode node) => _states[(int)node];
}
