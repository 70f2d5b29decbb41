/*
 * Defines the result types returned by this namespace: a simulation snapshot split into sections,
 * plus lease, configuration-catalog, command and wait results. SimulationSnapshotJsonConverter
 * writes every SimulationSnapshot, wherever it is serialized. It walks the snapshot's public
 * properties by reflection and writes each value itself, so NaN and infinity in any double or
 * float become JSON null, since JSON has no number form for them. Members marked JsonIgnore Always
 * are left out, and WhenWritingNull members are dropped only when null. The converter is
 * write-only, and reading a snapshot throws.
 */
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;

#pragma warning disable CS1591
namespace Sollania.Mcp;
/// <summary>
/// The converter is attached to the type, so the serializer uses it for every SimulationSnapshot
/// value, including one nested in WaitConditionResult. The nested section objects are then written
/// by the converter's reflection walk rather than by the serializer's own contract for those types.
/// </summary>
[JsonConverter(typeof(SimulationSnapshotJsonConverter))]
public sealed class SimulationSnapshot
{
    /// <summary>
    /// Sequence, ActuatorRevision and ConfigurationRevision are plain counters set by whoever
    /// builds the snapshot. CommandResult carries the same three numbers, with SnapshotSequence
    /// there, so a caller can compare a command outcome against a snapshot by them.
    /// </summary>
    public long Sequence { get; init; }

    public long ActuatorRevision { get; init; }

    public long StepIndex { get; init; }

    /// <summary>
    /// Through the converter's DateTime case this is written as an ISO 8601 string.
    /// </summary>
    public DateTime CapturedAtUtc { get; init; }

    public double SimulationTimeSeconds { get; init; }

    public SimulationLifecycleState State { get; init; }

    public long ConfigurationRevision { get; init; }

    public SnapshotDetail Detail { get; init; }

    /// <summary>
    /// A nullable string with no WhenWritingNull marker, so when unset it still appears in the
    /// output as JSON null.
    /// </summary>
    public string? Fault { get; init; }

    /// <summary>
    /// The sections initialised with default! hold null until the builder sets them, and a null
    /// section writes as JSON null through the converter.
    /// </summary>
    public AirGasNetworkSnapshot AirGasNetwork { get; init; } = default!;

    public EngineActuatorSnapshot Actuators { get; init; } = default!;

    public FeedwaterTankSnapshot FeedwaterTank { get; init; } = default!;

    public FeedwaterSourceSnapshot FeedwaterSource { get; init; } = default!;

    public FeedwaterPumpingSnapshot FeedwaterPumping { get; init; } = default!;

    public AttemperatorSnapshot Attemperator { get; init; } = default!;

    /// <summary>
    /// The only section typed as nullable; when not set it is written as null.
    /// </summary>
    public SweetwaterCondenserSnapshot? SweetwaterCondenser { get; init; }

    public ZonalPlantSnapshot ZonalPlant { get; init; } = default!;

    /// <summary>
    /// The sections marked JsonIgnore Always (combustion, heat recovery, energy, diagnostics,
    /// clamps) stay readable to code holding the object but are skipped by the converter, so they
    /// never appear in the JSON. Tds and Performance, declared between them, are written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Always)]
    public SimulationCombustionSnapshot Combustion { get; init; } = default!;

    [JsonIgnore(Condition = JsonIgnoreCondition.Always)]
    public SimulationHeatRecoverySnapshot HeatRecovery { get; init; } = default!;

    [JsonIgnore(Condition = JsonIgnoreCondition.Always)]
    public SimulationEnergySnapshot Energy { get; init; } = default!;

    public SimulationTdsSnapshot Tds { get; init; } = default!;

    [JsonIgnore(Condition = JsonIgnoreCondition.Always)]
    public SimulationDiagnosticsSnapshot Diagnostics { get; init; } = default!;

    [JsonIgnore(Condition = JsonIgnoreCondition.Always)]
    public SimulationClampSnapshot Clamps { get; init; } = default!;

    public SimulationPerformanceSnapshot Performance { get; init; } = default!;

    /// <summary>
    /// These four sections default to empty instances, so a snapshot built without them still
    /// writes full objects whose nullable values are null and whose flags are false.
    /// </summary>
    public SimulationInputsSnapshot Inputs { get; init; } = new();

    public SimulationControlModesSnapshot ControlModes { get; init; } = new();

    public SimulationProcessSnapshot Process { get; init; } = new();

