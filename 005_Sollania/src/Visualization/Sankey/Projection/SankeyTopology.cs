/*
 * Builds the fixed sets of Sankey nodes for the boiler diagrams, giving each one an identifier,
 * labels, a logical grid position, a kind, a circuit and a colour style. CreateNodes returns the
 * full plant view: hot gas runs along lane 0, steam and water along lane 1, and air, fans, metal
 * storage, losses and diagnostics sit on lanes 2 and 3. CreateSteamWaterLongitudinalNodes returns
 * a smaller view centred on the steam-water path. Every node is built through the private Node
 * helper, and the two sets use different identifiers.
 */
using System.Collections.Immutable;

using Sollania.Contracts.Zonal;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Projection;

/// <summary>
/// Holds no state. Each call builds a fresh immutable array from literal values, so callers may
/// keep the result or index it without affecting later calls.
/// </summary>
internal static class SankeyTopology
{
    /// <summary>
    /// Returns 21 nodes. The main chain runs along lane 1 from raw feedwater in column 0 to the
    /// factory in column 9. Spray water shares column 5 with the Interstage mixer but sits on lane
    /// 0, and Applied Heat sits on lane 0 above the shared inventory in column 2. Safety outputs,
    /// environment and drum metal are on lane 3, while blowdown, accumulation and the two
    /// diagnostic nodes are on lane 4. Every node here has PreferredOrder 0, and every identifier
    /// carries the "longitudinal-" prefix.
    /// </summary>
    public static ImmutableArray<SankeyNode> CreateSteamWaterLongitudinalNodes() => ImmutableArray.Create(
        Node("longitudinal-spray-water", "Spray water", "Common pump branch", 5, 0, SankeyNodeKind.Source, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.LiquidWater),
        Node("longitudinal-raw-feedwater", "Raw feedwater", "Boundary input", 0, 1, SankeyNodeKind.Source, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.LiquidWater),
        Node("longitudinal-economizer", "Economizer", "Water side", 1, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.LiquidWater),
        Node("longitudinal-inventory", "Shared inventory", "Drum and evaporators", 2, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.WetSteam),
        Node("longitudinal-separator", "Separator", "Drum and demister", 3, 1, SankeyNodeKind.Process, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.WetSteam),
        Node("longitudinal-primary-superheater", "Primary SH", "Steam side", 4, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
        Node("longitudinal-attemperator", "Interstage", "Equilibrium mixer", 5, 1, SankeyNodeKind.Process, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
        Node("longitudinal-final-superheater", "Final SH", "Steam side", 6, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
        Node("longitudinal-post-final-superheater-split", "Post-Final Split", "Process and safety", 7, 1, SankeyNodeKind.Process, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
        Node("longitudinal-header", "Header", "Steam inventory", 8, 1, SankeyNodeKind.Storage, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
        Node("longitudinal-factory", "Factory", "Boundary output", 9, 1, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.SuperheatedSteam),
        Node("longitudinal-applied-heat", "Applied Heat", "Five contributions", 2, 0, SankeyNodeKind.Source, SankeyCircuit.Hot, 0, SankeySemanticStyle.InternalRecovery),
        Node("longitudinal-environment", "Environment", "Metal exchange", 2, 3, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.PhysicalLoss),
        Node("longitudinal-drum-metal", "Drum Metal", "Thermal node", 3, 3, SankeyNodeKind.Storage, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.DrumMetal),
        Node("longitudinal-drum-safety", "Drum PSV", "External output", 3, 3, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.PhysicalLoss),
        Node("longitudinal-superheater-safety", "Post-Final PSV", "External output", 7, 3, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.PhysicalLoss),
        Node("longitudinal-blowdown", "Blowdown", "Inventory output", 2, 4, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.PhysicalLoss),
        Node("longitudinal-storage", "Accumulation", "Inventory and header", 5, 4, SankeyNodeKind.Storage, SankeyCircuit.External, 0, SankeySemanticStyle.Storage),
        Node("longitudinal-drum-metal-storage", "Metal Accumulation", "Drum", 3, 4, SankeyNodeKind.Storage, SankeyCircuit.External, 0, SankeySemanticStyle.Storage),
        Node("longitudinal-balance", "Longitudinal Boundary", "Global accounting", 0, 4, SankeyNodeKind.Diagnostic, SankeyCircuit.External, 0, SankeySemanticStyle.Residual),
        Node("longitudinal-residual", "Global Residual", "No correction", 1, 4, SankeyNodeKind.Diagnostic, SankeyCircuit.External, 0, SankeySemanticStyle.Residual));
    /// <summary>
    /// Returns 32 nodes. Several titles appear twice, such as Economizer, Primary SH, Final SH and
    /// Evaporator 2: one copy is the gas-side node on lane 0 and the other is the steam- or
    /// water-side node on lane 1. Only the subtitle and the id tell them apart. Column 0 holds two
    /// stacked pairs, base and assist fuel on lane 0 and ambient air and electricity on lane 2.
    /// Within each pair, PreferredOrder values 0 and 1 set the sequence, and these are the only
    /// nonzero orders in the set.
    /// </summary>
    public static ImmutableArray<SankeyNode> CreateNodes(HeatRecoverySeriesOrder seriesOrder)
    {
        // Sets the gas-path column of the economizer. It is column 7 when the economizer comes
        // first in the series, and column 8 for any other series order.
        var fg = seriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater ? 7 : 8;
        // Mirrors fg, so the two heat-recovery exchangers always fill columns 7 and 8 between
        // Evaporator 2 in column 6 and the stack in column 9. For example,
        // EconomizerThenAirPreheater gives the economizer 7 and the air preheater 8, and any other
        // value swaps them.
        var ap = seriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater ? 8 : 7;
        // The furnace title holds an embedded newline, so its label spans two lines. The two
        // superheater metal nodes sit on lane 2 in columns 5 and 4, under the gas-side primary and
        // final superheaters in the same columns.
        return ImmutableArray.Create(
            Node("ambient-air", "Ambient air", "Sensible enthalpy", 0, 2, SankeyNodeKind.Source, SankeyCircuit.External, 0, SankeySemanticStyle.HotGas),
            Node("fan-electricity", "Electricity", "VTF + VTI", 0, 2, SankeyNodeKind.Source, SankeyCircuit.External, 1, SankeySemanticStyle.InternalRecovery),
            Node("fans", "Fans", "Shaft work and motor losses", 1, 2, SankeyNodeKind.Process, SankeyCircuit.External, 0, SankeySemanticStyle.InternalRecovery),
            Node("fuel-base", "Base Fuel", "Chemical power", 0, 0, SankeyNodeKind.Source, SankeyCircuit.Hot, 0, SankeySemanticStyle.FuelChemical),
            Node("fuel-assist", "Assist Fuel", "Chemical power", 0, 0, SankeyNodeKind.Source, SankeyCircuit.Hot, 1, SankeySemanticStyle.FuelChemical),
            Node("chemical-input", "Chemical Power", "Base + assist", 1, 0, SankeyNodeKind.Process, SankeyCircuit.Hot, 0, SankeySemanticStyle.FuelChemical),
            Node("combustion-release", "Chemical Release", "Combustion", 2, 0, SankeyNodeKind.Process, SankeyCircuit.Hot, 0, SankeySemanticStyle.HotGas),
            Node("furnace-zone-1", "Furnace\nEvaporator 1", "Zone 1", 3, 0, SankeyNodeKind.Process, SankeyCircuit.Hot, 0, SankeySemanticStyle.HotGas),
            Node("hot-final-superheater", "Final SH", "Gas side", 4, 0, SankeyNodeKind.HeatExchanger, SankeyCircuit.Hot, 0, SankeySemanticStyle.HotGas),
            Node("hot-primary-superheater", "Primary SH", "Gas side", 5, 0, SankeyNodeKind.HeatExchanger, SankeyCircuit.Hot, 0, SankeySemanticStyle.HotGas),
            Node("hot-evaporator-2", "Evaporator 2", "Convective zone", 6, 0, SankeyNodeKind.HeatExchanger, SankeyCircuit.Hot, 0, SankeySemanticStyle.HotGas),
            Node("hot-economizer", "Economizer", "Gas side", fg, 0, SankeyNodeKind.HeatExchanger, SankeyCircuit.Hot, 0, SankeySemanticStyle.InternalRecovery),
            Node("hot-air-preheater", "Air Preheater", "Gas side", ap, 0, SankeyNodeKind.HeatExchanger, SankeyCircuit.Hot, 0, SankeySemanticStyle.InternalRecovery),
            Node("stack-shell", "Stack", "Shell", 9, 0, SankeyNodeKind.Process, SankeyCircuit.Hot, 0, SankeySemanticStyle.HotGas),
            Node("stack-exhaust", "Exhaust Gas", "Boundary crossing", 10, 0, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.PhysicalLoss),
            Node("unreleased-chemical", "Unreleased Chemical", "Output", 2, 3, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.PhysicalLoss),
            Node("environment", "Environment", "Net exchange", 5, 3, SankeyNodeKind.Sink, SankeyCircuit.External, 0, SankeySemanticStyle.PhysicalLoss),
            Node("hot-storage", "Storage", "Hot side and recovery", 6, 3, SankeyNodeKind.Storage, SankeyCircuit.External, 0, SankeySemanticStyle.Storage),
            Node("recovery-feedback", "Recovery", "Water buffer; direct air return", 5, 2, SankeyNodeKind.Process, SankeyCircuit.Return, 0, SankeySemanticStyle.InternalRecovery),
            Node("feedwater", "Feedwater", "Input", 0, 1, SankeyNodeKind.Source, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.LiquidWater),
            Node("water-economizer", "Economizer", "Preheated water", 1, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.LiquidWater),
            Node("drum-evaporator-1", "Evaporator 1", "Drum and waterwalls", 2, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.WetSteam),
            Node("water-evaporator-2", "Evaporator 2", "Steam-water mixture", 3, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.WetSteam),
            Node("steam-separation", "Separation", "Drum and demister", 4, 1, SankeyNodeKind.Process, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.WetSteam),
            Node("steam-primary-superheater", "Primary SH", "Steam side", 5, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
            Node("spray-water", "Spray water", "Common pump branch", 7, 3, SankeyNodeKind.Source, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.LiquidWater),
            Node("steam-attemperator", "Interstage", "Equilibrium mixer", 6, 1, SankeyNodeKind.Process, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
            Node("steam-final-superheater", "Final SH", "Steam side", 7, 1, SankeyNodeKind.HeatExchanger, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
            Node("process-header", "Process Steam", "Factory header", 8, 1, SankeyNodeKind.Sink, SankeyCircuit.SteamWater, 0, SankeySemanticStyle.SuperheatedSteam),
            Node("primary-superheater-metal", "Primary SH Metal", "Thermal storage", 5, 2, SankeyNodeKind.Storage, SankeyCircuit.Hot, 0, SankeySemanticStyle.Storage),
            Node("final-superheater-metal", "Final SH Metal", "Thermal storage", 4, 2, SankeyNodeKind.Storage, SankeyCircuit.Hot, 0, SankeySemanticStyle.Storage),
            Node("energy-residual", "Residual", "Numerical diagnostics", 1, 3, SankeyNodeKind.Diagnostic, SankeyCircuit.External, 0, SankeySemanticStyle.Residual));
    }
    /// <summary>
    /// Maps positional arguments onto the init-only properties of SankeyNode. Column becomes
    /// LogicalColumn, lane becomes LogicalLane and order becomes PreferredOrder. Passing arguments
    /// in the wrong order can silently place a node in the wrong cell, because column, lane and
    /// order are all plain ints.
    /// </summary>
    private static SankeyNode Node(string id, string title, string subtitle, int column, int lane, SankeyNodeKind kind, SankeyCircuit circuit, int order, SankeySemanticStyle style) => new()
    { Id = id, Title = title, Subtitle = subtitle, LogicalColumn = column, LogicalLane = lane, Kind = kind, Circuit = circuit, PreferredOrder = order, Style = style };
}
