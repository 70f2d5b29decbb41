using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

/// <summary>A host-exclusive immutable feedwater tank and atmospheric deaerator result.</summary>
public sealed record FeedwaterTankSnapshot
{
    /// <summary>True when the automatic tank network is enabled. Explicit manual valves remain authoritative when false.</summary>
    public bool IsActive { get; init; } = true;

    /// <summary>Derived feedpump return-deferral envelope and reasons.</summary>
    public required FeedwaterReturnCapacitySnapshot ReturnCapacity { get; init; }

    /// <summary>Zero only before the authoritative tank has completed a successful deaerator step.</summary>
    public required long Revision { get; init; }

    /// <summary>Nominal 60 Hz boundary interval used by deterministic tank and deaerator stepping.</summary>
    public required double StepSeconds { get; init; }

    /// <summary>
    /// Tank inventory at the start of the step; together with After it brackets every flow recorded
    /// below.
    /// </summary>
    public required FeedwaterTankInventorySnapshot Before { get; init; }
    public required FeedwaterTankInventorySnapshot After { get; init; }

    /// <summary>Every kilogram returned by this step; it is not subtracted from Withdrawal.</summary>
    public required FeedwaterTankInventorySnapshot Return { get; init; }

    /// <summary>Nonnegative simulation-owned make-up admitted by the tank automation.</summary>
    public required FeedwaterTankInventorySnapshot Makeup { get; init; }

    /// <summary>Withdrawal is the loss of stored liquid before return and remains separate.</summary>
    public required FeedwaterTankInventorySnapshot Withdrawal { get; init; }

    /// <summary>
    /// Vent and Overflow are separate losses, kept apart from Withdrawal so each one appears on its
    /// own in the balance.
    /// </summary>
    public required FeedwaterTankInventorySnapshot Vent { get; init; }
    public required FeedwaterTankInventorySnapshot Overflow { get; init; }
    /// <summary>
    /// Heat lost from the tank during this step, which enters the energy balance alongside the mass
    /// flows.
    /// </summary>
    public required double HeatLossKj { get; init; }
    public required double PressureKpaAbsolute { get; init; }
    public required double TemperatureKelvin { get; init; }
    public required double LevelMetres { get; init; }
    public required double SolidsPpm { get; init; }
    /// <summary>
    /// Stored liquid that can still be withdrawn, given separately from the After inventory.
    /// </summary>
    public required double AvailableMassKg { get; init; }
    public required bool MakeupOpen { get; init; }
    /// <summary>
    /// Mass balance error for this step: After should equal Before plus Return and Makeup, minus
    /// Withdrawal, Vent and Overflow.
    /// </summary>
    public required double MassResidualKg { get; init; }
    /// <summary>
    /// Energy balance error for this step; it includes HeatLossKj as well as the enthalpy carried
    /// by each flow.
    /// </summary>
    public required double EnergyResidualKj { get; init; }
    public required double SolidsResidualKg { get; init; }
    public required int ThermalEvaluations { get; init; }
}

/// <summary>One selected named saturated-steam enthalpy baseline. This is not the legacy steam-energy labelling.</summary>
public sealed record SteamEnergyReferenceSnapshot
{
    public required SteamEnergyReferenceId Id { get; init; }
    public required string Version { get; init; }
    public required string Description { get; init; }
    /// <summary>
    /// Stream enthalpies are measured relative to this specific enthalpy, which serves as their
    /// zero point.
    /// </summary>
    public required double ReferenceSpecificEnthalpyKjPerKg { get; init; }
    public required string PropertyModel { get; init; }
}

/// <summary>Absolute enthalpy of one reconciled steam stream at its current state and reference.</summary>
public sealed record SteamEnergyStreamSnapshot
{
    public required SteamEnergyStreamId StreamId { get; init; }
    public required SteamStreamSnapshot State { get; init; }
    /// <summary>
    /// Depends on ReferenceId, so two values can only be compared when they share the same
    /// reference baseline.
    /// </summary>
    public required double EnthalpyFlowKw { get; init; }
    public required SteamEnergyReferenceId ReferenceId { get; init; }
}