    public SimulationAlarmSnapshot Alarms { get; init; } = new();
}

/// <summary>
/// Each nullable double here writes as null both when unset and when it holds NaN or infinity, so a
/// JSON reader cannot tell those two cases apart.
/// </summary>
public sealed class SimulationInputsSnapshot
{
    public double? BaseFuelFlowKgPerSecond { get; init; }

    public double? AssistFuelFlowKgPerSecond { get; init; }

    public double? BaseFuelValveOpening { get; init; }

    public double? AssistFuelValveOpening { get; init; }

    public double? BaseAirFlowKgPerSecond { get; init; }

    public double? AssistAirFlowKgPerSecond { get; init; }

    public double? SteamValveOpening { get; init; }

    public double? WaterFeedCommandKgPerSecond { get; init; }

    public double? WaterFeedActualKgPerSecond { get; init; }

    public double? WaterPurgeKgPerSecond { get; init; }

    public double? FuelMoistureFraction { get; init; }

    /// <summary>
    /// Unlike the measured inputs, the valve-open requests are non-nullable and default to false.
    /// </summary>
    public bool SafetyValveOpenRequested { get; init; }

    public bool SuperheaterSafetyValveOpenRequested { get; init; }
}

public sealed class SimulationControlModesSnapshot
{
    /// <summary>
    /// Following the relation documented on the setpoints below, an absolute setpoint of 11.0132
    /// bar(a) corresponds to a gauge setpoint of 10.0 bar(g).
    /// </summary>
    public bool PressurePidEnabled { get; init; }

    /// <summary>Absolute process-pressure setpoint (`bar(a)`). Null when no automatic control mode owns pressure setpoint.</summary>
    public double? PressureSetpointAbsoluteBar { get; init; }

    /// <summary>Compatibility pressure setpoint (`bar(g)`). Gauge + 1.0132 equals <see cref="PressureSetpointAbsoluteBar"/>.</summary>
    public double? PressureSetpointGaugeBar { get; init; }

    public bool WaterLevelPidEnabled { get; init; }

    public bool TdsPidEnabled { get; init; }

    public bool AirGasAutomaticEnabled { get; init; }

    public bool FanSpeedAutomaticEnabled { get; init; }

    public bool OxygenTrimEnabled { get; init; }

    public bool AutoConsumptionEnabled { get; init; }

    public bool AutoMoistureEnabled { get; init; }
}

/// <summary>
/// Uses the same offset as the control setpoints: 5.0132 bar(a) in PressureAbsoluteBar reads 4.0
/// bar(g) in PressureGaugeBar.
/// </summary>
public sealed class SimulationProcessSnapshot
{
    /// <summary>Saturated drum pressure (`bar(a)`), true ISO-style absolute pressure at the current saturation-temperature state.</summary>
    public double? PressureAbsoluteBar { get; init; }

    /// <summary>Compatibility gauge pressure (`bar(g) = bar(a) - 1.0132`), not a pseudo-absolute pressure.</summary>
    public double? PressureGaugeBar { get; init; }

    public double? SaturationTemperatureC { get; init; }

    public double? TotalMassKg { get; init; }

    public double? LiquidMassKg { get; init; }

    public double? GlobalSteamQuality { get; init; }

    public double? OutletSteamQuality { get; init; }

    /// <summary>
    /// True and indicated levels are kept as separate values. The bias between them is the one
    /// described on WaterLevelFalseDeltaMm in the diagnostics section, which the snapshot does not
    /// write to JSON.
    /// </summary>
    public double? WaterLevelTrueMm { get; init; }

    public double? WaterLevelIndicatedMm { get; init; }

    public double? AvailableDrumWithdrawalKgPerSecond { get; init; }

    /// <summary>
    /// Requested and effective openings are stored side by side, so a difference between the
    /// command and what took effect is visible in one snapshot.
    /// </summary>
    public double? ProcessValveRequestedOpening { get; init; }

    public double? ProcessValveEffectiveOpening { get; init; }

    public double? PostDemisterProcessFlowKgPerSecond { get; init; }

    public double? FactorySteamFlowKgPerSecond { get; init; }

    public double? CarryoverLiquidKgPerSecond { get; init; }

    public double? SafetyFlowKgPerSecond { get; init; }

    public double? SuperheaterSafetyFlowKgPerSecond { get; init; }

    public double? FinalSuperheaterOutletTemperatureC { get; init; }

    public double? HeaderPressureBar { get; init; }

