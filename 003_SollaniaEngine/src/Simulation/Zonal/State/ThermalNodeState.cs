/*
 * Holds one thermal node's identity, heat capacity, reference temperature and temperature, and
 * derives its stored energy as heat capacity times the temperature rise above the reference. For
 * example, 2 kJ/K at 300 K over a 273.15 K reference stores 53.7 kJ. Every value is checked in the
 * constructor, so any instance has finite, non-negative stored energy.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Engine.Simulation.Zonal.State;

/// <summary>
/// Immutable lumped capacitance for one thermal quasi-node. <see cref="StoredEnergyKj" />
/// is a float64 engineering quantity.
/// </summary>
public sealed record ThermalNodeState
{
    public ThermalNodeState(
        ThermalNodeId nodeId,
        double heatCapacityKjPerKelvin,
        double energyReferenceTemperatureKelvin,
        double temperatureKelvin)
    {
        // Rejects both values outside the enum and the Unspecified member.
        if (!Enum.IsDefined(nodeId) || nodeId == ThermalNodeId.Unspecified)
        {
            throw new ArgumentOutOfRangeException(nameof(nodeId), nodeId,
                "A thermal node requires a defined, non-unspecified identity.");
        }

        RequirePositiveFinite(heatCapacityKjPerKelvin, nameof(heatCapacityKjPerKelvin));
        RequireNonNegativeFinite(
            energyReferenceTemperatureKelvin,
            nameof(energyReferenceTemperatureKelvin));
        // A temperature below the reference is refused, so stored energy is never negative.
        if (!double.IsFinite(temperatureKelvin)
            || temperatureKelvin < energyReferenceTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(nameof(temperatureKelvin), temperatureKelvin,
                "Temperature must be finite and no lower than the node energy reference.");
        }

        double storedEnergyKj = heatCapacityKjPerKelvin
            * (temperatureKelvin - energyReferenceTemperatureKelvin);
        // Finite inputs can still overflow when multiplied; for example, a heat capacity near
        // double.MaxValue times a 10 K rise gives infinity.
        if (!double.IsFinite(storedEnergyKj))
        {
            throw new ArgumentOutOfRangeException(nameof(temperatureKelvin), temperatureKelvin,
                "The resulting stored energy must remain finite.");
        }

        NodeId = nodeId;
        HeatCapacityKjPerKelvin = heatCapacityKjPerKelvin;
        EnergyReferenceTemperatureKelvin = energyReferenceTemperatureKelvin;
        TemperatureKelvin = temperatureKelvin;
        StoredEnergyKj = storedEnergyKj;
    }

    public ThermalNodeId NodeId { get; }

    public double HeatCapacityKjPerKelvin { get; }

    public double EnergyReferenceTemperatureKelvin { get; }

    public double TemperatureKelvin { get; }

    public double StoredEnergyKj { get; }

    /// <summary>
    /// Creates a new node through the constructor, so the new temperature is validated and stored
    /// energy is recomputed with the same capacity and reference.
    /// </summary>
    public ThermalNodeState WithTemperatureKelvin(double temperatureKelvin) =>
        new(NodeId, HeatCapacityKjPerKelvin, EnergyReferenceTemperatureKelvin, temperatureKelvin);

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value,
                "Value must be finite and non-negative.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        // Runs the non-negative check first, so NaN and infinity get that message, and only zero
        // reaches the check below.
        RequireNonNegativeFinite(value, parameterName);
        if (value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value,
                "Value must be greater than zero.");
        }
    }
}
