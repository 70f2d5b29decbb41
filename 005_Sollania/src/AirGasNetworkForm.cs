using System.Globalization;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania;

/// <summary>Read-only view of the snapshot's air and gas network: nodes, ports and components.</summary>
public class AirGasNetworkForm : Form
{
    private readonly Label _summary = new() { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
    private readonly DataGridView _grid = new()
    {
        Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
        RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
    };

    public AirGasNetworkForm()
    {
        Text = "Air and gas network";
        ClientSize = new Size(900, 600);
        foreach (var header in new[] { "Section", "Id", "Pressure [Pa(g)]", "Mass flow [kg/s]", "Temperature [°C]", "State" })
            _grid.Columns.Add(header, header);
        Controls.Add(_grid);
        Controls.Add(_summary);
    }

    /// <summary>Shows the network of the snapshot; a snapshot without one leaves the grid empty.</summary>
    public void UpdateSnapshot(EngineSnapshot snapshot)
    {
        AirGasNetworkSnapshot? network = snapshot.ZonalPlant?.AirGasNetwork;
        if (network is null)
        {
            _grid.Rows.Clear();
            _summary.Text = "No air and gas network data.";
            return;
        }

        _summary.Text = $"Step {network.StepIndex}, {network.DataStatus}, converged: {network.Converged}, " +
            $"iterations: {network.NetworkIterations}, max pressure residual: {F(network.MaximumPressureResidualPa)} Pa";
        var rows = new List<object[]>();
        foreach (var node in network.Nodes)
            rows.Add(["Node", node.Id, F(node.StaticPressurePaGauge), "", "", ""]);
        foreach (var port in network.Ports)
            rows.Add(["Port", port.Id, F(port.StaticPressurePaGauge), F(port.MassFlowKgPerSecond),
                F(port.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius), port.TemperatureStatus]);
        foreach (var component in network.Components)
            rows.Add([component.IsFan ? "Fan" : "Component", component.Id, F(component.TotalDifferentialPa),
                F(component.MassFlowKgPerSecond), "", ComponentState(component)]);

        // While the rows stay the same, their cells are refreshed in place, so the user's scroll
        // position and selection hold across snapshots.
        if (_grid.Rows.Count != rows.Count)
        {
            _grid.Rows.Clear();
            foreach (var row in rows) _grid.Rows.Add(row);
            return;
        }
        for (var i = 0; i < rows.Count; i++)
            for (var j = 0; j < rows[i].Length; j++)
                if (!Equals(_grid.Rows[i].Cells[j].Value, rows[i][j])) _grid.Rows[i].Cells[j].Value = rows[i][j];
    }

    private static string ComponentState(AirGasComponentSnapshot component)
    {
        if (component.IsClosed) return "closed";
        var position = component.EffectivePosition is { } p ? $"{p.ToString("F3", CultureInfo.CurrentCulture)} {component.ActuatorUnit}" : "";
        var mode = component.Command is null ? "" : component.Automatic ? " auto" : " manual";
        var fan = component.IsFan ? $", rise {F(component.FanTotalRisePa)} Pa, {F(component.FanElectricalPowerKw)} kW" : "";
        return (position + mode + (component.Saturated ? " saturated" : "") + fan).Trim(' ', ',');
    }

    private static string F(double? value)
        => value is { } v && double.IsFinite(v) ? v.ToString("F2", CultureInfo.CurrentCulture) : "";
}