    public double? HeaderInletFlowKgPerSecond { get; init; }

    public double? OxygenRawDryMoleFraction { get; init; }

    public double? OxygenMeasuredDryMoleFraction { get; init; }

    public double? CarbonDioxideRawDryMoleFraction { get; init; }

    public double? OxygenTrimOutput { get; init; }
}

public sealed class SimulationAlarmSnapshot
{
    public bool PressureOutsideOperatingRange { get; init; }

    public bool WaterLevelOutsideOperatingRange { get; init; }

    public bool SafetyValveOpen { get; init; }

    public bool SuperheaterSafetyValveOpen { get; init; }

    public bool SteamQualityLow { get; init; }

    public bool EconomizerLowSubcooling { get; init; }

    public bool EconomizerTemperatureRiseLow { get; init; }

    public bool AirPreheaterTemperatureRiseLow { get; init; }

    public bool SuperheaterApproachLow { get; init; }

    public bool LowTemperature { get; init; }

    public bool Flameout { get; init; }

    public bool BaseFuelFlameout { get; init; }

    public bool AssistFuelFlameout { get; init; }

    /// <summary>
    /// A long counter kept beside the boolean flameout flags; like every non-nullable member it
    /// defaults to 0.
    /// </summary>
    public long FlameoutSequence { get; init; }

    /// <summary>Latching status for the autonomous startup path. The zonal burner controller and
    /// fault-driven pilot-gas fallback have their own visibility and remain independent. Clear through
    /// <c>control.clearFaults</c> after the cause has been corrected.</summary>
    public bool AirGasRecoveryPaused { get; init; }
    /// <summary>
    /// Defaults to an empty string rather than null, so it is written as a string unless explicitly
    /// set to null.
    /// </summary>
    public string FlameoutDiagnostic { get; init; } = "";

    public bool TdsHigh { get; init; }

    public bool TdsLow { get; init; }
}

/// <summary>
/// The snapshot's Combustion property is always ignored, so these values reach JSON only when this
/// object is serialized on its own.
/// </summary>
public sealed class SimulationCombustionSnapshot
{
    public double? BaseFuelPowerKjPerSecond { get; init; }

    public double? AssistFuelPowerKjPerSecond { get; init; }

    public double? FuelMassFlowKgPerSecond { get; init; }

    public double? AirMassFlowKgPerSecond { get; init; }

    public double? EffectiveLambda { get; init; }

    public double? DynamicReleaseEfficiencyPercent { get; init; }

    public double? FurnaceTemperatureC { get; init; }

    public double? WallTemperatureC { get; init; }

    public double? StackTemperatureC { get; init; }

    public double? OxygenDryVolumePercent { get; init; }

    public double? CarbonDioxideDryVolumePercent { get; init; }
}

public sealed class SimulationHeatRecoverySnapshot
{
    public double? EconomizerEffectiveness { get; init; }

    public double? EconomizerApproachC { get; init; }

    public double? EconomizerGasInC { get; init; }

    public double? EconomizerGasOutC { get; init; }

    public double? EconomizerWaterInC { get; init; }

    public double? EconomizerWaterOutC { get; init; }

    public double? EconomizerHeatKjPerSecond { get; init; }

    public double? AirPreheaterGasInC { get; init; }

    public double? AirPreheaterGasOutC { get; init; }

    public double? AirPreheaterAirInC { get; init; }

    public double? AirPreheaterAirOutC { get; init; }

    public double? AirPreheaterHeatKjPerSecond { get; init; }
}

public sealed class SimulationEnergySnapshot
{
    public double? ChemicalPowerKjPerSecond { get; init; }

    public double? CombustionPowerKjPerSecond { get; init; }

    public double? HeatToWaterKjPerSecond { get; init; }

    public double? HeatToSuperheaterKjPerSecond { get; init; }

    public double? HeatToWallKjPerSecond { get; init; }

    public double? HeatToStackKjPerSecond { get; init; }

    public double? WallLossKjPerSecond { get; init; }

    public double? StackLossKjPerSecond { get; init; }

    public double? ShellLossKjPerSecond { get; init; }

    public double? BlowdownLossKjPerSecond { get; init; }

    public double? TotalEnvironmentalLossKjPerSecond { get; init; }

    public double? SteamUtilityKjPerSecond { get; init; }

    public double? RecoveryUtilityKjPerSecond { get; init; }

    public double? BoilerEfficiency { get; init; }

