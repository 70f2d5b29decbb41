/*
 * Immutable record holding one attemperator state: water supply and control sub-snapshots, command
 * and operational flags, opening and water-flow values, inlet and outlet steam streams,
 * temperature limits, evaluation counts and residuals. Every property is required and init-only,
 * so whoever creates it must set all of them in one object initializer, and two instances compare
 * equal by value.
 */
namespace Sollania.Contracts.Zonal;

public sealed record AttemperatorSnapshot
{
    public required AttemperatorWaterSupplySnapshot WaterSupply { get; init; }
    public required AttemperatorControlSnapshot Control { get; init; }
    public required bool EnabledCommand { get; init; }
    public required bool IsOperational { get; init; }

    /// <summary>
    /// The requested and effective opening fractions are kept as separate values, so both can be
    /// read side by side.
    /// </summary>
    public required double RequestedOpeningFraction { get; init; }

    public required double EffectiveOpeningFraction { get; init; }

    public required double AttemptedWaterMassFlowKgPerSecond { get; init; }

    public required double AdmittedWaterMassFlowKgPerSecond { get; init; }

    public required double? WaterSpecificEnthalpyKjPerKg { get; init; }
    public required double WaterEnthalpyFlowKw { get; init; }
    public required SteamStreamSnapshot SteamIn { get; init; }
    public required SteamStreamSnapshot SteamOut { get; init; }

    public required double FinalSteamTemperatureKelvin { get; init; }

    public required double MinimumOutletTemperatureKelvin { get; init; }

    /// <summary>
    /// This is nullable, so null means no value was given, and readers must check it before use.
    /// </summary>
    public required double? MaximumThermalWaterMassFlowKgPerSecond { get; init; }

    public required bool NozzlePressureSufficient { get; init; }

    public required string Restrictions { get; init; }
    public required int AdmissionEvaluationCount { get; init; }
    public required int TotalHydraulicEvaluationCount { get; init; }
    public required double MassResidualKgPerSecond { get; init; }
    public required double EnergyResidualKw { get; init; }
    public required double PressureResidualKpa { get; init; }
}
