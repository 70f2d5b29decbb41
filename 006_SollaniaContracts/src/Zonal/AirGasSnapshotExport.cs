/*
 * Turns an AirGasNetworkSnapshot into semicolon-separated CSV: a header line, then one line per
 * port, then one per component. Each line is a 58-slot array aligned with the header array. Row
 * fills the snapshot-wide slots, the loops copy port or component values into their own column
 * ranges, and Cell formats every slot. Slots a row kind doesn't use stay null and print empty.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Sollania.Contracts.Zonal;

/// <summary>Builds a deterministic semicolon-separated CSV from the status-complete snapshot.</summary>
public static class AirGasSnapshotExport
{
    /// <summary>
    /// Throws ArgumentNullException on a null snapshot; rows follow the enumeration order of Ports
    /// and then Components.
    /// </summary>
    public static string ToCsv(AirGasNetworkSnapshot n)
    {
        ArgumentNullException.ThrowIfNull(n);
        // Other code writes to these columns by position: Kind is 11, Id 12, port data starts at
        // 13, component data at 30, network statistics run from 47 to 56 and PressureAvailable is
        // 57. Inserting or reordering a header shifts every later index.
        var headers = new[]
        {
            "SnapshotSequence","StepIndex","ConfigurationRevision","ActuatorRevision","Time[s]","Retained","Initial","Converged","DataStatus","Provenance","LastAttemptDiagnostic",
            "Kind","Id","Node","Component","AliasOf","Orientation","Elevation[m]","Area[m2]","Ps[Pa(a)]","Ps[Pa(g)]","Pdyn[Pa]","Pt[Pa(a)]","Pt[Pa(g)]",
            "Mass[kg/s]","Q[m3/s]","T[K]","TemperatureStatus","DensityT[K]","Density[kg/m3]","InletPort","OutletPort","DifferentialConvention","DeltaPs[Pa]","DeltaPt[Pa]",
            "Loss[Pa]","FanRise[Pa]","PressureResidual[Pa]","Closed","Command","Effective","ActuatorUnit","Automatic","Saturated","Shaft[kW]","Electric[kW]",
            "MotorLoss[kW]","NetworkIterations","CouplingIterations","MaxPressureResidual[Pa]","TemperatureResidual[K]","RelativeFlowResidual","APHResidual[kW]",
            "ContinuityResidual[kg/s]","FuelToGas[kg/s]","MeasurementPort","RecoveryOrder","PressureAvailable"
        };
        var text = new StringBuilder();
        text.AppendLine(string.Join(';', headers));
        foreach (var port in n.Ports)
        {
            var row = Row("Port", port.Id, n, headers);
            // The 17 values land in columns 13 through 29, Node to Density[kg/m3], so their order
            // must match the headers.
            var values = new object?[] { port.NodeId, port.ComponentId, port.AliasOfPortId, port.Orientation, port.ElevationMetres, port.AreaSquareMetres, port.StaticPressurePaAbsolute, port.StaticPressurePaGauge, port.DynamicPressurePa, port.TotalPressurePaAbsolute, port.TotalPressurePaGauge, port.MassFlowKgPerSecond, port.VolumeFlowCubicMetresPerSecond, port.TemperatureKelvin, port.TemperatureStatus, port.DensityTemperatureKelvin, port.DensityKgPerCubicMetre };
            Array.Copy(values, 0, row, 13, values.Length);
            row[57] = port.PressureAvailable;
            AddRow(row, n, headers, text);
        }
        foreach (var component in n.Components)
        {
            var row = Row("Component", component.Id, n, headers);
            // Components share the Mass column, 24, with ports; their own values start at 30,
            // InletPort.
            row[24] = component.MassFlowKgPerSecond;
            var values = new object?[] { component.InletPortId, component.OutletPortId, component.DifferentialConvention, component.StaticDifferentialPa, component.TotalDifferentialPa, component.SignedDissipativeLossPa, component.FanTotalRisePa, component.PressureResidualPa, component.IsClosed, component.Command, component.EffectivePosition, component.ActuatorUnit, component.Automatic, component.Saturated, component.FanShaftPowerKw, component.FanElectricalPowerKw, component.FanMotorLossPowerKw };
            Array.Copy(values, 0, row, 30, values.Length);
            AddRow(row, n, headers, text);
        }
        // AppendLine writes Environment.NewLine, so the text is first folded to LF and every LF
        // then becomes CRLF, giving the same output on any platform; line breaks inside quoted
        // cells become CRLF too.
        return text.ToString().Replace("\r\n", "\n", StringComparison.Ordinal).Replace("\n", "\r\n", StringComparison.Ordinal);
    }

    private static string Cell(object? value)
    {
        // The double case is checked before IFormattable, so doubles use the round-trip "R" format
        // with the invariant culture; a null double? arrives as null and prints as an empty cell.
        var text = value switch
        {
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? ""
        };
        // Wraps a cell that holds ';', a quote, CR or LF in quotes and doubles any inner quotes,
        // e.g. a"b becomes "a""b".
        return text.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
    }

    private static object?[] Row(string kind, string id, AirGasNetworkSnapshot n, string[] headers)
    {
        var row = new object?[headers.Length];
        // These 13 values fill columns 0 through 12 and are the same on every row of one snapshot.
        object?[] common = [n.SnapshotSequence, n.StepIndex, n.ConfigurationRevision, n.ActuatorRevision, n.SimulationTimeSeconds, n.IsRetained, n.IsInitialState, n.Converged, n.DataStatus, n.Provenance, n.LastAttemptDiagnostic, kind, id];
        Array.Copy(common, row, common.Length);
        row[47] = n.NetworkIterations; row[48] = n.CouplingIterations; row[49] = n.MaximumPressureResidualPa; row[50] = n.TemperatureResidualKelvin; row[51] = n.RelativeFlowResidual;
        row[52] = n.PreheaterEnergyResidualKw; row[53] = n.ContinuityResidualKgPerSecond; row[54] = n.FurnaceGasMassTransferKgPerSecond; row[55] = n.MeasurementPortId; row[56] = n.RecoveryOrder;
        return row;
    }

    /// <summary>
    /// Formats each of the 58 slots with Cell and joins them with ';', so every line has one cell
    /// per header.
    /// </summary>
    private static void AddRow(object?[] row, AirGasNetworkSnapshot n, string[] headers, StringBuilder text) => text.AppendLine(string.Join(';', row.Select(Cell)));
}