    public double? BoilerEfficiencyWithBlowdown { get; init; }
}

/// <summary>
/// One of the few physics sections the snapshot writes; all its values are nullable and go through
/// the same non-finite-to-null rule.
/// </summary>
public sealed class SimulationTdsSnapshot
{
    public double? ConcentrationPpm { get; init; }

    public double? ConductivityMicroSiemensPerCm { get; init; }

    public double? EffectiveBlowdownKgPerSecond { get; init; }

    public double? EquilibriumBlowdownKgPerSecond { get; init; }

    public double? FeedKgPerSecond { get; init; }

    public double? SetpointPpm { get; init; }

    public double? CarryoverKgPerSecond { get; init; }
}

/// <summary>
/// Excluded from snapshot JSON through the Diagnostics property's JsonIgnore Always, like the
/// combustion, heat-recovery, energy and clamp sections.
/// </summary>
public sealed class SimulationDiagnosticsSnapshot
{
    /// <summary>Indicator bias (`mm`), not a second liquid inventory DOF. Positive values indicate false-high level relative to true level.</summary>
    public double? WaterLevelFalseDeltaMm { get; init; }

    public double? SteamAccumulationRateKgPerSecond { get; init; }

    public double? SteamRecondensedKgPerSecond { get; init; }

    public double? SteamDeliverableKgPerSecond { get; init; }

    public double? FinalSuperheaterOutletQuality { get; init; }

    public double? HeaderLinePressureDropBar { get; init; }

    public double? FlameHeatInjectionKjPerSecond { get; init; }

    public double? GasStorageKjPerSecond { get; init; }

    public double? WallStorageKjPerSecond { get; init; }

    public double? ShellStorageKjPerSecond { get; init; }

    public double? LatentStorageKjPerSecond { get; init; }

    public double? StackStorageKjPerSecond { get; init; }

    public double? TotalUtilityKjPerSecond { get; init; }

    public double? GasResidualTotalKjPerSecond { get; init; }

    public double? GasSinksTotalKjPerSecond { get; init; }

    public double? GasResidualCoreKjPerSecond { get; init; }

    public double? HeatRecoveryResidualKjPerSecond { get; init; }

    public double? GasSinksCoreKjPerSecond { get; init; }

    public double? GasSinksBranchKjPerSecond { get; init; }

    public double? InitialStackAvailableKjPerSecond { get; init; }

    public double? SteamOnlyEfficiency { get; init; }

    public double? RecoveryEfficiency { get; init; }

    public double? WaterFeedTemperatureC { get; init; }

    public double? EvaporatorGasInC { get; init; }

    public double? EvaporatorGasOutC { get; init; }

    public double? DomeShellTemperatureC { get; init; }

    public double? SteamToShellHeatKjPerSecond { get; init; }

    public double? StackToFeedHeatKjPerSecond { get; init; }

    public double? EconomizerStackFraction { get; init; }

    public double? EconomizerEfficiencyGain { get; init; }

    public double? EconomizerLineStorageKjPerSecond { get; init; }

    public double? ExternalAirMassFlowKgPerSecond { get; init; }

    public double? EffectiveGasHeatCapacityKjPerSecondC { get; init; }

    public double? FlameTemperatureCapC { get; init; }
}

/// <summary>
/// Every member starts as a fresh ClampState, so each subsystem reads as inactive with reason OK
/// until the builder sets it.
/// </summary>
public sealed class SimulationClampSnapshot
{
    public ClampState Flame { get; init; } = new();

    public ClampState SuperheaterTrain { get; init; } = new();

    public ClampState Evaporator { get; init; } = new();

    public ClampState Economizer { get; init; } = new();

    public ClampState Wall { get; init; } = new();

    public ClampState AirPreheater { get; init; } = new();

    public ClampState Stack { get; init; } = new();
}

/// <summary>
/// A default ClampState is Active false with Reason OK.
/// </summary>
public sealed class ClampState
{
    public bool Active { get; init; }

    public string Reason { get; init; } = "OK";
}

/// <summary>
/// Both timings are nullable; when unset they write as null.
/// </summary>
public sealed class SimulationPerformanceSnapshot
{
    public double? SimulationStepAverageMicroseconds { get; init; }

    public double? SimulationStepSeconds { get; init; }
}

/// <summary>
/// LeaseId, Owner and ExpiresAtUtc are nullable, so a result can carry only Success and Message.
/// </summary>
public sealed class ControlLeaseResult
{
    public bool Success { get; init; }

