/*
 * Turns a simulation snapshot into two outputs. One is an indented UTF-8 JSON document that pairs
 * the snapshot with a zonal plant configuration. The other is semicolon-separated capture text:
 * one header row, and one data row per snapshot. The capture layout is a single column list, built
 * once when the class is first used. The header and every data line walk that same list, so field
 * positions always agree. Some columns expand to several fields, and absent or non-finite values
 * become empty fields. Both entry points reject any snapshot that is not at Full detail or that
 * lacks zonal plant data.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Mcp;

namespace Sollania;

/// <summary>
/// Holds no per-call state. The only shared data is the read-only column list, which every capture
/// method reads in the same fixed order.
/// </summary>
public static class SimulationFilePersistence
{
    /// <summary>
    /// Builds columns from two field tables defined elsewhere, keeping each table's order: the
    /// attemperator fields first, then the water supply fields. A field whose Number is null
    /// becomes a quoted text column headed "Name[-]". Any other field becomes a G17 number column
    /// with its unit in brackets. Attemperator fields read from the attemperator and feedwater
    /// pumping sections; water supply fields read from the attemperator and condenser sections. The
    /// number of columns added here follows the lengths of those two tables.
    /// </summary>
    private static IEnumerable<RuntimeCaptureColumn> AttemperatorCaptureColumns()
        => AttemperatorTelemetry.Fields.Select(field => field.Number is null
            ? PumpText($"{field.Name}[-]", snapshot => field.ReadText(snapshot.Attemperator, snapshot.FeedwaterPumping))
            : Number($"{field.Name}[{field.Unit}]", snapshot => field.ReadNumber(
                snapshot.Attemperator,
                snapshot.FeedwaterPumping), "G17"))
        .Concat(WaterSupplyTelemetry.Fields.Select(field => field.Number is null
            ? PumpText($"{field.Name}[-]", snapshot => field.ReadText(
                snapshot.Attemperator,
                snapshot.SweetwaterCondenser))
            : Number($"{field.Name}[{field.Unit}]", snapshot => field.ReadNumber(
                snapshot.Attemperator,
                snapshot.SweetwaterCondenser), "G17")));

    /// <summary>
    /// Produces the JSON text for a saved snapshot file. The snapshot must be non-null, at Full
    /// detail and carrying zonal plant data, and the configuration must be non-null. Otherwise an
    /// ArgumentNullException or ArgumentException is thrown before any JSON is written.
    /// </summary>
    public static string SerializeSnapshot(
        SimulationSnapshot snapshot,
        Sollania.Contracts.Zonal.ZonalPlantConfiguration zonalConfiguration)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(zonalConfiguration);
        // The null checks run first, so a null snapshot raises ArgumentNullException here instead
        // of failing inside the detail check.
        RequireFullZonalSnapshot(snapshot);

        // The file document is the object actually written, so the configuration sits next to the
        // snapshot under one JSON root.
        var file = new SimulationSnapshotFileDocument
        {
            Snapshot = snapshot,
            ZonalConfiguration = zonalConfiguration
        };
        // These options are handed to the converter. The writer's own Indented setting is what
        // lays out the text the writer emits.
        var options = new JsonSerializerOptions { WriteIndented = true };
        // A growable in-memory buffer. Its written bytes become the returned string, so nothing
        // here touches the disk.
        var buffer = new ArrayBufferWriter<byte>();
        // Disposing the writer flushes any pending bytes into the buffer. That is why the buffer
        // is read only after this block ends; reading inside the block could return truncated
        // JSON.
        using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = true }))
        {
            // The converter writes the whole document through this writer. If it throws, the
            // method exits without returning any partial text.
            SimulationSnapshotJsonConverter.WriteFiniteValue(writer, file, options);
        }

        // Decodes exactly the bytes the writer produced. WrittenSpan holds no byte order mark, so
        // the returned string starts directly with the JSON.
        return Encoding.UTF8.GetString(buffer.WrittenSpan);
    }

    /// <summary>
    /// Joins each column's Header with ';'. Composite columns already hold several ';'-joined
    /// names, so the field count here equals the field count of every row from
    /// CreateRuntimeCaptureLine. The result depends on no snapshot, so every call returns the same
    /// text.
    /// </summary>
    public static string CreateRuntimeCaptureHeader()
        => string.Join(';', RuntimeCaptureColumns.Select(column => column.Header));

    /// <summary>
    /// Formats one snapshot as a single ';'-separated row in column order, with no line terminator.
    /// Numbers follow the given culture, or the thread's current culture when none is passed. Rows
    /// written under different cultures can therefore use different decimal separators.
    /// </summary>
    public static string CreateRuntimeCaptureLine(
        SimulationSnapshot snapshot,
        CultureInfo? culture = null)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        RequireFullZonalSnapshot(snapshot);
        // The F, G and "0" formats used by the columns write no group separators, so the culture
        // changes only the decimal separator and signs. For example, 1234.5 with F3 gives
        // "1234.500" in the invariant culture and "1234,500" in a culture with a decimal comma.
        culture ??= CultureInfo.CurrentCulture;
        // Each column's Value runs against the snapshot in turn. A selector that throws aborts the
        // whole row rather than blanking one field.
        return string.Join(';', RuntimeCaptureColumns.Select(column => column.Value(snapshot, culture)));
    }

    /// <summary>
    /// Appends one data row to the file at path, optionally preceded by the header row. The caller
    /// decides whether a header is needed; this method does not look at the file's existing
    /// contents before writing.
    /// </summary>
    public static void AppendRuntimeCapture(
        string path,
        SimulationSnapshot snapshot,
        bool includeHeader,
        CultureInfo? culture = null)
    {
        // The complete text is assembled before any file access. A snapshot that fails validation
        // or formatting therefore throws before the file is touched.
        var output = new StringBuilder();
        // Only the header decision depends on includeHeader; the data row is always written.
        if (includeHeader)
            output.AppendLine(CreateRuntimeCaptureHeader());
        // A null or non-Full snapshot is rejected inside CreateRuntimeCaptureLine. AppendLine ends
        // each row with Environment.NewLine.
        output.AppendLine(CreateRuntimeCaptureLine(snapshot, culture));
        // The helper receives the finished text for this call in one piece: the header if
        // requested, then the data row.
        SupportClass.AppendUtf8BomCrLfText(path, output.ToString());
    }

    /// <summary>
    /// Yields the air and gas network columns: three pressure columns for each listed port, then
    /// four network-wide columns, 22 × 3 + 4 = 70 in all. Every selector returns null for a missing
    /// network or a missing port, and FormatNumber turns null into an empty field. These columns
    /// therefore never throw when air and gas data is absent. The iterator runs lazily but is
    /// enumerated once, by AddRange, when the column list is built.
    /// </summary>
    private static IEnumerable<RuntimeCaptureColumn> CreateAirGasCaptureColumns()
    {
        // Port identifiers are compared with exact string equality against each port's Id. The
        // array order fixes the column order. A port listed here but absent from the network only
        // leaves its three fields empty.
        string[] ids =
        [
            "AC-01", "AC-02", "AC-03", "AB-01", "AG-01", "H-REF", "SH-F-IN", "SH-F-OUT",
            "SH-P-IN", "SH-P-OUT", "EV2-IN", "EV2-OUT", "ECO-G-IN", "ECO-G-OUT",
            "APH-A-IN", "APH-A-OUT", "APH-G-IN", "APH-G-OUT", "ID-IN", "ID-OUT",
            "ST-BASE", "ST-TOP"
        ];
        // Each foreach iteration has its own id variable, so every lambda below keeps the port it
        // was created for rather than all seeing the last one.
        foreach (string id in ids) {
            // Every capture searches the port list again with FirstOrDefault. If several ports
            // share an Id, the first one wins.
            yield return Number($"AirGas.{id}.Ps[Pa(g)]",
                s => s.AirGasNetwork?.Ports.FirstOrDefault(p => p.Id == id)?.StaticPressurePaGauge,
                "G17");
            yield return Number($"AirGas.{id}.Ps[Pa(a)]",
                s => s.AirGasNetwork?.Ports.FirstOrDefault(p => p.Id == id)?.StaticPressurePaAbsolute,
                "G17");
            yield return Number($"AirGas.{id}.Pt[Pa(g)]",
                s => s.AirGasNetwork?.Ports.FirstOrDefault(p => p.Id == id)?.TotalPressurePaGauge,
                "G17");
        }
        // The pattern yields the sequence when a network exists and null otherwise, so a missing
        // network gives an empty field rather than zero.
        yield return Number("AirGas.SnapshotSequence[-]",
            s => s.AirGasNetwork?.SnapshotSequence is { } sequence ? sequence : null,
            "G17");
        // A nested conditional. A present network maps IsRetained to 1 or 0; a missing network
        // maps to null, which leaves the field empty rather than writing 0.
        yield return Number("AirGas.Retained[-]",
            s => s.AirGasNetwork is { } n ? n.IsRetained ? 1 : 0 : null,
            "G17");
        // The residual comes from the network itself and is written in G17, so small values keep
        // all their significant digits.
        yield return Number("AirGas.PressureResidual[Pa]",
            s => s.AirGasNetwork?.MaximumPressureResidualPa,
            "G17");
        // Converts the absolute static pressure at the ST-TOP port from Pa to kPa; for example,
        // 101325 Pa becomes 101.325. A missing network or port makes the lifted division yield
        // null, so the field stays empty.
        yield return Number("AirGas.MeasurementPressure[kPa(a)]",
            s => s.AirGasNetwork?.Ports.FirstOrDefault(p => p.Id == "ST-TOP")?.StaticPressurePaAbsolute / 1000d,
            "G17");
    }

    /// <summary>
    /// Builds the full ordered column list once. Each Add appends at the current end. Moving,
    /// inserting or removing a call shifts every later field, which affects any reader that
    /// addresses fields by position. Most selectors go through Z, so the list assumes a snapshot
    /// that has already passed RequireFullZonalSnapshot.
    /// </summary>
    private static IReadOnlyList<RuntimeCaptureColumn> CreateRuntimeCaptureColumns()
    {
        // The snapshot sequence is always the first field of each row.
        var columns = new List<RuntimeCaptureColumn>
        {
            Number("SnapshotSequence[-]", snapshot => snapshot.Sequence, "F3")
        };
        // The 70 air and gas columns sit between the sequence and the actuator revision.
        columns.AddRange(CreateAirGasCaptureColumns());
        columns.Add(Number("ActuatorRevision[-]", snapshot => snapshot.ActuatorRevision, "F3"));
        columns.Add(Number("SimulationTime[s]", snapshot => snapshot.SimulationTimeSeconds, "F3"));
        columns.Add(Text("Lifecycle[-]", snapshot => snapshot.State.ToString()));
        columns.Add(Number("ConfigurationRevision[-]", snapshot => snapshot.ConfigurationRevision, "F3"));
        // Z throws InvalidOperationException when ZonalPlant is null. The public entry points rule
        // that out beforehand, so these selectors only see snapshots with zonal data.
        columns.Add(Number("MacroStep[s]", snapshot => Z(snapshot).MacroStepSeconds, "F3"));
        // Format "0" rounds to a whole number, so the step index prints without decimals, for
        // example 42.
        columns.Add(Number("StepIndex[-]", snapshot => snapshot.StepIndex, "0"));
        columns.Add(Number("InternalSubsteps[-]",
            snapshot => Z(snapshot).TotalInternalSubstepCount,
            "F3"));
        columns.Add(Number("PredictorCorrectorIterations[-]",
            snapshot => Z(snapshot).PredictorCorrectorIterationCount,
            "F3"));
        // The input columns read snapshot.Inputs directly rather than through Z.
        columns.Add(Number("Input.BaseFuel[kg/s]", snapshot => snapshot.Inputs.BaseFuelFlowKgPerSecond, "F3"));
        columns.Add(Number("Input.AssistFuel[kg/s]", snapshot => snapshot.Inputs.AssistFuelFlowKgPerSecond, "F3"));
        columns.Add(Number("Input.BaseAir[kg/s]", snapshot => snapshot.Inputs.BaseAirFlowKgPerSecond, "F3"));
        columns.Add(Number("Input.AssistAir[kg/s]", snapshot => snapshot.Inputs.AssistAirFlowKgPerSecond, "F3"));
        columns.Add(Number("Input.SteamValve[-]", snapshot => snapshot.Inputs.SteamValveOpening, "F3"));
        columns.Add(Number("Input.Feedwater[kg/s]", snapshot => snapshot.Inputs.WaterFeedActualKgPerSecond, "F3"));
        columns.Add(Number("Input.Blowdown[kg/s]", snapshot => snapshot.Inputs.WaterPurgeKgPerSecond, "F3"));

        // Fuel returns null when no combustion entry has the requested id. Every per-fuel field
        // below is therefore empty for a fuel the combustion data lacks.
        columns.Add(Number("Comb.Base.MassFlow[kg/s]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.MassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("Comb.Base.Chemical[kW]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.ChemicalPowerKw,
            "F3"));
        columns.Add(Number("Comb.Base.Released[kW]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.ReleasedPowerKw,
            "F3"));
        columns.Add(Number("Comb.Base.Unreleased[kW]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.UnreleasedPowerKw,
            "F3"));
        // F6 keeps six decimals for fractions; for example, 0.9876543 prints as 0.987654.
        columns.Add(Number("Comb.Base.ReleaseNominal[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.NominalReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Number("Comb.Base.ReleaseTarget[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.TargetReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Number("Comb.Base.ReleaseDynamic[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.DynamicReleaseEfficiencyFraction,
            "F6"));
        // The limiting factor is written unquoted as its enum name. A missing fuel makes the
        // null-conditional chain return null, and Text turns null into an empty field.
        columns.Add(Text("Comb.Base.ReleaseLimit[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.BaseFuel)?.DominantReleaseEfficiencyLimitingFactor.ToString()));
        // The assist fuel block repeats the base fuel block field for field, so both fuels occupy
        // eight fields each.
        columns.Add(Number("Comb.Assist.MassFlow[kg/s]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.MassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("Comb.Assist.Chemical[kW]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.ChemicalPowerKw,
            "F3"));
        columns.Add(Number("Comb.Assist.Released[kW]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.ReleasedPowerKw,
            "F3"));
        columns.Add(Number("Comb.Assist.Unreleased[kW]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.UnreleasedPowerKw,
            "F3"));
        columns.Add(Number("Comb.Assist.ReleaseNominal[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.NominalReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Number("Comb.Assist.ReleaseTarget[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.TargetReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Number("Comb.Assist.ReleaseDynamic[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.DynamicReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Text("Comb.Assist.ReleaseLimit[-]",
            snapshot => Fuel(snapshot, CombustionFuelId.AssistFuel)?.DominantReleaseEfficiencyLimitingFactor.ToString()));
        // These totals read the combustion section as a whole, so they are filled even when one
        // fuel entry is missing.
        columns.Add(Number("Comb.TotalChemical[kW]",
            snapshot => Z(snapshot).Combustion.TotalChemicalPowerKw,
            "F3"));
        columns.Add(Number("Comb.TotalReleased[kW]",
            snapshot => Z(snapshot).Combustion.TotalReleasedPowerKw,
            "F3"));
        columns.Add(Number("Comb.TotalUnreleased[kW]",
            snapshot => Z(snapshot).Combustion.TotalUnreleasedPowerKw,
            "F3"));
        columns.Add(Number("Comb.TotalReleaseNominal[-]",
            snapshot => Z(snapshot).Combustion.TotalNominalReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Number("Comb.TotalReleaseTarget[-]",
            snapshot => Z(snapshot).Combustion.TotalTargetReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Number("Comb.TotalReleaseDynamic[-]",
            snapshot => Z(snapshot).Combustion.TotalDynamicReleaseEfficiencyFraction,
            "F6"));
        columns.Add(Text("Comb.TotalReleaseLimit[-]",
            snapshot => Z(snapshot).Combustion.TotalDominantReleaseEfficiencyLimitingFactor.ToString()));
        // Temperature columns take kelvin and write °C with F3; for example, 1073.15 K prints as
        // 800.000.
        columns.Add(Temperature("Comb.ReleaseConfirmedThermalReadinessTemperature[°C]",
            snapshot => Z(snapshot).Combustion.ConfirmedThermalReadinessTemperatureForReleaseEfficiencyKelvin));
        columns.Add(Number("Comb.ActualAir[kg/s]", snapshot => Z(snapshot).Combustion.ActualAirMassFlowKgPerSecond, "F3"));
        columns.Add(Number("Comb.StoichiometricAir[kg/s]",
            snapshot => Z(snapshot).Combustion.StoichiometricAirMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("Comb.ExcessAirRatio[-]",
            snapshot => Z(snapshot).Combustion.ExcessAirRatio,
            "F3"));
        columns.Add(Number("Comb.DryOxygenMoleFraction[-]",
            snapshot => Z(snapshot).Combustion.DryOxygenMoleFraction,
            "F6"));
        columns.Add(Number("Comb.GasOut.MassFlow[kg/s]",
            snapshot => Z(snapshot).Combustion.GasOut.MassFlowKgPerSecond,
            "F3"));
        columns.Add(Temperature("Comb.GasOut.Temperature[°C]",
            snapshot => Z(snapshot).Combustion.GasOut.ObservableTemperatureKelvin));
        columns.Add(Number("Comb.GasOut.EnthalpyFlow[kW]",
            snapshot => Z(snapshot).Combustion.GasOut.EnthalpyFlowKw,
            "F3"));
        columns.Add(Number("Comb.GasOut.HeatCapacityRate[kW/K]",
            snapshot => Z(snapshot).Combustion.GasOut.HeatCapacityRateKwPerKelvin,
            "F3"));
        columns.Add(Number("Comb.GasOut.CO2MassFraction[-]",
            snapshot => Z(snapshot).Combustion.GasOut.Composition.CarbonDioxideMassFraction,
            "F6"));
        columns.Add(Number("Comb.GasOut.H2OMassFraction[-]",
            snapshot => Z(snapshot).Combustion.GasOut.Composition.WaterVaporMassFraction,
            "F6"));
        columns.Add(Number("Comb.GasOut.N2MassFraction[-]",
            snapshot => Z(snapshot).Combustion.GasOut.Composition.NitrogenMassFraction,
            "F6"));
        columns.Add(Number("Comb.GasOut.O2MassFraction[-]",
            snapshot => Z(snapshot).Combustion.GasOut.Composition.OxygenMassFraction,
            "F6"));
        // Residual adds two fields, power in kW and the relative value, both in G17 so tiny
        // residuals keep full precision.
        columns.Add(Residual("Comb.SourceResidual",
            snapshot => Z(snapshot).Combustion.SourceBalanceResidual));
        // Counts the clamps whose IsActive is true. The integer count is widened to double?, and
        // F0 prints it with no decimals.
        columns.Add(Number("Comb.ActiveClampCount[-]",
            snapshot => Z(snapshot).Combustion.Clamps.Count(clamp => clamp.IsActive),
            "F0"));

        columns.Add(Temperature("Zone1.GasIn[°C]",
            snapshot => Z(snapshot).FurnaceZone1.Common.GasIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone1.GasOut[°C]",
            snapshot => Z(snapshot).FurnaceZone1.Common.GasOut.ObservableTemperatureKelvin));
        columns.Add(Number("Zone1.GasOut.EnthalpyFlow[kW]",
            snapshot => Z(snapshot).FurnaceZone1.Common.GasOut.EnthalpyFlowKw,
            "F3"));
        // Balance adds eight fields, Input through Residual, each in G17.
        columns.Add(Balance("Zone1", snapshot => Z(snapshot).FurnaceZone1.Common.Balance));
        columns.Add(Number("Zone1.Waterwalls.RadiativeNet[kW]",
            snapshot => Z(snapshot).FurnaceZone1.WaterwallsRadiativeNetPowerFromGasKw,
            "F3"));
        columns.Add(Number("Zone1.Waterwalls.ConvectiveNet[kW]",
            snapshot => Z(snapshot).FurnaceZone1.WaterwallsConvectiveNetPowerFromGasKw,
            "F3"));
        columns.Add(Number("Zone1.Envelope.RadiativeNet[kW]",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeRadiativeNetPowerFromGasKw,
            "F3"));
        columns.Add(Number("Zone1.Envelope.ConvectiveNet[kW]",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeConvectiveNetPowerFromGasKw,
            "F3"));
        columns.Add(Number("Zone1.Waterwalls.ToWater[kW]",
            snapshot => Z(snapshot).FurnaceZone1.WaterwallsMetalToWaterPowerKw,
            "F3"));
        columns.Add(Number("Zone1.Waterwalls.Storage[kW]",
            snapshot => Z(snapshot).FurnaceZone1.WaterwallsMetalStorageRateKw,
            "F3"));
        // The envelope and waterwall metal temperatures are node temperatures, converted from
        // kelvin the same way as the gas temperatures.
        columns.Add(Temperature("Zone1.Envelope.Temperature[°C]",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeNode.TemperatureKelvin));
        columns.Add(Number("Zone1.Envelope.Loss[kW]",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeEnvironmentLossPowerKw,
            "F3"));
        columns.Add(Number("Zone1.Envelope.HeatGain[kW]",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeEnvironmentHeatGainPowerKw,
            "F3"));
        columns.Add(Number("Zone1.Envelope.NetToEnvironment[kW]",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeEnvironmentNetPowerKw,
            "F3"));
        columns.Add(Number("Zone1.Envelope.Storage[kW]",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeStorageRateKw,
            "F3"));
        columns.Add(Temperature("Zone1.WaterwallsMetal.Temperature[°C]",
            snapshot => Z(snapshot).FurnaceZone1.WaterwallsMetalNode.TemperatureKelvin));
        // This radiative temperature stays in kelvin with F3; it is not passed through
        // Temperature.
        columns.Add(Number("Zone1.NetRadiation.GasEffectiveTemperature[K]",
            snapshot => Z(snapshot).FurnaceZone1.NetRadiation.EffectiveGasRadiativeTemperatureKelvin,
            "F3"));
        columns.Add(Number("Zone1.NetRadiation.WaterwallsArea[m2]",
            snapshot => Z(snapshot).FurnaceZone1.NetRadiation.Waterwalls.EffectiveExchangeAreaSquareMetres,
            "F3"));
        columns.Add(Number("Zone1.NetRadiation.EnvelopeArea[m2]",
            snapshot => Z(snapshot).FurnaceZone1.NetRadiation.Envelope.EffectiveExchangeAreaSquareMetres,
            "F3"));
        // Four residual pairs follow, eight fields in all.
        columns.Add(Residual("Zone1.GasResidual",
            snapshot => Z(snapshot).FurnaceZone1.GasBalanceResidual));
        columns.Add(Residual("Zone1.MetalResidual",
            snapshot => Z(snapshot).FurnaceZone1.WaterwallsMetalBalanceResidual));
        columns.Add(Residual("Zone1.EnvelopeResidual",
            snapshot => Z(snapshot).FurnaceZone1.EnvelopeBalanceResidual));
        columns.Add(Residual("Zone1.ExternalResidual",
            snapshot => Z(snapshot).FurnaceZone1.ExternalBalanceResidual));
        columns.Add(Number("Zone1.ActiveClampCount[-]",
            snapshot => Z(snapshot).FurnaceZone1.Common.Clamps.Count(clamp => clamp.IsActive),
            "F0"));

        // Zone 2 opens with the same gas and balance fields as zone 1, then adds the two-stage
        // superheater train.
        columns.Add(Temperature("Zone2.GasIn[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.Common.GasIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.GasOut[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.Common.GasOut.ObservableTemperatureKelvin));
        columns.Add(Number("Zone2.GasOut.EnthalpyFlow[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Common.GasOut.EnthalpyFlowKw,
            "F3"));
        columns.Add(Balance("Zone2", snapshot => Z(snapshot).ConvectiveZone2.Common.Balance));
        // The superheater gas-side columns list final before primary, while the steam-side columns
        // list primary before final. This order is fixed by these calls alone.
        columns.Add(Temperature("Zone2.SuperheaterTrain.Final.GasIn[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.Thermal.GasIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Final.GasOut[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.Thermal.GasOut.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Primary.GasIn[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.Thermal.GasIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Primary.GasOut[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.Thermal.GasOut.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Primary.SteamIn[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.SteamIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Primary.SteamOut[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.SteamOut.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Final.SteamIn[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.SteamIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Final.SteamOut[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.SteamOut.ObservableTemperatureKelvin));
        columns.Add(Number("Zone2.SuperheaterTrain.Final.SteamOutFlow[kg/s]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.SteamOut.MassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("Zone2.SuperheaterTrain.Final.SteamOutQuality[-]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.SteamOut.VaporQualityFraction,
            "F6"));
        columns.Add(Number("Zone2.SuperheaterTrain.Primary.GasToMetal[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.GasToMetalPowerKw,
            "F3"));
        columns.Add(Number("Zone2.SuperheaterTrain.Primary.MetalToSteam[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalToSteamPowerKw,
            "F3"));
        columns.Add(Number("Zone2.SuperheaterTrain.Primary.MetalStorage[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalStorageRateKw,
            "F3"));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Primary.MetalTemperature[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.PrimaryMetalNode.TemperatureKelvin));
        columns.Add(Number("Zone2.SuperheaterTrain.Final.GasToMetal[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.GasToMetalPowerKw,
            "F3"));
        columns.Add(Number("Zone2.SuperheaterTrain.Final.MetalToSteam[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalToSteamPowerKw,
            "F3"));
        columns.Add(Number("Zone2.SuperheaterTrain.Final.MetalStorage[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalStorageRateKw,
            "F3"));
        columns.Add(Temperature("Zone2.SuperheaterTrain.Final.MetalTemperature[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.FinalMetalNode.TemperatureKelvin));
        columns.Add(Number("Zone2.SuperheaterTrain.TotalGasToMetal[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.TotalGasToMetalPowerKw,
            "F3"));
        columns.Add(Number("Zone2.SuperheaterTrain.TotalMetalToSteam[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.TotalMetalToSteamPowerKw,
            "F3"));
        columns.Add(Number("Zone2.SuperheaterTrain.TotalMetalStorage[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.TotalMetalStorageRateKw,
            "F3"));
        // The attemperator water flow uses G17 rather than F3, so small flows are not rounded to
        // three decimals.
        columns.Add(Number("Zone2.SuperheaterTrain.AttemperatorWater[kg/s]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.AttemperatorWaterMassFlowKgPerSecond,
            "G17"));
        columns.Add(Number("Zone2.SuperheaterTrain.AttemperatorWaterEnthalpy[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.AttemperatorWaterEnthalpyFlowKw,
            "F3"));
        columns.Add(Residual("Zone2.SuperheaterTrain.Residual",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.OverallBalanceResidual));
        // The solver iteration count is printed with F0, with no decimals.
        columns.Add(Number("Zone2.SuperheaterTrain.SolverIterations[-]",
            snapshot => Z(snapshot).ConvectiveZone2.SuperheaterTrain.SolverIterationCount,
            "F0"));
        columns.Add(Temperature("Zone2.Evaporator2.GasIn[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2.GasIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Zone2.Evaporator2.GasOut[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2.GasOut.ObservableTemperatureKelvin));
        columns.Add(Number("Zone2.Evaporator2.Power[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2ConvectivePowerKw,
            "F3"));
        columns.Add(Number("Zone2.Evaporator2.GasToMetal[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2GasToMetalPowerKw,
            "F3"));
        columns.Add(Number("Zone2.Evaporator2.MetalToWater[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2MetalToWaterPowerKw,
            "F3"));
        columns.Add(Temperature("Zone2.Evaporator2.MetalTemperature[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2MetalNode.TemperatureKelvin));
        columns.Add(Number("Zone2.Evaporator2.MetalStoredEnergy[kJ]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2MetalNode.StoredEnergyKj,
            "F3"));
        columns.Add(Number("Zone2.Evaporator2.MetalStorage[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2MetalStorageRateKw,
            "F3"));
        columns.Add(Residual("Zone2.Evaporator2.MetalResidual",
            snapshot => Z(snapshot).ConvectiveZone2.Evaporator2MetalBalanceResidual));
        columns.Add(Temperature("Zone2.Envelope.Temperature[°C]",
            snapshot => Z(snapshot).ConvectiveZone2.Envelope.Node.TemperatureKelvin));
        columns.Add(Number("Zone2.Envelope.Loss[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Envelope.EnvironmentLossKw,
            "F3"));
        columns.Add(Number("Zone2.Envelope.HeatGain[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Envelope.EnvironmentHeatGainKw,
            "F3"));
        columns.Add(Number("Zone2.Envelope.NetToEnvironment[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Envelope.EnvironmentNetPowerKw,
            "F3"));
        columns.Add(Number("Zone2.Envelope.Storage[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Envelope.StorageRateKw,
            "F3"));
        columns.Add(Number("Zone2.Envelope.Reemitted[kW]",
            snapshot => Z(snapshot).ConvectiveZone2.Envelope.ReemittedDownstreamPowerKw,
            "F3"));
        columns.Add(Number("Zone2.ActiveClampCount[-]",
            snapshot => Z(snapshot).ConvectiveZone2.Common.Clamps.Count(clamp => clamp.IsActive),
            "F0"));

        // The steam-water system columns read both evaporator powers, then the requested, applied
        // and rejected evaporation.
        columns.Add(Number("SteamWater.Evaporator1[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.Evaporator1PowerKw,
            "F3"));
        columns.Add(Number("SteamWater.Evaporator2[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.Evaporator2PowerKw,
            "F3"));
        columns.Add(Number("SteamWater.TotalEvaporation[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.TotalEvaporationPowerKw,
            "F3"));
        columns.Add(Number("SteamWater.RequestedEvaporation[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.RequestedEvaporationPowerKw,
            "F3"));
        columns.Add(Number("SteamWater.AppliedEvaporation[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.AppliedEvaporationPowerKw,
            "F3"));
        columns.Add(Number("SteamWater.RejectedEvaporation[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.RejectedEvaporationPowerKw,
            "F3"));
        columns.Add(Number("SteamWater.InternalEvaporation[kg/s]",
            snapshot => Z(snapshot).SteamWaterSystem.InternalEvaporationMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamWater.InternalRecondensation[kg/s]",
            snapshot => Z(snapshot).SteamWaterSystem.InternalRecondensationMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamWater.NetPhaseChange[kg/s]",
            snapshot => Z(snapshot).SteamWaterSystem.NetPhaseChangeMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamWater.AvailableWithdrawal[kg/s]",
            snapshot => Z(snapshot).SteamWaterSystem.AvailableDrumWithdrawalMassFlowKgPerSecond,
            "F3"));
        // The velocity ratio and post-demister quality use G17, so values near zero or one keep
        // every significant digit.
        columns.Add(Number("SteamPath.Separation.VelocityRatio[-]",
            snapshot => Z(snapshot).SteamPath.Separation.VelocityRatio,
            "G17"));
        columns.Add(Number("SteamPath.Separation.Carryover[kg/s]",
            snapshot => Z(snapshot).SteamPath.Separation.CarryoverLiquidMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamPath.Separation.LiquidReturn[kg/s]",
            snapshot => Z(snapshot).SteamPath.Separation.SeparatedLiquidReturnMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamPath.Separation.Quality[-]",
            snapshot => Z(snapshot).SteamPath.Separation.PostDemisterVaporQualityFraction,
            "G17"));
        // Boolean columns always write 1 or 0. They have no empty state because their selectors
        // return a non-nullable bool.
        columns.Add(Boolean("SteamPath.DrumSafety.PressureLatchOpen[-]",
            snapshot => Z(snapshot).SteamPath.Safety.PressureLatchOpen));
        columns.Add(Boolean("SteamPath.DrumSafety.ManualOverride[-]",
            snapshot => Z(snapshot).SteamPath.Safety.ManualOverrideActive));
        columns.Add(Number("SteamPath.DrumSafety.Opening[-]",
            snapshot => Z(snapshot).SteamPath.Safety.EffectiveOpening,
            "G17"));
        columns.Add(Number("SteamPath.DrumSafety.Flow[kg/s]",
            snapshot => Z(snapshot).SteamPath.Safety.DeliveredMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamPath.DrumSafety.Energy[kW]",
            snapshot => Z(snapshot).SteamPath.Safety.EnergyFlowKw,
            "F3"));
        columns.Add(Boolean("SteamPath.SuperheaterSafety.PressureLatchOpen[-]",
            snapshot => Z(snapshot).SteamPath.SuperheaterSafety.PressureLatchOpen));
        columns.Add(Boolean("SteamPath.SuperheaterSafety.ManualOverride[-]",
            snapshot => Z(snapshot).SteamPath.SuperheaterSafety.ManualOverrideActive));
        columns.Add(Number("SteamPath.SuperheaterSafety.Opening[-]",
            snapshot => Z(snapshot).SteamPath.SuperheaterSafety.EffectiveOpening,
            "G17"));
        columns.Add(Number("SteamPath.SuperheaterSafety.Flow[kg/s]",
            snapshot => Z(snapshot).SteamPath.SuperheaterSafety.DeliveredMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamPath.SuperheaterSafety.Energy[kW]",
            snapshot => Z(snapshot).SteamPath.SuperheaterSafety.EnergyFlowKw,
            "F3"));
        columns.Add(Number("SteamPath.Process.ValveOpening[-]",
            snapshot => Z(snapshot).SteamPath.Process.EffectiveValveOpening,
            "G17"));
        columns.Add(Number("SteamPath.Process.HeaderIn[kg/s]",
            snapshot => Z(snapshot).SteamPath.Process.HeaderInletMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamPath.Process.HeaderPressure[kPa(a)]",
            snapshot => Z(snapshot).SteamPath.Process.HeaderPressureKpaAbsolute,
            "F3"));
        columns.Add(Number("SteamPath.Process.FactoryFlow[kg/s]",
            snapshot => Z(snapshot).SteamPath.Process.FactoryMassFlowKgPerSecond,
            "F3"));
        // The true and indicated drum levels sit side by side, so their difference can be read
        // from adjacent fields.
        columns.Add(Number("SteamPath.DrumLevel.True[m]",
            snapshot => Z(snapshot).SteamPath.DrumLevel.TrueLevelMetres,
            "F3"));
        columns.Add(Number("SteamPath.DrumLevel.Indicated[m]",
            snapshot => Z(snapshot).SteamPath.DrumLevel.IndicatedLevelMetres,
            "F3"));
        columns.Add(Number("SteamPath.FlueGas.O2RawDry[-]",
            snapshot => Z(snapshot).SteamPath.FlueGasMeasurement.RawOxygenDryMoleFraction,
            "G17"));
        columns.Add(Number("SteamPath.FlueGas.O2MeasuredDry[-]",
            snapshot => Z(snapshot).SteamPath.FlueGasMeasurement.MeasuredOxygenDryMoleFraction,
            "G17"));
        columns.Add(Number("SteamPath.FlueGas.CO2RawDry[-]",
            snapshot => Z(snapshot).SteamPath.FlueGasMeasurement.RawCarbonDioxideDryMoleFraction,
            "G17"));
        columns.Add(Number("SteamPath.FlueGas.Trim[-]",
            snapshot => Z(snapshot).SteamPath.FlueGasMeasurement.OxygenTrimOutput,
            "G17"));
        columns.Add(Number("SteamPath.FlueGas.WetFlow[kg/s]",
            snapshot => Z(snapshot).SteamPath.FlueGasMeasurement.WetGasMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamPath.FlueGas.NormalDryFlow[m3/s]",
            snapshot => Z(snapshot).SteamPath.FlueGasMeasurement.NormalDryVolumeFlowCubicMetresPerSecond,
            "F3"));
        columns.Add(Number("SteamWater.TotalInventory[kg]",
            snapshot => Z(snapshot).SteamWaterSystem.TotalInventoryMassKg,
            "F3"));
        columns.Add(Number("SteamWater.LiquidInventory[kg]",
            snapshot => Z(snapshot).SteamWaterSystem.LiquidInventoryMassKg,
            "F3"));
        // This pressure comes from snapshot.Process, not the zonal data, so it is taken from a
        // different part of the snapshot than its neighbours.
        columns.Add(Number("SteamWater.Pressure[bar(g)]", snapshot => snapshot.Process.PressureGaugeBar, "F3"));
        columns.Add(Temperature("SteamWater.Temperature[°C]",
            snapshot => Z(snapshot).SteamWaterSystem.TemperatureKelvin));
        columns.Add(Number("SteamWater.VaporQuality[-]",
            snapshot => Z(snapshot).SteamWaterSystem.VaporQualityFraction,
            "F6"));
        columns.Add(Number("SteamWater.StoredEnergy[kJ]",
            snapshot => Z(snapshot).SteamWaterSystem.StoredEnergyKj,
            "F3"));
        columns.Add(Number("SteamWater.Accumulation[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.EnergyAccumulationRateKw,
            "F3"));
        columns.Add(Temperature("SteamWater.DrumMetalTemperature[°C]",
            snapshot => Z(snapshot).SteamWaterSystem.DrumMetalNode.TemperatureKelvin));
        columns.Add(Number("SteamWater.DrumMetalStoredEnergy[kJ]",
            snapshot => Z(snapshot).SteamWaterSystem.DrumMetalNode.StoredEnergyKj,
            "F3"));
        columns.Add(Number("SteamWater.DrumMetalStorage[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.DrumMetalStorageRateKw,
            "F3"));
        columns.Add(Number("SteamWater.InventoryToDrumMetal[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.InventoryToDrumMetalPowerKw,
            "F3"));
        columns.Add(Number("SteamWater.DrumMetalEnvironmentNet[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.DrumMetalEnvironmentNetPowerKw,
            "F3"));
        columns.Add(Number("SteamWater.DrumWallCondensationEquivalent[kg/s]",
            snapshot => Z(snapshot).SteamWaterSystem.DrumWallCondensationEquivalentMassFlowKgPerSecond,
            "F3"));
        columns.Add(Residual("SteamWater.DrumMetalResidual",
            snapshot => Z(snapshot).SteamWaterSystem.DrumMetalBalanceResidual));
        columns.Add(Number("SteamWater.AppliedBlowdown[kg/s]",
            snapshot => Z(snapshot).SteamWaterSystem.AppliedBlowdownMassFlowKgPerSecond,
            "F3"));
        columns.Add(Number("SteamWater.BlowdownNetHeatLoss[kW]",
            snapshot => Z(snapshot).SteamWaterSystem.BlowdownNetHeatLossPowerKw,
            "F3"));
        columns.Add(Number("SteamWater.MassResidual[kg/s]",
            snapshot => Z(snapshot).SteamWaterSystem.MassResidualKgPerSecond,
            "G17"));
        columns.Add(Residual("SteamWater.ApplicationResidual",
            snapshot => Z(snapshot).SteamWaterSystem.EvaporationApplicationResidual));
        columns.Add(Residual("SteamWater.EnergyResidual",
            snapshot => Z(snapshot).SteamWaterSystem.EnergyResidual));

        // The series order is written unquoted as its enum name.
        columns.Add(Text("Recovery.SeriesOrder[-]",
            snapshot => Z(snapshot).HeatRecovery.SeriesOrder.ToString()));
        columns.Add(Temperature("Recovery.GasIn[°C]",
            snapshot => Z(snapshot).HeatRecovery.GasIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Recovery.GasOut[°C]",
            snapshot => Z(snapshot).HeatRecovery.GasOut.ObservableTemperatureKelvin));
        // Each RecoveryStage call adds eleven fields for one position in OrderedStages: index 0
        // for Stage1 and index 1 for Stage2.
        columns.Add(RecoveryStage("Recovery.Stage1", 0));
        columns.Add(RecoveryStage("Recovery.Stage2", 1));
        columns.Add(Number("Recovery.TotalToColdSide[kW]",
            snapshot => Z(snapshot).HeatRecovery.TotalRecoveredToColdSidePowerKw,
            "F3"));
        columns.Add(Number("Recovery.Feedback.RecoveredFeedwater[kW]",
            snapshot => Z(snapshot).HeatRecovery.Feedback.RecoveredToFeedwaterPowerKw,
            "F3"));
        columns.Add(Number("Recovery.Feedback.RecoveredAir[kW]",
            snapshot => Z(snapshot).HeatRecovery.Feedback.RecoveredToCombustionAirPowerKw,
            "F3"));
        columns.Add(Number("Recovery.Feedback.AppliedFeedwater[kW]",
            snapshot => Z(snapshot).HeatRecovery.Feedback.AppliedToFeedwaterPowerKw,
            "F3"));
        columns.Add(Number("Recovery.Feedback.AppliedAir[kW]",
            snapshot => Z(snapshot).HeatRecovery.Feedback.AppliedToCombustionAirPowerKw,
            "F3"));
        columns.Add(Number("Recovery.Feedback.StoredFeedwater[kJ]",
            snapshot => Z(snapshot).HeatRecovery.Feedback.FeedwaterStoredEnergyKj,
            "F3"));
        columns.Add(Number("Recovery.Feedback.StoredAir[kJ]",
            snapshot => Z(snapshot).HeatRecovery.Feedback.CombustionAirStoredEnergyKj,
            "F3"));
        columns.Add(Number("Recovery.Feedback.StorageRate[kW]",
            snapshot => Z(snapshot).HeatRecovery.Feedback.StorageRateKw,
            "F3"));
        columns.Add(Residual("Recovery.Feedback.Residual",
            snapshot => Z(snapshot).HeatRecovery.Feedback.BalanceResidual));
        // StageBalance adds six fields, two fewer than Balance, because it has no heat gain or net
        // environment values.
        columns.Add(StageBalance("Recovery", snapshot => Z(snapshot).HeatRecovery.Balance));
        columns.Add(Number("Recovery.ActiveClampCount[-]",
            snapshot => Z(snapshot).HeatRecovery.Clamps.Count(clamp => clamp.IsActive),
            "F0"));

        // The stack columns read the shell stage's gas temperatures and the shell node.
        columns.Add(Temperature("Stack.GasIn[°C]",
            snapshot => Z(snapshot).Stack.ShellStage.GasIn.ObservableTemperatureKelvin));
        columns.Add(Temperature("Stack.GasOut[°C]",
            snapshot => Z(snapshot).Stack.ShellStage.GasOut.ObservableTemperatureKelvin));
        columns.Add(Temperature("Stack.ShellTemperature[°C]",
            snapshot => Z(snapshot).Stack.ShellNode.TemperatureKelvin));
        columns.Add(Number("Stack.ShellLoss[kW]",
            snapshot => Z(snapshot).Stack.ShellEnvironmentLossKw,
            "F3"));
        columns.Add(Number("Stack.ShellStorage[kW]",
            snapshot => Z(snapshot).Stack.ShellStorageRateKw,
            "F3"));
        columns.Add(Number("Stack.ExhaustEnthalpyFlow[kW]",
            snapshot => Z(snapshot).Stack.ExhaustEnthalpyFlowKw,
            "F3"));
        columns.Add(Residual("Stack.Residual", snapshot => Z(snapshot).Stack.BalanceResidual));
        columns.Add(Number("Stack.ActiveClampCount[-]",
            snapshot => Z(snapshot).Stack.ShellStage.Clamps.Count(clamp => clamp.IsActive),
            "F0"));

        // The balance boundary id is written unquoted as its text form.
        columns.Add(Text("EnergyBalance.Boundary[-]",
            snapshot => Z(snapshot).EnergyBalance.BoundaryId.ToString()));
        columns.Add(Number("EnergyBalance.ChemicalInput[kW]",
            snapshot => Z(snapshot).EnergyBalance.ChemicalInputPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.Released[kW]",
            snapshot => Z(snapshot).EnergyBalance.ReleasedChemicalPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.Unreleased[kW]",
            snapshot => Z(snapshot).EnergyBalance.UnreleasedChemicalPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.SteamWater.Evaporation[kW]",
            snapshot => Z(snapshot).EnergyBalance.SteamWaterHeatTransfer.AppliedEvaporationPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.SteamWater.SuperheaterTrainMetalToSteam[kW]",
            snapshot => Z(snapshot).EnergyBalance.SteamWaterHeatTransfer.SuperheaterTrainMetalToSteamPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.SteamWater.FeedwaterPreheat[kW]",
            snapshot => Z(snapshot).EnergyBalance.SteamWaterHeatTransfer.AppliedFeedwaterPreheatPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.SteamWater.TotalGross[kW]",
            snapshot => Z(snapshot).EnergyBalance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.HotSideDirectEnvironmentLoss[kW]",
            snapshot => Z(snapshot).EnergyBalance.HotSideDirectEnvironmentLossPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.HotSideDirectEnvironmentHeatGain[kW]",
            snapshot => Z(snapshot).EnergyBalance.HotSideDirectEnvironmentHeatGainPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.HotSideDirectEnvironmentNet[kW]",
            snapshot => Z(snapshot).EnergyBalance.HotSideDirectEnvironmentNetPowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.StackExhaustSensible[kW]",
            snapshot => Z(snapshot).EnergyBalance.StackExhaustSensiblePowerKw,
            "F3"));
        columns.Add(Number("EnergyBalance.HotSideAndRecoveryStorage[kW]",
            snapshot => Z(snapshot).EnergyBalance.HotSideAndRecoveryStorageRateKw,
            "F3"));
        // The efficiency and energy-window columns use G17, keeping full precision for fractions
        // and accumulated energies.
        columns.Add(Number("DirectBoilerEfficiency.Fraction[-]",
            snapshot => Z(snapshot).DirectBoilerEfficiency.EfficiencyFraction,
            "G17"));
        columns.Add(Number("DirectBoilerEfficiency.UsefulEnergy[kJ]",
            snapshot => Z(snapshot).DirectBoilerEfficiency.UsefulEnergyKj,
            "G17"));
        columns.Add(Number("DirectBoilerEfficiency.ChemicalInputEnergy[kJ]",
            snapshot => Z(snapshot).DirectBoilerEfficiency.ChemicalInputEnergyKj,
            "G17"));
        columns.Add(Number("DirectBoilerEfficiency.EffectiveWindowDuration[s]",
            snapshot => Z(snapshot).DirectBoilerEfficiency.EffectiveWindowDurationSeconds,
            "G17"));
        // Writes 1 when the direct efficiency is available and 0 otherwise, so the efficiency
        // fields before it can be read against this flag.
        columns.Add(Boolean("DirectBoilerEfficiency.Available[-]",
            snapshot => Z(snapshot).DirectBoilerEfficiency.IsAvailable));
        columns.Add(Number("Efficiency.CombustionRelease[-]",
            snapshot => Z(snapshot).EnergyBalance.Efficiencies.CombustionReleaseEfficiencyFraction,
            "G17"));
        columns.Add(Number("Efficiency.ReleasedHeatUtilization[-]",
            snapshot => Z(snapshot).EnergyBalance.Efficiencies.ReleasedHeatToSteamWaterUtilizationFraction,
            "G17"));
        columns.Add(Number("Efficiency.Unreleased[-]",
            snapshot => Z(snapshot).EnergyBalance.Efficiencies.UnreleasedChemicalFraction,
            "G17"));
        columns.Add(Number("Efficiency.HotSideDirectEnvironmentLoss[-]",
            snapshot => Z(snapshot).EnergyBalance.Efficiencies.HotSideDirectEnvironmentLossFraction,
            "G17"));
        columns.Add(Number("Efficiency.StackExhaustSensible[-]",
            snapshot => Z(snapshot).EnergyBalance.Efficiencies.StackExhaustSensibleFraction,
            "G17"));
        columns.Add(Number("Efficiency.HotSideAndRecoveryStorage[-]",
            snapshot => Z(snapshot).EnergyBalance.Efficiencies.HotSideAndRecoveryStorageFraction,
            "G17"));
        columns.Add(Number("Efficiency.BalanceResidual[-]",
            snapshot => Z(snapshot).EnergyBalance.Efficiencies.BalanceResidualFraction,
            "G17"));
        columns.Add(Residual("EnergyBalance.InstantaneousResidual",
            snapshot => Z(snapshot).EnergyBalance.InstantaneousResidual));
        columns.Add(Number("EnergyBalance.StepResidualEnergy[kJ]",
            snapshot => Z(snapshot).EnergyBalance.StepResidualEnergyKj,
            "G17"));
        columns.Add(Number("EnergyBalance.AccumulatedResidualEnergy[kJ]",
            snapshot => Z(snapshot).EnergyBalance.AccumulatedResidualEnergyKj,
            "G17"));
        // Tds and Performance are read with null-conditional access, so a snapshot without them
        // leaves these fields empty. The concentration prints with no decimals.
        columns.Add(Number("Tds.Concentration[ppm]", snapshot => snapshot.Tds?.ConcentrationPpm, "F0"));
        // The alarm flags read snapshot.Alarms directly, not through Z.
        columns.Add(Boolean("Alarm.Pressure[-]", snapshot => snapshot.Alarms.PressureOutsideOperatingRange));
        columns.Add(Boolean("Alarm.WaterLevel[-]", snapshot => snapshot.Alarms.WaterLevelOutsideOperatingRange));
        columns.Add(Boolean("Alarm.SafetyValve[-]", snapshot => snapshot.Alarms.SafetyValveOpen));
        columns.Add(Boolean("Alarm.SuperheaterSafetyValve[-]",
            snapshot => snapshot.Alarms.SuperheaterSafetyValveOpen));
        columns.Add(Boolean("Alarm.SteamQuality[-]", snapshot => snapshot.Alarms.SteamQualityLow));
        columns.Add(Number("Performance.StepAverage[µs]",
            snapshot => snapshot.Performance?.SimulationStepAverageMicroseconds,
            "F3"));
        // Appends the feedwater pump block, then the attemperator and water supply block. The
        // second block's size depends on field tables defined elsewhere, so every column after it
        // shifts when those tables change.
        columns.AddRange(FeedwaterCaptureColumns());
        columns.AddRange(AttemperatorCaptureColumns());
        // The feedwater source columns all use null-conditional access, so a snapshot without
        // FeedwaterSource leaves each of them empty. Kind is written as its enum name.
        columns.Add(Text("FeedwaterSource.Kind[-]", s => s.FeedwaterSource?.Kind.ToString()));
        // Subtracting 273.15 converts kelvin to Celsius. G17 prints up to 17 significant digits,
        // so the binary rounding of the subtraction can show in the trailing digits.
        columns.Add(Number("FeedwaterSource.MixtureTemperature[C]",
            s => s.FeedwaterSource is not null ? s.FeedwaterSource.MixtureTemperatureKelvin - 273.15 : null,
            "G17"));
        // The null-conditional makes the whole subtraction null when the source is missing, giving
        // the same empty field as the explicit check above.
        columns.Add(Number("FeedwaterSource.EconomizerInletTemperature[C]",
            s => s.FeedwaterSource?.EconomizerInletTemperatureKelvin - 273.15,
            "G17"));
        columns.Add(Number("FeedwaterSource.SupplyPressure[kPa(a)]",
            s => s.FeedwaterSource?.SupplyPressureKpaAbsolute, "G17"));
        columns.Add(Number("FeedwaterSource.SuctionPressure[kPa(a)]",
            s => s.FeedwaterSource?.SuctionPressureKpaAbsolute, "G17"));
        columns.Add(Number("FeedwaterSource.MixtureSolids[ppm]",
            s => s.FeedwaterSource?.MixtureSolidsPpm, "G17"));
        columns.Add(Number("FeedwaterSource.ReturnTemperature[C]",
            s => s.FeedwaterSource?.ReturnTemperatureKelvin - 273.15, "G17"));
        columns.Add(Number("FeedwaterSource.MakeupTemperature[C]",
            s => s.FeedwaterSource?.MakeupTemperatureKelvin - 273.15, "G17"));
        columns.Add(Number("FeedwaterSource.ReturnFraction[-]",
            s => s.FeedwaterSource?.ReturnMassFraction, "G17"));
        columns.Add(Number("FeedwaterSource.ReturnSolids[ppm]",
            s => s.FeedwaterSource?.ReturnSolidsPpm, "G17"));
        columns.Add(Number("FeedwaterSource.MakeupSolids[ppm]",
            s => s.FeedwaterSource?.MakeupSolidsPpm, "G17"));
        columns.Add(Number("FeedwaterSource.StepSeconds[s]",
            s => s.FeedwaterSource?.StepSeconds, "G17"));
        columns.Add(Number("FeedwaterSource.TotalFlow[kg/s]",
            s => s.FeedwaterSource?.TotalMassFlowKgPerSecond, "G17"));
        // The property pattern checks that FeedwaterSource is non-null and that its Kind is
        // LocalConfigured. Any other kind leaves all six local return and makeup fields empty.
        columns.Add(Number("FeedwaterSource.LocalReturn.Mass[kg]",
            s => s.FeedwaterSource is { Kind: FeedwaterSourceKind.LocalConfigured }
                ? s.FeedwaterSource.LocalReturn.MassKg
                : null,
            "G17"));
        columns.Add(Number("FeedwaterSource.LocalReturn.Enthalpy[kJ]",
            s => s.FeedwaterSource is { Kind: FeedwaterSourceKind.LocalConfigured }
                ? s.FeedwaterSource.LocalReturn.EnthalpyKj
                : null,
            "G17"));
        columns.Add(Number("FeedwaterSource.LocalReturn.Solids[kg]",
            s => s.FeedwaterSource is { Kind: FeedwaterSourceKind.LocalConfigured }
                ? s.FeedwaterSource.LocalReturn.SolidsKg
                : null,
            "G17"));
        columns.Add(Number("FeedwaterSource.LocalMakeup.Mass[kg]",
            s => s.FeedwaterSource is { Kind: FeedwaterSourceKind.LocalConfigured }
                ? s.FeedwaterSource.LocalMakeup.MassKg
                : null,
            "G17"));
        columns.Add(Number("FeedwaterSource.LocalMakeup.Enthalpy[kJ]",
            s => s.FeedwaterSource is { Kind: FeedwaterSourceKind.LocalConfigured }
                ? s.FeedwaterSource.LocalMakeup.EnthalpyKj
                : null,
            "G17"));
        columns.Add(Number("FeedwaterSource.LocalMakeup.Solids[kg]",
            s => s.FeedwaterSource is { Kind: FeedwaterSourceKind.LocalConfigured }
                ? s.FeedwaterSource.LocalMakeup.SolidsKg
                : null,
            "G17"));
        // The list is returned as built; the static field exposes it only as IReadOnlyList.
        return columns;
    }

    /// <summary>
    /// Wraps a selector in a column that formats the selected value with the given culture, using
    /// F3 unless another format is passed. A null or non-finite result becomes an empty field, and
    /// a selector exception propagates to the caller.
    /// </summary>
    private static RuntimeCaptureColumn Number(
        string header,
        Func<SimulationSnapshot, double?> selector,
        string format = "F3")
        => new(header, (snapshot, culture) => FormatNumber(selector(snapshot), format, culture));

    /// <summary>
    /// Writes the selected text as it is, with null becoming an empty field. Unlike PumpText, no
    /// quoting is applied.
    /// </summary>
    private static RuntimeCaptureColumn Text(
        string header,
        Func<SimulationSnapshot, string?> selector)
        => new(header, (snapshot, _) => selector(snapshot) ?? string.Empty);

    /// <summary>
    /// Writes "1" for true and "0" for false, whatever the culture.
    /// </summary>
    private static RuntimeCaptureColumn Boolean(
        string header,
        Func<SimulationSnapshot, bool> selector)
        => new(header, (snapshot, _) => selector(snapshot) ? "1" : "0");

    /// <summary>
    /// The selector supplies kelvin, which KelvinToCelsius shifts by 273.15 before the default F3
    /// format is applied. A null or non-finite kelvin value yields an empty field; for example, 300
    /// K prints as 26.850.
    /// </summary>
    private static RuntimeCaptureColumn Temperature(
        string header,
        Func<SimulationSnapshot, double?> kelvinSelector)
        => Number(header, snapshot => KelvinToCelsius(kelvinSelector(snapshot)));

    /// <summary>
    /// Creates one column that occupies two fields: prefix.Power[kW] and prefix.Relative[-].
    /// </summary>
    private static RuntimeCaptureColumn Residual(
        string prefix,
        Func<SimulationSnapshot, ThermalResidual> selector)
        => Composite(
            $"{prefix}.Power[kW]|{prefix}.Relative[-]",
            (snapshot, culture) =>
            {
                // The selector runs once per row, and its two parts are joined with ';' to match
                // the two header names.
                ThermalResidual value = selector(snapshot);
                return FormatNumber(value.PowerKw, "G17", culture) + ";" +
                    FormatNumber(value.Relative, "G17", culture);
            });

    /// <summary>
    /// Creates one column of eight fields covering the full thermal power balance, headed
    /// prefix.Input through prefix.Residual.
    /// </summary>
    private static RuntimeCaptureColumn Balance(
        string prefix,
        Func<SimulationSnapshot, ThermalPowerBalance> selector)
        => Composite(
            $"{prefix}.Input[kW]|{prefix}.Useful[kW]|{prefix}.Loss[kW]|{prefix}.HeatGain[kW]|" +
            $"{prefix}.NetToEnvironment[kW]|{prefix}.Storage[kW]|{prefix}.Downstream[kW]|" +
            $"{prefix}.Residual[kW]",
            (snapshot, culture) =>
            {
                // The values are passed in exactly the order of the header names above. Reordering
                // one list without the other misaligns the fields.
                ThermalPowerBalance value = selector(snapshot);
                return JoinNumbers(culture,
                    value.InputPowerKw,
                    value.UsefulHeatToSteamKw,
                    value.EnvironmentLossKw,
                    value.EnvironmentHeatGainKw,
                    value.EnvironmentNetPowerKw,
                    value.StorageRateKw,
                    value.DownstreamPowerKw,
                    value.Residual.PowerKw);
            });

    /// <summary>
    /// Creates a six-field balance column for a stage. It shares Balance's layout minus the heat
    /// gain and net environment fields.
    /// </summary>
    private static RuntimeCaptureColumn StageBalance(
        string prefix,
        Func<SimulationSnapshot, ThermalStagePowerBalanceSnapshot> selector)
        => Composite(
            $"{prefix}.Input[kW]|{prefix}.Useful[kW]|{prefix}.Loss[kW]|" +
            $"{prefix}.Storage[kW]|{prefix}.Downstream[kW]|{prefix}.Residual[kW]",
            (snapshot, culture) =>
            {
                // Again the argument order must follow the header order: input, useful, loss,
                // storage, downstream, residual.
                ThermalStagePowerBalanceSnapshot value = selector(snapshot);
                return JoinNumbers(culture,
                    value.InputPowerKw,
                    value.UsefulTransferredPowerKw,
                    value.EnvironmentLossKw,
                    value.StorageRateKw,
                    value.DownstreamPowerKw,
                    value.Residual.PowerKw);
            });

    /// <summary>
    /// Creates an eleven-field column for the recovery stage at a fixed position in OrderedStages.
    /// The position is captured when the column list is built, so the same index is read for every
    /// snapshot.
    /// </summary>
    private static RuntimeCaptureColumn RecoveryStage(string prefix, int index)
        => Composite(
            $"{prefix}.Id[-]|{prefix}.Enabled[-]|{prefix}.GasIn[°C]|{prefix}.GasOut[°C]|" +
            $"{prefix}.ColdIn[°C]|{prefix}.ColdOut[°C]|{prefix}.RecoveredToColdSide[kW]|" +
            $"{prefix}.LineTemperature[°C]|{prefix}.LineStorage[kW]|{prefix}.Residual[kW]|" +
            $"{prefix}.ActiveClampCount[-]",
            (snapshot, culture) =>
            {
                // The stage is read by position, so OrderedStages must hold an entry at index.
                // Each row reads it again from the current snapshot.
                HeatRecoveryStageSnapshot stage = Z(snapshot).HeatRecovery.OrderedStages[index];
                // Eleven strings joined with ';', matching the eleven header names. Temperatures
                // go through KelvinToCelsius and F3, and the residual uses G17. The clamp count is
                // an integer formatted with the culture, and the stage id is its own text form.
                return string.Join(';', [
                    stage.Thermal.StageId.ToString(),
                    stage.IsEnabled ? "1" : "0",
                    FormatNumber(KelvinToCelsius(stage.Thermal.GasIn.ObservableTemperatureKelvin), "F3", culture),
                    FormatNumber(KelvinToCelsius(stage.Thermal.GasOut.ObservableTemperatureKelvin), "F3", culture),
                    FormatNumber(KelvinToCelsius(stage.ColdSideInletTemperatureKelvin), "F3", culture),
                    FormatNumber(KelvinToCelsius(stage.ColdSideOutletTemperatureKelvin), "F3", culture),
                    FormatNumber(stage.RecoveredToColdSidePowerKw, "F3", culture),
                    FormatNumber(KelvinToCelsius(stage.LineNode.TemperatureKelvin), "F3", culture),
                    FormatNumber(stage.LineNode.StorageRateKw, "F3", culture),
                    FormatNumber(stage.Thermal.Balance.Residual.PowerKw, "G17", culture),
                    stage.Thermal.Clamps.Count(clamp => clamp.IsActive).ToString(culture)
                ]);
            });

    /// <summary>
    /// Turns pipe-separated header names into ';'-separated ones, so a single column object emits
    /// several fields. The value function must return exactly as many ';'-separated parts as there
    /// are names; otherwise every later field in the row is misaligned with the header.
    /// </summary>
    private static RuntimeCaptureColumn Composite(
        string pipeSeparatedHeaders,
        Func<SimulationSnapshot, CultureInfo, string> value)
        => new(pipeSeparatedHeaders.Replace('|', ';'), value);

    /// <summary>
    /// Formats each value with G17 in argument order. A NaN or infinite value becomes an empty part
    /// but keeps its position between separators.
    /// </summary>
    private static string JoinNumbers(CultureInfo culture, params double[] values)
        => string.Join(';', values.Select(value => FormatNumber(value, "G17", culture)));

    /// <summary>
    /// Returns an empty string for null, NaN and either infinity, so a non-finite number never
    /// appears as text. G17 keeps enough digits to round-trip a double; for example, 0.1 prints as
    /// 0.10000000000000001.
    /// </summary>
    private static string FormatNumber(double? value, string format, CultureInfo culture)
        => value is { } finite && double.IsFinite(finite)
            ? finite.ToString(format, culture)
            : string.Empty;

    /// <summary>
    /// Subtracts 273.15 from a finite value; null and non-finite input give null. For example,
    /// 273.15 becomes 0 and NaN becomes null.
    /// </summary>
    private static double? KelvinToCelsius(double? kelvin)
        => kelvin is { } finite && double.IsFinite(finite) ? finite - 273.15 : null;

    /// <summary>
    /// Scans the combustion fuel entries and returns the first with a matching FuelId, or null when
    /// none matches. It goes through Z, so it throws when zonal data is missing.
    /// </summary>
    private static FuelCombustionSnapshot? Fuel(
        SimulationSnapshot snapshot,
        CombustionFuelId id)
        => Z(snapshot).Combustion.Fuels.FirstOrDefault(fuel => fuel.FuelId == id);

    /// <summary>
    /// Gives every zonal selector a non-null plant snapshot, turning a missing one into an
    /// InvalidOperationException instead of a NullReferenceException deep inside a selector.
    /// </summary>
    private static ZonalPlantSnapshot Z(SimulationSnapshot snapshot)
        => snapshot.ZonalPlant
           ?? throw new InvalidOperationException("Runtime capture requires a full zonal snapshot.");

    /// <summary>
    /// The shared precondition for both the JSON and the capture paths.
    /// </summary>
    private static void RequireFullZonalSnapshot(SimulationSnapshot snapshot)
    {
        // Both conditions are required. A Full snapshot without a zonal plant is rejected just
        // like a reduced-detail snapshot that has one.
        if (snapshot.Detail != SnapshotDetail.Full || snapshot.ZonalPlant is null)
        {
            throw new ArgumentException(
                "Simulation snapshot file requires SnapshotDetail.Full and ZonalPlant.",
                nameof(snapshot));
        }
    }

    /// <summary>
    /// Used for text that can contain separators. The selected value is quoted as needed by
    /// QuoteCaptureText, and null or empty text gives an empty field.
    /// </summary>
    private static RuntimeCaptureColumn PumpText(
        string header,
        Func<SimulationSnapshot, string?> selector)
        => new(header, (snapshot, _) => QuoteCaptureText(selector(snapshot)));

    /// <summary>
    /// Applies CSV-style quoting: text containing ';', a double quote, CR or LF is wrapped in
    /// quotes, with inner quotes doubled. For example, a"b;c becomes "a""b;c"; plain text such as
    /// Running is left as it is.
    /// </summary>
    private static string QuoteCaptureText(string? value)
    {
        // Null and empty values return an empty field without quotes.
        if (string.IsNullOrEmpty(value))
            return string.Empty;
        // Only these four characters trigger quoting, because they are the ones that would split a
        // field or a row.
        return value.IndexOfAny([';', '"', '\r', '\n']) >= 0
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;
    }

    /// <summary>
    /// The feedwater pump columns in fixed order. Nullable flags map to "1", "0" or null, so a
    /// snapshot without FeedwaterPumping leaves every pump field empty. The final column reads
    /// through Z, not the pump section, so it is filled whenever zonal data exists.
    /// </summary>
    private static IEnumerable<RuntimeCaptureColumn> FeedwaterCaptureColumns() =>
    [
        PumpText("FeedwaterPump.EnabledCommand[-]",
            s => s.FeedwaterPumping?.EnabledCommand switch { true => "1", false => "0", _ => null }),
        PumpText("FeedwaterPump.IsOperational[-]",
            s => s.FeedwaterPumping?.IsOperational switch { true => "1", false => "0", _ => null }),
        PumpText("FeedwaterPump.PressureSufficient[-]",
            s => s.FeedwaterPumping?.PressureSufficient switch { true => "1", false => "0", _ => null }),
        PumpText("FeedwaterPump.OperatingState[-]",
            s => s.FeedwaterPumping?.OperatingState),
        Number("FeedwaterPump.NormalizedSpeedFraction[fraction]",
            s => s.FeedwaterPumping?.NormalizedSpeedFraction, "G17"),
        Number("FeedwaterPump.ValveOpeningUsedFraction[fraction]",
            s => s.FeedwaterPumping?.ValveOpeningUsedFraction, "G17"),
        Number("FeedwaterPump.SourceTemperatureUsedKelvin[K]",
            s => s.FeedwaterPumping?.SourceTemperatureUsedKelvin, "G17"),
        Number("FeedwaterPump.DrumPressureAfterKpaAbsolute[kPa(a)]",
            s => s.FeedwaterPumping?.DrumPressureAfterKpaAbsolute, "G17"),
        PumpText("FeedwaterPump.Provenance[-]",
            s => s.FeedwaterPumping?.Provenance),
        PumpText("FeedwaterPump.EnergyReference[-]",
            s => s.FeedwaterPumping?.EnergyReference),
        PumpText("FeedwaterPump.PowerModel[-]",
            s => s.FeedwaterPumping?.PowerModel),
        Number("FeedwaterPump.WaterEnergyKj[kJ]",
            s => s.FeedwaterPumping?.WaterEnergyKj, "G17"),
        Number("FeedwaterPump.PumpDissipationEnergyKj[kJ]",
            s => s.FeedwaterPumping?.PumpDissipationEnergyKj, "G17"),
        Number("FeedwaterPump.Hydraulics.WaterPowerKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.WaterPowerKw, "G17"),
        Number("FeedwaterPump.Hydraulics.PumpDissipationPowerKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.PumpDissipationPowerKw, "G17"),
        Number("FeedwaterPump.Hydraulics.ShaftEnergyResidualKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.ShaftEnergyResidualKw, "G17"),
        Number("FeedwaterPump.DeliveredMassKg[kg]",
            s => s.FeedwaterPumping?.DeliveredMassKg, "G17"),
        Number("FeedwaterPump.HydraulicEnergyKj[kJ]",
            s => s.FeedwaterPumping?.HydraulicEnergyKj, "G17"),
        Number("FeedwaterPump.ShaftEnergyKj[kJ]",
            s => s.FeedwaterPumping?.ShaftEnergyKj, "G17"),
        Number("FeedwaterPump.ElectricalEnergyKj[kJ]",
            s => s.FeedwaterPumping?.ElectricalEnergyKj, "G17"),
        Number("FeedwaterPump.MotorLossEnergyKj[kJ]",
            s => s.FeedwaterPumping?.MotorLossEnergyKj, "G17"),
        PumpText("FeedwaterPump.Hydraulics.Regime[-]",
            s => s.FeedwaterPumping?.Hydraulics.Regime),
        PumpText("FeedwaterPump.Hydraulics.CommonLimits[-]",
            s => s.FeedwaterPumping?.Hydraulics.CommonLimits),
        PumpText("FeedwaterPump.Hydraulics.FeedwaterLimits[-]",
            s => s.FeedwaterPumping?.Hydraulics.FeedwaterLimits),
        Number("FeedwaterPump.Hydraulics.SourcePressureKpaAbsolute[kPa(a)]",
            s => s.FeedwaterPumping?.Hydraulics.SourcePressureKpaAbsolute, "G17"),
        Number("FeedwaterPump.Hydraulics.DrumPressureUsedKpaAbsolute[kPa(a)]",
            s => s.FeedwaterPumping?.Hydraulics.DrumPressureUsedKpaAbsolute, "G17"),
        Number("FeedwaterPump.Hydraulics.AttemptedMassFlowKgPerSecond[kg/s]",
            s => s.FeedwaterPumping?.Hydraulics.AttemptedMassFlowKgPerSecond, "G17"),
        Number("FeedwaterPump.Hydraulics.AttemptedSuctionPressureKpaAbsolute[kPa(a)]",
            s => s.FeedwaterPumping?.Hydraulics.AttemptedSuctionPressureKpaAbsolute, "G17"),
        Number("FeedwaterPump.Hydraulics.AttemptedPumpDifferentialPressureKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.AttemptedPumpDifferentialPressureKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.MassFlowKgPerSecond[kg/s]",
            s => s.FeedwaterPumping?.Hydraulics.MassFlowKgPerSecond, "G17"),
        Number("FeedwaterPump.Hydraulics.SuctionPressureKpaAbsolute[kPa(a)]",
            s => s.FeedwaterPumping?.Hydraulics.SuctionPressureKpaAbsolute, "G17"),
        Number("FeedwaterPump.Hydraulics.DischargePressureKpaAbsolute[kPa(a)]",
            s => s.FeedwaterPumping?.Hydraulics.DischargePressureKpaAbsolute, "G17"),
        Number("FeedwaterPump.Hydraulics.PumpDifferentialPressureKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.PumpDifferentialPressureKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.PressureMarginKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.PressureMarginKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.HydraulicResidualKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.HydraulicResidualKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.HeldBoundaryDifferentialKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.HeldBoundaryDifferentialKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.SourceSpecificEnthalpyKjPerKg[kJ/kg]",
            s => s.FeedwaterPumping?.Hydraulics.SourceSpecificEnthalpyKjPerKg, "G17"),
        Number("FeedwaterPump.Hydraulics.SuctionTemperatureKelvin[K]",
            s => s.FeedwaterPumping?.Hydraulics.SuctionTemperatureKelvin, "G17"),
        Number("FeedwaterPump.Hydraulics.DischargeSpecificEnthalpyKjPerKg[kJ/kg]",
            s => s.FeedwaterPumping?.Hydraulics.DischargeSpecificEnthalpyKjPerKg, "G17"),
        Number("FeedwaterPump.Hydraulics.DeliverySpecificEnthalpyKjPerKg[kJ/kg]",
            s => s.FeedwaterPumping?.Hydraulics.DeliverySpecificEnthalpyKjPerKg, "G17"),
        Number("FeedwaterPump.Hydraulics.HydraulicPowerKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.HydraulicPowerKw, "G17"),
        Number("FeedwaterPump.Hydraulics.ShaftPowerKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.ShaftPowerKw, "G17"),
        Number("FeedwaterPump.Hydraulics.ElectricalPowerKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.ElectricalPowerKw, "G17"),
        Number("FeedwaterPump.Hydraulics.MotorLossPowerKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.MotorLossPowerKw, "G17"),
        Number("FeedwaterPump.Hydraulics.ElevationPowerKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.ElevationPowerKw, "G17"),
        Number("FeedwaterPump.Hydraulics.PumpEnergyResidualKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.PumpEnergyResidualKw, "G17"),
        Number("FeedwaterPump.Hydraulics.CircuitEnergyResidualKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.CircuitEnergyResidualKw, "G17"),
        PumpText("FeedwaterPump.Hydraulics.IsWithinDomain[-]",
            s => s.FeedwaterPumping?.Hydraulics.IsWithinDomain switch { true => "1", false => "0", _ => null }),
        PumpText("FeedwaterPump.Hydraulics.HasMaterialFlow[-]",
            s => s.FeedwaterPumping?.Hydraulics.HasMaterialFlow switch { true => "1", false => "0", _ => null }),
        Number("FeedwaterPump.Hydraulics.ElectricalEnergyResidualKw[kW]",
            s => s.FeedwaterPumping?.Hydraulics.ElectricalEnergyResidualKw, "G17"),
        Number("FeedwaterPump.Hydraulics.MassResidualKgPerSecond[kg/s]",
            s => s.FeedwaterPumping?.Hydraulics.MassResidualKgPerSecond, "G17"),
        Number("FeedwaterPump.Hydraulics.Losses.SuctionKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.Losses.SuctionKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.Losses.DischargeLineKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.Losses.DischargeLineKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.Losses.EconomizerKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.Losses.EconomizerKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.Losses.ControlValveKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.Losses.ControlValveKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.Losses.CheckValveKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.Losses.CheckValveKpa, "G17"),
        Number("FeedwaterPump.Hydraulics.Losses.StaticElevationKpa[kPa]",
            s => s.FeedwaterPumping?.Hydraulics.Losses.StaticElevationKpa, "G17"),
        Number("FeedwaterPump.SourceToFactoryEnergyResidual[kW]",
            s => Z(s).SteamWaterLongitudinalEnergy.SourceToFactoryEnergyResidualKw, "G17")
    ];

    /// <summary>
    /// Built once during type initialization by running CreateRuntimeCaptureColumns, which also
    /// reads the external telemetry field tables. If that construction throws, every later use of
    /// the class fails with TypeInitializationException.
    /// </summary>
    private static readonly IReadOnlyList<RuntimeCaptureColumn> RuntimeCaptureColumns = CreateRuntimeCaptureColumns();

    /// <summary>
    /// One capture column: Header may hold several ';'-separated names, and Value returns the
    /// matching ';'-separated text for a snapshot and culture.
    /// </summary>
    [SuppressMessage("Naming", "CA1716:Identifiers should not match keywords",
        Justification = "The CSV diagnostic value is named Header.")]
    private sealed record RuntimeCaptureColumn(
        string Header,
        Func<SimulationSnapshot, CultureInfo, string> Value);
}

/// <summary>The saved simulation snapshot file: the public snapshot and the zonal configuration it ran with.</summary>
public sealed class SimulationSnapshotFileDocument
{
    /// <summary>
    /// Required, so any object initializer must set it; SerializeSnapshot fills it with the already
    /// validated snapshot.
    /// </summary>
    public required SimulationSnapshot Snapshot { get; init; }
    /// <summary>
    /// The configuration written next to the snapshot. It is required like Snapshot, so neither can
    /// be left unset when the document is created.
    /// </summary>
    public required ZonalPlantConfiguration ZonalConfiguration { get; init; }
}
