/*
 * Immutable record of one air/gas network component's computed state: its inlet and outlet port
 * ids, its pressure differentials and losses in pascals, its mass flow, its actuator command and
 * position, and its fan power in kilowatts. Every property is required, so an object initializer
 * must set each one, and the nullable ones may be set to null.
 */
namespace Sollania.Contracts.Zonal;

/// <summary>Status-complete component state.</summary>
public sealed record AirGasComponentSnapshot
{
    public required string Id { get; init; }
    public required string InletPortId { get; init; }
    public required string OutletPortId { get; init; }
    public required bool IsFan { get; init; }
    public required bool IsClosed { get; init; }
    /// <summary>
    /// Free text; the CSV export writes it unchanged into its DifferentialConvention column.
    /// </summary>
    public required string DifferentialConvention { get; init; }
    public required double StaticDifferentialPa { get; init; }
    public required double TotalDifferentialPa { get; init; }
    public required double SignedDissipativeLossPa { get; init; }
    public required double FanTotalRisePa { get; init; }
    public required double? PressureResidualPa { get; init; }
    public required double MassFlowKgPerSecond { get; init; }
    public required double? Command { get; init; }
    public required double? EffectivePosition { get; init; }
    public required string? ActuatorUnit { get; init; }
    public required bool Automatic { get; init; }
    public required bool Saturated { get; init; }
    public required double FanShaftPowerKw { get; init; }
    public required double FanElectricalPowerKw { get; init; }
    public required double FanMotorLossPowerKw { get; init; }
}