    public string Message { get; init; } = string.Empty;

    public string? LeaseId { get; init; }

    public string? Owner { get; init; }

    public DateTime? ExpiresAtUtc { get; init; }
}

/// <summary>Dictionary-shaped read result; keys are the display names only (use property paths for writes).</summary>
public sealed class ConfigurationReadResult
{
    public long Revision { get; init; }

    public string Section { get; init; } = "All";

    /// <summary>
    /// Typed as object, so the runtime type decides the JSON shape. The default new() is a bare
    /// object with no public properties and writes as an empty object.
    /// </summary>
    public object Values { get; init; } = new();
}

public sealed class ConfigurationSectionIndex
{
    public int SectionCount { get; init; }

    public int PropertyCount { get; init; }

    public string ReplacementAllowedWhen { get; init; } = "StoppedOrReady";

    /// <summary>
    /// A plain [JsonIgnore] has Condition Always. MutableWhen is therefore never serialized, by the
    /// serializer or by SimulationSnapshotJsonConverter's reflection walk.
    /// </summary>
    [JsonIgnore]
    public string MutableWhen { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to an empty array rather than null. SectionCount and PropertyCount are set
    /// independently, and nothing here derives them from this list.
    /// </summary>
    public IReadOnlyList<ConfigurationSectionSummary> Sections { get; init; }
        = Array.Empty<ConfigurationSectionSummary>();
}

public sealed class ConfigurationSectionCatalog
{
    public int SectionCount { get; init; }

    public int PropertyCount { get; init; }

    public IReadOnlyList<ConfigurationSectionDescriptor> Sections { get; init; }
        = Array.Empty<ConfigurationSectionDescriptor>();
}

public sealed class ConfigurationSectionSummary
{
    public string Name { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public int PropertyCount { get; init; }
}

public sealed class ConfigurationSectionDescriptor
{
    public string Name { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public string EngineeringPurpose { get; init; } = string.Empty;

    public string ReplacementAllowedWhen { get; init; } = string.Empty;

    public int PropertyCount { get; init; }

    public IReadOnlyList<ConfigurationPropertyDescriptor> Properties { get; init; }
        = Array.Empty<ConfigurationPropertyDescriptor>();
}

public sealed class ConfigurationPropertyDescriptor
{
    public string Name { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public string Type { get; init; } = string.Empty;

    public string Mutability { get; init; } = string.Empty;

    /// <summary>
    /// The optional members marked WhenWritingNull are left out when null. A property with no unit
    /// or range then has no Unit, ExpectedMinimum or ExpectedMaximum key at all, while the plain
    /// string members always appear, empty by default.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Unit { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? ExpectedMinimum { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? ExpectedMaximum { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? AllowedValues { get; init; }

    public string Constraint { get; init; } = string.Empty;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AssumptionSource { get; init; }
}

/// <summary>Either Section, or Error with the valid AvailableSections.</summary>
public sealed class ConfigurationSectionMetadataResult
{
    /// <summary>
    /// All three members are dropped when null, so a success output holds just Section and an error
    /// output holds Error and AvailableSections.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ConfigurationSectionDescriptor? Section { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Error { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? AvailableSections { get; init; }
}

/// <summary>Outcome of a write or validation; revisions and state are the engine's when the result was built.</summary>
public sealed class CommandResult
{
    public bool Success { get; init; }

    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// The three lists default to empty arrays, so they write as [] rather than null when nothing
    /// was applied, warned about or rejected.
    /// </summary>
    public IReadOnlyList<string> Applied { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    public SimulationLifecycleState State { get; init; }

    public long ConfigurationRevision { get; init; }

    public long ActuatorRevision { get; init; }

    public long SnapshotSequence { get; init; }
}

public sealed class WaitConditionResult
{
    /// <summary>
    /// Satisfied and TimedOut are separate flags rather than one outcome value, and both default to
    /// false.
    /// </summary>
    public bool Satisfied { get; init; }

    public bool TimedOut { get; init; }

    public string Metric { get; init; } = string.Empty;

    public double? ObservedValue { get; init; }

    public string? Unit { get; init; }

    public SimulationMetricValueKind ValueKind { get; init; }

    public SnapshotDetail SnapshotDetail { get; init; }

