namespace Sollania.Contracts.Zonal;

/// <summary>Closed hydraulic state of one canonical spray path at a solver corrector.</summary>
public sealed record SprayHydraulicSnapshot
{
    public required double RequestedOpeningFraction { get; init; }

    /// <summary>
    /// May differ from the requested fraction; the record itself does not enforce any range or
    /// ordering between the two.
    /// </summary>
    public required double EffectiveOpeningFraction { get; init; }

    /// <summary>The nonnegative mass rate before valve authority scaling.</summary>
    public required double AttemptedMassFlowKgPerSecond { get; init; }

    /// <summary>The discharge delivered through the spray path.</summary>
    public required double MassFlowKgPerSecond { get; init; }

    public required double BackPressureKpaAbsolute { get; init; }

    /// <summary>
    /// Each loss term is kept separately in kilopascals.
    /// </summary>
    public required double LineLossKpa { get; init; }

    public required double RegulationLossKpa { get; init; }

    public required double NozzleLossKpa { get; init; }

    public required double CheckValveLossKpa { get; init; }

    public required double StaticElevationKpa { get; init; }

    /// <summary>
    /// Null marks an absent observation rather than a zero pressure, so consumers must test for a
    /// value before using it.
    /// </summary>
    public required double? NozzleInletPressureKpaAbsolute { get; init; }

    public required double? NozzleInletTemperatureKelvin { get; init; }

    /// <summary>
    /// The nozzle inlet enthalpy when the path closes SteamTabLib at exactly
    /// that observed condition; otherwise an explicit absent observation.
    /// </summary>
    public required double? SpecificEnthalpyKjPerKg { get; init; }

    /// <summary>
    /// Null when no residual was computed for this corrector; a zero value instead means the
    /// pressure balance closed.
    /// </summary>
    public required double? HydraulicResidualKpa { get; init; }

    /// <summary>False when gravity alone reverses the requested outward spray.</summary>
    public required bool NozzlePressureSufficient { get; init; }

    public required string Limits { get; init; }
}