    /// <summary>
    /// Defaults to a blank SimulationSnapshot. Because the converter is on that type, this nested
    /// value is also written by it, turning non-finite numbers into null.
    /// </summary>
    public SimulationSnapshot Snapshot { get; init; } = new();
}

/// <summary>Output-only snapshot writer. Non-finite floating-point values become JSON null.</summary>
public sealed class SimulationSnapshotJsonConverter : JsonConverter<SimulationSnapshot>
{
    /// <summary>
    /// Any attempt to deserialize a snapshot, directly or nested inside another type, throws
    /// NotSupportedException.
    /// </summary>
    public override SimulationSnapshot Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
        => throw new NotSupportedException("Simulation snapshots are output-only.");

    public override void Write(
        Utf8JsonWriter writer,
        SimulationSnapshot value,
        JsonSerializerOptions options)
        => WriteSafeValue(writer, value, options);

    /// <summary>
    /// Public entry to the same writer for any object, so other code can write a value under the
    /// same non-finite-to-null rule and reflection walk; it accepts values that are not snapshots.
    /// </summary>
    public static void WriteFiniteValue(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        => WriteSafeValue(writer, value, options);

    /// <summary>
    /// Handles value by recursion. Null, floating-point numbers, strings, bools, timestamps, enums
    /// and sequences are handled case by case. Other primitives and decimal go through the
    /// serializer, and everything else becomes an object of its readable, non-indexer public
    /// properties.
    /// </summary>
    private static void WriteSafeValue(Utf8JsonWriter writer, object? value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }
        switch (value)
        {
            // A boxed double? arrives here as a plain double or as null, so nullable members get
            // the same check: 3.5 writes 3.5, while NaN or positive infinity writes null.
            case double number:
                if (double.IsFinite(number)) writer.WriteNumberValue(number);
                else writer.WriteNullValue();
                return;
            // Floats follow the same rule, so a float NaN also becomes null.
            case float number:
                if (float.IsFinite(number)) writer.WriteNumberValue(number);
                else writer.WriteNullValue();
                return;
            // This case must stay ahead of the IEnumerable case, since a string is also a sequence
            // of chars and would otherwise be written as an array.
            case string text:
                writer.WriteStringValue(text);
                return;
            case bool flag:
                writer.WriteBooleanValue(flag);
                return;
            // Utf8JsonWriter writes the timestamp as an ISO 8601 string.
            case DateTime timestamp:
                writer.WriteStringValue(timestamp);
                return;
            // Delegated to the serializer with the caller's options, so any enum converter
            // registered there decides whether the value appears as a name or a number.
            case Enum enumeration:
                JsonSerializer.Serialize(writer, enumeration, enumeration.GetType(), options);
                return;
            // Any other sequence, such as a list or array, becomes a JSON array with each item
            // passed back through this method. A dictionary also lands here and is written as an
            // array of objects with Key and Value members, because KeyValuePair exposes those as
            // properties.
            case IEnumerable enumerable:
                writer.WriteStartArray();
                foreach (var item in enumerable) WriteSafeValue(writer, item, options);
                writer.WriteEndArray();
                return;
        }

        // Remaining primitives such as int and long, and also decimal, go to the serializer, so
        // counters like Sequence are written as numbers.
        var type = value.GetType();
        if (type.IsPrimitive || type == typeof(decimal))
        {
            JsonSerializer.Serialize(writer, value, type, options);
            return;
        }
        // Anything else is written as an object built from its public instance properties in
        // reflection order. The serializer's own handling of that type is not used; only the
        // JsonIgnore conditions checked below apply.
        writer.WriteStartObject();
        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            // Write-only properties and indexers are skipped, since neither has a single value to
            // read.
            if (!property.CanRead || property.GetIndexParameters().Length > 0) continue;
            var ignored = property.GetCustomAttribute<JsonIgnoreAttribute>();
            // Always-ignored members are dropped before their getter runs. WhenWritingNull members
            // need the value first, so that check comes after GetValue.
            if (ignored?.Condition == JsonIgnoreCondition.Always) continue;
            var propertyValue = property.GetValue(value);
            if (ignored?.Condition == JsonIgnoreCondition.WhenWritingNull && propertyValue is null) continue;
            // The options' naming policy, if any, maps the CLR name, so under camelCase
            // ActuatorRevision becomes actuatorRevision. Without a policy the name is written
            // unchanged.
            var name = options.PropertyNamingPolicy?.ConvertName(property.Name) ?? property.Name;
            writer.WritePropertyName(name);
            WriteSafeValue(writer, propertyValue, options);
        }
        writer.WriteEndObject();
    }
}
#pragma warning restore CS1591
