/*
 * Shows one engine snapshot as a read-only four-column grid of section, metric, value and unit for
 * a zonal boiler plant, and limits how often the grid is redrawn. UpdateSnapshot can be called
 * from any thread: it moves itself onto the UI thread, throttles refreshes to one per 200 ms, and
 * builds the full row list through CreateRows and its Add helpers. That list is then either
 * written cell by cell into the existing rows, or it replaces them. The in-place path is only
 * taken when every row's section and metric still match by position. So CreateRows must emit rows
 * in a stable order for the same plant layout. The throttle state and the deferred timer are
 * shared between UpdateSnapshot and ScheduleDeferredRefresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Collections.Immutable;

using System.Linq;
using System.Windows.Forms;
using Sollania.Contracts;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Mcp;

namespace Sollania;

/// <summary>Typed read-only diagnostic view of full zonal telemetry.</summary>
public class ZonalTelemetryForm : Form
{
    /// <summary>
    /// Shortest gap, in Environment.TickCount64 milliseconds, between two accepted grid refreshes;
    /// snapshots arriving sooner are deferred rather than dropped.
    /// </summary>
    private const long MinimumRefreshIntervalMilliseconds = 200L;

    /// <summary>
    /// Emits one row per descriptor in the two field tables. Each descriptor formats its own value
    /// from the parts of the snapshot it is given, using the current culture. Rows appear in table
    /// order, which keeps positional row reuse stable.
    /// </summary>
    private static void AddAttemperatorRows(
    List<TelemetryRow> rows,
    EngineSnapshot snapshot)
    {
    // Attemperator fields are formatted from the attemperator and feedwater pumping snapshots and
    // all share one fixed section name.
    foreach (var field in AttemperatorTelemetry.Fields)
    {
        rows.Add(new TelemetryRow(
            "Attemperator and main feedwater pump",
            field.Name,
            field.Format(
                snapshot.Attemperator,
                snapshot.FeedwaterPumping,
                CultureInfo.CurrentCulture),
            field.Unit));
    }

    // Water supply fields are formatted from the attemperator and sweetwater condenser snapshots
    // instead.
    foreach (var field in WaterSupplyTelemetry.Fields)
    {
        // The section is picked from the field name with an ordinal prefix test. For example,
        // "SweetwaterCondenser.Pressure" goes under "Sweetwater condenser", and any other name
        // goes under the attemperator water supply.
        var section =
            field.Name.StartsWith(
                "SweetwaterCondenser.",
                StringComparison.Ordinal)
                ? "Sweetwater condenser"
                : "Selected attemperator water supply";

        rows.Add(new TelemetryRow(
            section,
            field.Name,
            field.Format(
                snapshot.Attemperator,
                snapshot.SweetwaterCondenser,
                CultureInfo.CurrentCulture),
            field.Unit));
    }
    }

    /// <summary>
    /// Designer-created controls; they are assigned only in InitializeComponent, which the
    /// constructor runs before any update can touch them.
    /// </summary>
    private Panel HeaderPanel;
    private Label NumericalIdentityLabel;
    private Label SnapshotIdentityLabel;
    private DataGridView TelemetryGrid;
    private DataGridViewTextBoxColumn SectionColumn;
    private DataGridViewTextBoxColumn MetricColumn;
    private DataGridViewTextBoxColumn ValueColumn;
    private DataGridViewTextBoxColumn UnitColumn;

    /// <summary>
    /// Tick of the last accepted refresh. The long.MinValue start value is never used in the
    /// throttle subtraction, because that test first requires the grid to already hold rows.
    /// </summary>
    private long _lastRefreshTickMilliseconds = long.MinValue;
    /// <summary>
    /// Created lazily on the first deferred refresh and disposed in Dispose. It is a Windows Forms
    /// timer, so its Tick runs on the UI thread.
    /// </summary>
    private System.Windows.Forms.Timer? _deferredRefreshTimer;
    /// <summary>
    /// Holds only the most recent deferred refresh. Each new deferral overwrites it, so older
    /// pending snapshots are discarded rather than queued.
    /// </summary>
    private Action? _deferredRefresh;

    /// <summary>
    /// Designer component container; Dispose releases it together with the deferred timer.
    /// </summary>
    private IContainer components = null;

    /// <summary>Initializes the zonal telemetry form.</summary>
    public ZonalTelemetryForm()
    {
        // Builds all controls and columns; UpdateSnapshot relies on them existing.
        InitializeComponent();
    }

    /// <summary>Updates the zonal telemetry grid from one atomic engine snapshot.</summary>
    public void UpdateSnapshot(EngineSnapshot source, double atmosphericPressureBar = 1.01325d)
    {
        // Both argument checks run on the calling thread before any marshalling, so a missing
        // zonal snapshot throws to the caller instead of on the UI thread.
        ArgumentNullException.ThrowIfNull(source);
        var zonal = source.ZonalPlant ?? throw new ArgumentException("Zonal snapshot is required.", nameof(source));
        // When called from a worker thread, the same call is posted to the UI thread with the same
        // arguments and this call returns at once. Any exception thrown later surfaces on the UI
        // thread.
        if (InvokeRequired)
        {
            BeginInvoke(new Action<EngineSnapshot, double>(UpdateSnapshot), source, atmosphericPressureBar);
            return;
        }

        // TickCount64 is monotonic, so the elapsed difference below is never negative.
        var currentTickMilliseconds = Environment.TickCount64;
        // The throttle applies only once the grid has rows, so the first snapshot always fills it;
        // later snapshots arriving within 200 ms of the last accepted one are deferred, and only the
        // latest of them is shown when the interval ends.
        if (TelemetryGrid.Rows.Count > 0 && currentTickMilliseconds - _lastRefreshTickMilliseconds < MinimumRefreshIntervalMilliseconds)
        {
            // The delay is whatever remains of the 200 ms window. Example: last refresh at tick
            // 1000 and this snapshot at 1050 give 200 − 50 = 150 ms. Because the difference is
            // under 200, the int cast cannot overflow.
            ScheduleDeferredRefresh(() => UpdateSnapshot(source, atmosphericPressureBar), (int)(MinimumRefreshIntervalMilliseconds - (currentTickMilliseconds - _lastRefreshTickMilliseconds)));
            return;
        }

        // An accepted refresh cancels any pending deferred one, so an older queued snapshot cannot
        // overwrite this newer one when the timer fires.
        _deferredRefreshTimer?.Stop();

        _lastRefreshTickMilliseconds = currentTickMilliseconds;
        // The header labels are rewritten on every accepted refresh, independent of whether the
        // grid rows are reused or rebuilt.
        SnapshotIdentityLabel.Text =
            $"Snapshot {source.SnapshotSequence}  ·  " +
            $"config rev. {source.ConfigurationRevision}  ·  actuator rev. {source.ActuatorRevision}  ·  t = {source.SimulationTimeSeconds:F2} s";
        NumericalIdentityLabel.Text =
            $"Step {source.StepIndex}  ·  Δt = {zonal.MacroStepSeconds:F3} s  ·  " +
            $"substeps {zonal.TotalInternalSubstepCount}  ·  predictor/corrector {zonal.PredictorCorrectorIterationCount}";

        // All row values are formatted up front, then compared with the grid. The row set can
        // change between snapshots, for example with the number of fuels, air-gas components or
        // heat-recovery stages, or the feedwater source kind.
        var rows = CreateRows(source, atmosphericPressureBar);
        // In-place update is allowed only when the row count matches and every existing row has
        // the same section and metric at the same index. The first mismatch ends the check.
        bool canReuseRows = TelemetryGrid.Rows.Count == rows.Count;
        if (canReuseRows)
        {
            for (var index = 0; index < rows.Count; index++)
            {
                var row = TelemetryGrid.Rows[index];
                var value = rows[index];
                // The cells hold the strings first written by Rows.Add, so Equals compares string
                // contents.
                if (!Equals(row.Cells[0].Value, value.Section) || !Equals(row.Cells[1].Value, value.Metric))
                {
                    canReuseRows = false;
                    break;
                }
            }
        }

        // The layout changed, so all rows are cleared and re-added in the new order. SuspendLayout
        // limits relayout while the rows are rebuilt, and finally restores layout even if adding a
        // row throws.
        if (!canReuseRows)
        {
            TelemetryGrid.SuspendLayout();
            try
            {
                TelemetryGrid.Rows.Clear();
                foreach (var value in rows)
                {
                    TelemetryGrid.Rows.Add(value.Section, value.Metric, value.Value, value.Unit);
                }
            }
            finally
            {
                TelemetryGrid.ResumeLayout();
            }

            // A rebuild already wrote every value and unit, so the per-cell update below is
            // skipped.
            return;
        }

        // Same layout: only the value and unit columns can differ, and only the cells whose text
        // actually changed are written. The existing row objects, and so the current selection,
        // are kept.
        for (var index = 0; index < rows.Count; index++)
        {
            var row = TelemetryGrid.Rows[index];
            var value = rows[index];
            SetCellValueIfChanged(row.Cells[2], value.Value);
            SetCellValueIfChanged(row.Cells[3], value.Unit);
        }
    }

    /// <summary>
    /// Assigning a cell value raises the grid's value-changed handling and a repaint. Skipping
    /// equal values avoids that work for the many metrics that stay steady between snapshots.
    /// </summary>
    private static void SetCellValueIfChanged(DataGridViewCell cell, string value)
    {
        if (!Equals(cell.Value, value))
        {
            cell.Value = value;
        }
    }

    /// <summary>Creates telemetry rows.</summary>
    private static List<TelemetryRow> CreateRows(EngineSnapshot source, double atmosphericPressureBar)
    {
        var zonal = source.ZonalPlant;
        var combustion = zonal.Combustion;
        var furnace = zonal.FurnaceZone1;
        var convective = zonal.ConvectiveZone2;
        var steamWater = zonal.SteamWaterSystem;
        var rows = new List<TelemetryRow>();
        AddAirGasRows(rows, source);
        AddFeedwaterRows(rows, source);
        AddAttemperatorRows(rows, source);

        // One block of eleven rows per fuel, in the order the snapshot lists the fuels. Each block
        // goes in its own section named after the fuel id, so adding or removing a fuel changes
        // the row layout.
        foreach (var fuel in combustion.Fuels)
        {
            var section = $"Combustion.{fuel.FuelId}";
            Add(rows, section, $"{fuel.FuelId} mass flow", fuel.MassFlowKgPerSecond, "kg/s");
            Add(rows, section, $"{fuel.FuelId} chemical power", fuel.ChemicalPowerKw, "kW");
            Add(rows, section, $"{fuel.FuelId} released power", fuel.ReleasedPowerKw, "kW");
            Add(rows, section, $"{fuel.FuelId} unreleased power", fuel.UnreleasedPowerKw, "kW");
            Add(rows, section, $"{fuel.FuelId} nominal release efficiency", fuel.NominalReleaseEfficiencyFraction, "fraction");
            Add(rows, section, $"{fuel.FuelId} target release efficiency", fuel.TargetReleaseEfficiencyFraction, "fraction");
            Add(rows, section, $"{fuel.FuelId} dynamic release efficiency", fuel.DynamicReleaseEfficiencyFraction, "fraction");
            // Enum values are shown through ToString, so the grid displays the member name.
            AddText(rows, section, $"{fuel.FuelId} dominant release limit", fuel.DominantReleaseEfficiencyLimitingFactor.ToString());
            Add(rows, section, $"{fuel.FuelId} stoichiometric air", fuel.StoichiometricAirMassFlowKgPerSecond, "kg/s");
            Add(rows, section, $"{fuel.FuelId} actual air", fuel.ActualAirMassFlowKgPerSecond, "kg/s");
            AddNullable(rows, section, $"{fuel.FuelId} lambda", fuel.ExcessAirRatio, "-");
        }
        Add(rows, "Combustion", "Total chemical power", combustion.TotalChemicalPowerKw, "kW");
        Add(rows, "Combustion", "Total released power", combustion.TotalReleasedPowerKw, "kW");
        Add(rows, "Combustion", "Total unreleased power", combustion.TotalUnreleasedPowerKw, "kW");
        AddNullable(rows, "Combustion", "Total nominal release efficiency", combustion.TotalNominalReleaseEfficiencyFraction, "fraction");
        AddNullable(rows, "Combustion", "Total target release efficiency", combustion.TotalTargetReleaseEfficiencyFraction, "fraction");
        AddNullable(rows, "Combustion", "Total dynamic release efficiency", combustion.TotalDynamicReleaseEfficiencyFraction, "fraction");
        AddText(rows, "Combustion", "Dominant release-efficiency limit", combustion.TotalDominantReleaseEfficiencyLimitingFactor.ToString());
        // Temperature rows in this block stay in kelvin, unlike the zone and steam temperatures
        // further down, which are converted to °C.
        Add(rows, "Combustion", "Previous accepted effective source temperature used for thermal readiness", combustion.ConfirmedThermalReadinessTemperatureForReleaseEfficiencyKelvin, "K");
        Add(rows, "Combustion", "Combustion-air inlet temperature", combustion.CombustionAirInletTemperatureKelvin, "K");
        Add(rows, "Combustion", "Combustion-air temperature applied to source balance", combustion.CombustionAirTemperatureKelvin, "K");
        Add(rows, "Combustion", "Combustion-air Shomate sensible power", combustion.CombustionAirPreheatPowerKw, "kW");
        // The pairedValue argument puts two quantities in one cell. Example: actual 1.2 and
        // stoichiometric 1.0 kg/s show as "1.200 / 1.000".
        Add(rows, "Combustion", "Actual / stoichiometric air", combustion.ActualAirMassFlowKgPerSecond, "kg/s",
            $"{combustion.StoichiometricAirMassFlowKgPerSecond:F3}");
        AddNullable(rows, "Combustion", "Excess-air ratio", combustion.ExcessAirRatio, "-");
        AddNullable(rows, "Combustion", "Dry oxygen mole fraction", combustion.DryOxygenMoleFraction, "-");
        AddResidual(rows, "Combustion", "Source balance", combustion.SourceBalanceResidual);
        AddResidual(rows, "Combustion", "Effective source sensible balance", combustion.SensibleBalanceResidual);
        AddClamps(rows, "Combustion", combustion.Clamps);

        // The furnace zone rows follow the gas path: inlet, outlet, heat flows, node states, the
        // zone balance, residuals and clamps.
        AddGasBoundary(rows, "FurnaceZone", "Gas inlet", furnace.Common.GasIn);
        AddGasBoundary(rows, "FurnaceZone", "Gas outlet / to Zone 2", furnace.Common.GasOut);
        Add(rows, "FurnaceZone", "Waterwalls net radiation", furnace.WaterwallsRadiativeNetPowerFromGasKw, "kW");
        Add(rows, "FurnaceZone", "Waterwalls net convection", furnace.WaterwallsConvectiveNetPowerFromGasKw, "kW");
        Add(rows, "FurnaceZone", "Envelope net radiation", furnace.EnvelopeRadiativeNetPowerFromGasKw, "kW");
        Add(rows, "FurnaceZone", "Envelope net convection", furnace.EnvelopeConvectiveNetPowerFromGasKw, "kW");
        Add(rows, "FurnaceZone", "Waterwalls metal to water", furnace.WaterwallsMetalToWaterPowerKw, "kW");
        Add(rows, "FurnaceZone", "Waterwalls metal storage", furnace.WaterwallsMetalStorageRateKw, "kW");
        AddNode(rows, "FurnaceZone", "Envelope", furnace.EnvelopeNode);
        Add(rows, "FurnaceZone", "Envelope environment loss", furnace.EnvelopeEnvironmentLossPowerKw, "kW");
        Add(rows, "FurnaceZone", "Envelope environment heat gain", furnace.EnvelopeEnvironmentHeatGainPowerKw, "kW");
        Add(rows, "FurnaceZone", "Envelope net to environment", furnace.EnvelopeEnvironmentNetPowerKw, "kW");
        AddNode(rows, "FurnaceZone", "Waterwalls metal", furnace.WaterwallsMetalNode);
        Add(rows, "FurnaceZone", "Effective gas radiation temperature", furnace.NetRadiation.EffectiveGasRadiativeTemperatureKelvin, "K");
        AddBalance(rows, "FurnaceZone", furnace.Common.Balance);
        AddResidual(rows, "FurnaceZone", "Gas balance", furnace.GasBalanceResidual);
        AddResidual(rows, "FurnaceZone", "Waterwalls metal balance", furnace.WaterwallsMetalBalanceResidual);
        AddResidual(rows, "FurnaceZone", "Envelope balance", furnace.EnvelopeBalanceResidual);
        AddResidual(rows, "FurnaceZone", "External balance", furnace.ExternalBalanceResidual);
        AddClamps(rows, "FurnaceZone", furnace.Common.Clamps);

        // Gas boundaries are listed in flow order through the convective pass. They go from the
        // pass inlet, through the final and primary superheater banks, past evaporator 2, to the
        // outlet toward recovery.
        var train = convective.SuperheaterTrain;
        AddGasBoundary(rows, "ConvectivePass", "Gas inlet", convective.Common.GasIn);
        AddGasBoundary(rows, "SuperheaterTrain", "Train gas inlet / Final inlet", train.GasIn);
        AddGasBoundary(rows, "SuperheaterTrain", "Between banks / Primary inlet", train.GasBetweenBanks);
        AddGasBoundary(rows, "SuperheaterTrain", "Train gas outlet / after Primary", train.GasOut);
        AddGasBoundary(rows, "ConvectivePass", "After evaporator 2", convective.Evaporator2.GasOut);
        AddGasBoundary(rows, "ConvectivePass", "Gas outlet / to recovery", convective.Common.GasOut);
        // The primary bank is listed before the final bank even though gas reaches the final bank
        // first; each bank gets a full block under its own section.
        AddSuperheaterBank(rows, "SuperheaterTrain.Primary", train.PrimarySuperheater, train.PrimaryMetalNode);
        AddSuperheaterBank(rows, "SuperheaterTrain.Final", train.FinalSuperheater, train.FinalMetalNode);
        Add(rows, "SuperheaterTrain", "Total gas to metal", train.TotalGasToMetalPowerKw, "kW");
        Add(rows, "SuperheaterTrain", "Total metal to steam (duty)", train.TotalMetalToSteamPowerKw, "kW");
        Add(rows, "SuperheaterTrain", "Total metal storage", train.TotalMetalStorageRateKw, "kW");
        // F0 shows the iteration count as a whole number.
        Add(rows, "SuperheaterTrain", "Solver iterations", train.SolverIterationCount, "count", format: "F0");
        AddResidual(rows, "SuperheaterTrain", "Train balance", train.OverallBalanceResidual);
        AddResidual(rows, "SuperheaterTrain", "Solver coupling", train.CouplingResidual);
        // G17 shows the mass flow at full round-trip precision, so very small flows do not round
        // to zero at three decimals.
        Add(rows, "SuperheaterTrain", "Attemperator water", train.AttemperatorWaterMassFlowKgPerSecond, "kg/s", format: "G17");
        Add(rows, "SuperheaterTrain", "Attemperator water enthalpy", train.AttemperatorWaterEnthalpyFlowKw, "kW");
        Add(rows, "ConvectivePass", "Evaporator 2 convective power", convective.Evaporator2ConvectivePowerKw, "kW");
        Add(rows, "ConvectivePass", "Evaporator 2 gas to metal", convective.Evaporator2GasToMetalPowerKw, "kW");
        Add(rows, "ConvectivePass", "Evaporator 2 metal to water", convective.Evaporator2MetalToWaterPowerKw, "kW");
        AddNode(rows, "ConvectivePass", "Evaporator 2 metal", convective.Evaporator2MetalNode);
        AddResidual(rows, "ConvectivePass", "Evaporator 2 metal balance", convective.Evaporator2MetalBalanceResidual);
        // Evaporator 2 clamps get their own row here, and are also included in the combined
        // ConvectivePass clamp row further down.
        AddClamps(rows, "ConvectivePass", convective.Evaporator2.Clamps, "Evaporator 2 gas-metal clamps");
        // Observable temperatures are nullable; Celsius keeps null, and AddNullable then shows
        // N/A.
        AddNullable(rows, "SuperheaterTrain", "Train steam inlet temperature", Celsius(train.SteamIn.ObservableTemperatureKelvin), "°C");
        AddNullable(rows, "SuperheaterTrain", "Between-banks steam temperature", Celsius(train.SteamBetweenBanks.ObservableTemperatureKelvin), "°C");
        AddNullable(rows, "SuperheaterTrain", "Final steam outlet temperature", Celsius(train.SteamOut.ObservableTemperatureKelvin), "°C");
        AddNullable(rows, "SuperheaterTrain", "Final steam outlet quality", train.SteamOut.VaporQualityFraction, "-");

        AddNode(rows, "ConvectivePass", "Envelope", convective.Envelope.Node);
        Add(rows, "ConvectivePass", "Envelope environment loss", convective.Envelope.EnvironmentLossKw, "kW");
        Add(rows, "ConvectivePass", "Envelope environment heat gain", convective.Envelope.EnvironmentHeatGainKw, "kW");
        Add(rows, "ConvectivePass", "Envelope net to environment", convective.Envelope.EnvironmentNetPowerKw, "kW");
        Add(rows, "ConvectivePass", "Envelope reemission", convective.Envelope.ReemittedDownstreamPowerKw, "kW");
        AddBalance(rows, "ConvectivePass", convective.Common.Balance);
        // One summary row covers the clamps of the pass, the superheater train and evaporator 2
        // together.
        AddClamps(rows, "ConvectivePass", convective.Common.Clamps.Concat(train.Clamps).Concat(convective.Evaporator2.Clamps));

        Add(rows, "SteamWaterSystem", "Evaporator 1 power", steamWater.Evaporator1PowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Evaporator 2 power", steamWater.Evaporator2PowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Total evaporation power", steamWater.TotalEvaporationPowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Requested / applied evaporation", steamWater.RequestedEvaporationPowerKw, "kW",
            $"{steamWater.AppliedEvaporationPowerKw:F3}");
        Add(rows, "SteamWaterSystem", "Rejected evaporation", steamWater.RejectedEvaporationPowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Internal evaporation", steamWater.InternalEvaporationMassFlowKgPerSecond, "kg/s");
        Add(rows, "SteamWaterSystem", "Internal recondensation", steamWater.InternalRecondensationMassFlowKgPerSecond, "kg/s");
        Add(rows, "SteamWaterSystem", "Available drum withdrawal", steamWater.AvailableDrumWithdrawalMassFlowKgPerSecond, "kg/s");
        Add(rows, "SteamWaterSystem", "Total / liquid inventory", steamWater.TotalInventoryMassKg, "kg",
            $"{steamWater.LiquidInventoryMassKg:F3}");
        // Converts absolute kPa to gauge bar using the caller's atmospheric pressure. Example:
        // 1101.325 kPa / 100 = 11.01325 bar(a), minus the default 1.01325 gives 10.000 bar(g).
        Add(rows, "SteamWaterSystem", "Pressure", steamWater.PressureKpaAbsolute / 100.0d - atmosphericPressureBar, "bar(g)", format: "F3");
        Add(rows, "SteamWaterSystem", "Saturation temperature", Celsius(steamWater.TemperatureKelvin), "°C");
        Add(rows, "SteamWaterSystem", "Vapor quality", steamWater.VaporQualityFraction, "-");
        Add(rows, "SteamWaterSystem", "Stored energy", steamWater.StoredEnergyKj, "kJ");
        Add(rows, "SteamWaterSystem", "Energy accumulation rate", steamWater.EnergyAccumulationRateKw, "kW");
        AddNode(rows, "SteamWaterSystem", "Drum metal", steamWater.DrumMetalNode);
        Add(rows, "SteamWaterSystem", "Inventory to drum metal (signed)", steamWater.InventoryToDrumMetalPowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Drum metal to environment (signed)", steamWater.DrumMetalEnvironmentNetPowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Drum metal environment loss", steamWater.DrumMetalEnvironmentLossPowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Drum metal environment heat gain", steamWater.DrumMetalEnvironmentHeatGainPowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Drum wall cooling", steamWater.DrumWallCoolingPowerKw, "kW");
        Add(rows, "SteamWaterSystem", "Drum metal return", steamWater.DrumMetalReturnPowerKw, "kW");
        AddNullable(rows, "SteamWaterSystem", "Drum wall condensation equivalent", steamWater.DrumWallCondensationEquivalentMassFlowKgPerSecond, "kg/s");
        Add(rows, "SteamWaterSystem", "Mass residual", steamWater.MassResidualKgPerSecond, "kg/s", format: "G17");
        AddResidual(rows, "SteamWaterSystem", "Single evaporation application", steamWater.EvaporationApplicationResidual);
        AddResidual(rows, "SteamWaterSystem", "Energy balance", steamWater.EnergyResidual);
        AddResidual(rows, "SteamWaterSystem", "Drum metal balance", steamWater.DrumMetalBalanceResidual);
        AddResidual(rows, "SteamWaterSystem", "Inventory and drum metal balance",
            steamWater.CombinedEnergyResidual);

        // The steam path block covers separation, safety valves, process valve, header, drum level
        // and flue gas measurement, in that order.
        var steamPath = zonal.SteamPath;
        Add(rows, "SteamSeparation", "Demister velocity ratio", steamPath.Separation.VelocityRatio, "-");
        Add(rows, "SteamSeparation", "Liquid carryover", steamPath.Separation.CarryoverLiquidMassFlowKgPerSecond, "kg/s");
        Add(rows, "SteamSeparation", "Separated liquid return", steamPath.Separation.SeparatedLiquidReturnMassFlowKgPerSecond, "kg/s");
        AddNullable(rows, "SteamSeparation", "Post-demister quality", steamPath.Separation.PostDemisterVaporQualityFraction, "-");
        AddNullable(rows, "SuperheaterTrain", "Final superheater outlet", Celsius(steamPath.SuperheaterTrain.SteamOut.ObservableTemperatureKelvin), "°C");
        // Both halves are 0/1 flags. Requested is 1 when the manual override is active; effective
        // is "1" when the valve opening is above zero. Example: no override with a 0.3 opening
        // shows "0 / 1".
        Add(rows, "SteamOutletSystem.DrumSafetyValve", "Drum PSV requested / effective", steamPath.Safety.ManualOverrideActive ? 1.0d : 0.0d, "0/1",
            steamPath.Safety.EffectiveOpening > 0.0d ? "1" : "0", "F0");
        Add(rows, "SteamOutletSystem.DrumSafetyValve", "Drum PSV flow", steamPath.Safety.DeliveredMassFlowKgPerSecond, "kg/s");
        Add(rows, "SteamOutletSystem.DrumSafetyValve", "Drum PSV energy", steamPath.Safety.EnergyFlowKw, "kW");
        Add(rows, "SteamOutletSystem.SuperheaterSafetyValve", "Superheater PSV requested / effective", steamPath.SuperheaterSafety.ManualOverrideActive ? 1.0d : 0.0d, "0/1",
            steamPath.SuperheaterSafety.EffectiveOpening > 0.0d ? "1" : "0", "F0");
        Add(rows, "SteamOutletSystem.SuperheaterSafetyValve", "Superheater PSV flow", steamPath.SuperheaterSafety.DeliveredMassFlowKgPerSecond, "kg/s");
        Add(rows, "SteamOutletSystem.SuperheaterSafetyValve", "Superheater PSV energy", steamPath.SuperheaterSafety.EnergyFlowKw, "kW");
        // Requested opening is shown with F3 and effective opening with F4. Example: 0.5 and
        // 0.49876 show as "0.500 / 0.4988".
        Add(rows, "SteamOutletSystem.ProcessValve", "Process valve requested / effective", steamPath.Process.RequestedValveOpening, "-",
            $"{steamPath.Process.EffectiveValveOpening:F4}", "F3");
        Add(rows, "SteamOutletSystem.Header", "Header inlet flow", steamPath.Process.HeaderInletMassFlowKgPerSecond, "kg/s");
        // Header pressure stays absolute: kPa / 100 with no atmospheric offset, hence bar(a).
        Add(rows, "SteamOutletSystem.Header", "Header pressure", steamPath.Process.HeaderPressureKpaAbsolute / 100.0d, "bar(a)");
        Add(rows, "SteamOutletSystem.FactoryLine", "Factory flow", steamPath.Process.FactoryMassFlowKgPerSecond, "kg/s");
        Add(rows, "DrumLevelDynamics", "True / indicated drum level", steamPath.DrumLevel.TrueLevelMetres, "m",
            $"{steamPath.DrumLevel.IndicatedLevelMetres:F4}", "F3");
        // Dry mole fractions are scaled to percent. Example: raw 0.0352 and measured 0.0348 show
        // as "3.520 / 3.480".
        Add(rows, "FlueGasMeasurement", "Raw / measured O2 dry", steamPath.FlueGasMeasurement.RawOxygenDryMoleFraction * 100.0d, "%",
            $"{steamPath.FlueGasMeasurement.MeasuredOxygenDryMoleFraction * 100.0d:F3}");
        Add(rows, "FlueGasMeasurement", "Raw CO2 dry", steamPath.FlueGasMeasurement.RawCarbonDioxideDryMoleFraction * 100.0d, "%");
        Add(rows, "FlueGasMeasurement", "Oxygen trim", steamPath.FlueGasMeasurement.OxygenTrimOutput, "-");

        AddGasBoundary(rows, "HeatRecovery", "Gas inlet", zonal.HeatRecovery.GasIn);
        // Stages are emitted in the order given by OrderedStages, and each stage's rows are
        // prefixed with its stage id. Enabled is shown as 0 or 1 with F0.
        foreach (var stage in zonal.HeatRecovery.OrderedStages)
        {
            var prefix = stage.Thermal.StageId.ToString();
            Add(rows, "HeatRecovery", prefix + " enabled", stage.IsEnabled ? 1.0d : 0.0d, "0/1", format: "F0");
            Add(rows, "HeatRecovery", prefix + " recovered to cold side", stage.RecoveredToColdSidePowerKw, "kW");
            Add(rows, "HeatRecovery", prefix + " gas inlet", Celsius(stage.Thermal.GasIn.TemperatureKelvin), "°C");
            Add(rows, "HeatRecovery", prefix + " gas outlet", Celsius(stage.Thermal.GasOut.TemperatureKelvin), "°C");
            Add(rows, "HeatRecovery", prefix + " cold inlet", Celsius(stage.ColdSideInletTemperatureKelvin), "°C");
            Add(rows, "HeatRecovery", prefix + " cold outlet", Celsius(stage.ColdSideOutletTemperatureKelvin), "°C");
            AddNode(rows, "HeatRecovery", prefix + " line", stage.LineNode);
            AddResidual(rows, "HeatRecovery", prefix + " balance", stage.Thermal.Balance.Residual);
            // The stage id replaces the default "Clamps" label, so each stage's clamp row can be
            // told apart within the shared HeatRecovery section.
            AddClamps(rows, "HeatRecovery", stage.Thermal.Clamps, prefix);
        }
        AddGasBoundary(rows, "HeatRecovery", "Gas outlet", zonal.HeatRecovery.GasOut);
        Add(rows, "HeatRecovery", "Total recovered to cold sides", zonal.HeatRecovery.TotalRecoveredToColdSidePowerKw, "kW");
        // Feedback rows show what recovery sent into the feedwater and combustion-air buffers,
        // what was applied from them, and the energy each buffer holds.
        var feedback = zonal.HeatRecovery.Feedback;
        Add(rows, "HeatRecovery", "Recovered to feedwater buffer", feedback.RecoveredToFeedwaterPowerKw, "kW");
        Add(rows, "HeatRecovery", "Recovered to combustion-air buffer", feedback.RecoveredToCombustionAirPowerKw, "kW");
        Add(rows, "HeatRecovery", "Applied to feedwater", feedback.AppliedToFeedwaterPowerKw, "kW");
        Add(rows, "HeatRecovery", "Applied to combustion air", feedback.AppliedToCombustionAirPowerKw, "kW");
        Add(rows, "HeatRecovery", "Feedwater buffer energy", feedback.FeedwaterStoredEnergyKj, "kJ");
        Add(rows, "HeatRecovery", "Combustion-air buffer energy", feedback.CombustionAirStoredEnergyKj, "kJ");
        Add(rows, "HeatRecovery", "Feedback storage rate", feedback.StorageRateKw, "kW");
        AddResidual(rows, "HeatRecovery", "Feedback balance", feedback.BalanceResidual);
        AddResidual(rows, "HeatRecovery", "Train balance", zonal.HeatRecovery.Balance.Residual);
        AddClamps(rows, "HeatRecovery", zonal.HeatRecovery.Clamps, "Train");

        AddGasBoundary(rows, "Stack", "Gas inlet", zonal.Stack.ShellStage.GasIn);
        AddGasBoundary(rows, "Stack", "Gas outlet", zonal.Stack.ShellStage.GasOut);
        AddNode(rows, "Stack", "Shell", zonal.Stack.ShellNode);
        Add(rows, "Stack", "Shell environment loss", zonal.Stack.ShellEnvironmentLossKw, "kW");
        Add(rows, "Stack", "Shell storage rate", zonal.Stack.ShellStorageRateKw, "kW");
        Add(rows, "Stack", "Exhaust enthalpy flow", zonal.Stack.ExhaustEnthalpyFlowKw, "kW");
        AddResidual(rows, "Stack", "Boundary balance", zonal.Stack.BalanceResidual);
        AddClamps(rows, "Stack", zonal.Stack.ShellStage.Clamps);

        // The plant energy balance rows, split into energy input, heat to the steam-water side,
        // losses, stack exhaust and storage.
        var energy = zonal.EnergyBalance;
        var transfer = energy.SteamWaterHeatTransfer;
        Add(rows, "EnergyBalance", "Chemical input", energy.ChemicalInputPowerKw, "kW");
        Add(rows, "EnergyBalance", "Released chemical", energy.ReleasedChemicalPowerKw, "kW");
        Add(rows, "EnergyBalance", "Unreleased chemical", energy.UnreleasedChemicalPowerKw, "kW");
        Add(rows, "EnergyBalance.SteamWaterHeatTransfer", "Applied evaporation", transfer.AppliedEvaporationPowerKw, "kW");
        Add(rows, "EnergyBalance.SteamWaterHeatTransfer", "Superheater train metal to steam", transfer.SuperheaterTrainMetalToSteamPowerKw, "kW");
        Add(rows, "EnergyBalance.SteamWaterHeatTransfer", "Applied feedwater preheat", transfer.AppliedFeedwaterPreheatPowerKw, "kW");
        Add(rows, "EnergyBalance.SteamWaterHeatTransfer", "Gross heat to steam-water", transfer.TotalGrossHeatTransferPowerKw, "kW");
        Add(rows, "EnergyBalance", "Hot-side direct environment loss", energy.HotSideDirectEnvironmentLossPowerKw, "kW");
        Add(rows, "EnergyBalance", "Hot-side direct environment heat gain", energy.HotSideDirectEnvironmentHeatGainPowerKw, "kW");
        Add(rows, "EnergyBalance", "Hot-side direct environment net", energy.HotSideDirectEnvironmentNetPowerKw, "kW");
        Add(rows, "EnergyBalance", "Stack exhaust sensible power (298.15 K ref.)", energy.StackExhaustSensiblePowerKw, "kW");
        Add(rows, "EnergyBalance", "Hot-side and recovery storage rate", energy.HotSideAndRecoveryStorageRateKw, "kW");

        var directEfficiency = zonal.DirectBoilerEfficiency;
        AddNullable(rows, "DirectBoilerEfficiency", "Direct boiler efficiency incl. blowdown (LHV, 15 s)", directEfficiency.EfficiencyFraction, "fraction");
        Add(rows, "DirectBoilerEfficiency", "Direct-efficiency useful energy", directEfficiency.UsefulEnergyKj, "kJ", format: "G17");
        Add(rows, "DirectBoilerEfficiency", "Direct-efficiency chemical input", directEfficiency.ChemicalInputEnergyKj, "kJ", format: "G17");
        Add(rows, "DirectBoilerEfficiency", "Direct-efficiency effective window", directEfficiency.EffectiveWindowDurationSeconds, "s", format: "G17");
        // The availability flag is written directly as text, not through Add, since it is a state
        // and not a number.
        rows.Add(new TelemetryRow("DirectBoilerEfficiency", "Direct-efficiency state", directEfficiency.IsAvailable ? "Available" : "N/A", "-"));

        // Nullable fractions; each shows N/A when the snapshot has no value for it.
        var efficiencies = energy.Efficiencies;
        AddNullable(rows, "EnergyBalance.Efficiencies", "Combustion release efficiency", efficiencies.CombustionReleaseEfficiencyFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Released-heat utilization", efficiencies.ReleasedHeatToSteamWaterUtilizationFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Unreleased chemical fraction", efficiencies.UnreleasedChemicalFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Hot-side direct environment-loss fraction", efficiencies.HotSideDirectEnvironmentLossFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Hot-side direct environment-heat-gain fraction", efficiencies.HotSideDirectEnvironmentHeatGainFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Hot-side direct environment-net fraction", efficiencies.HotSideDirectEnvironmentNetFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Stack exhaust sensible fraction", efficiencies.StackExhaustSensibleFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Hot-side and recovery storage fraction", efficiencies.HotSideAndRecoveryStorageFraction, "fraction");
        AddNullable(rows, "EnergyBalance.Efficiencies", "Balance residual fraction", efficiencies.BalanceResidualFraction, "fraction");
        AddResidual(rows, "EnergyBalance", "Instantaneous balance", energy.InstantaneousResidual);
        // Energy totals use G17 so that small step residuals stay visible instead of rounding to
        // 0.000.
        Add(rows, "EnergyBalance", "Step residual energy", energy.StepResidualEnergyKj, "kJ", format: "G17");
        Add(rows, "EnergyBalance", "Accumulated residual energy", energy.AccumulatedResidualEnergyKj, "kJ", format: "G17");
        return rows;
    }

    /// <summary>
    /// Adds the air-gas network rows. When the network is absent, a single N/A availability row
    /// stands in for the whole block, which changes the row count and forces a rebuild when it
    /// appears.
    /// </summary>
    private static void AddAirGasRows(List<TelemetryRow> rows, EngineSnapshot source)
    {
        var air = source.ZonalPlant?.AirGasNetwork;
        if (air is null)
        {
            AddText(rows, "AirGas", "Availability", "N/A");
            return;
        }

        // Data status, retained or confirmed, and the converged flag are combined into one quality
        // text row.
        AddText(rows, "AirGas", "Quality",
            $"{air.DataStatus}; {(air.IsRetained ? "Retained" : "Confirmed")}; converged={air.Converged}");
        Add(rows, "AirGas", "Snapshot sequence", air.SnapshotSequence, "-");
        Add(rows, "AirGas", "Maximum pressure residual", air.MaximumPressureResidualPa, "Pa");
        // Each component is shown with its inlet and outlet port states. Ports are looked up by id
        // with Single, which throws when an id matches no port or more than one port. That
        // exception aborts the whole update.
        foreach (var component in air.Components)
        {
            var inlet = air.Ports.Single(p => p.Id == component.InletPortId);
            var outlet = air.Ports.Single(p => p.Id == component.OutletPortId);
            var prefix = "AirGas." + component.Id;
            Add(rows, prefix, "Inlet static pressure", inlet.StaticPressurePaGauge, "Pa(g)");
            Add(rows, prefix, "Outlet static pressure", outlet.StaticPressurePaGauge, "Pa(g)");
            // The differential convention text is appended to the metric name, so the row name
            // itself records the sign convention.
            Add(rows, prefix, "Static differential " + component.DifferentialConvention, component.StaticDifferentialPa, "Pa");
            Add(rows, prefix, "Total differential " + component.DifferentialConvention, component.TotalDifferentialPa, "Pa");
            Add(rows, prefix, "Effective mass flow", component.MassFlowKgPerSecond, "kg/s");
            AddNullable(rows, prefix, "Inlet material temperature", inlet.TemperatureKelvin, "K");
            AddNullable(rows, prefix, "Outlet material temperature", outlet.TemperatureKelvin, "K");
        }

        // The null-forgiving operator is sound here, because the network was read from ZonalPlant
        // above and was found to be non-null.
        var measurement = source.ZonalPlant!.SteamPath.FlueGasMeasurement;
        Add(rows, "AirGas.Measurement", "ST-TOP static pressure", measurement.ActualPressureKpaAbsolute, "kPa(a)");
    }

    /// <summary>
    /// Three rows per gas stream: temperature in °C, mass flow and enthalpy flow. The temperature
    /// is nullable and shows N/A when missing.
    /// </summary>
    private static void AddGasBoundary(List<TelemetryRow> rows, string section, string name, HotGasStreamSnapshot gas)
    {
        AddNullable(rows, section, name + " temperature", Celsius(gas.ObservableTemperatureKelvin), "°C");
        Add(rows, section, name + " mass flow", gas.MassFlowKgPerSecond, "kg/s");
        Add(rows, section, name + " enthalpy flow", gas.EnthalpyFlowKw, "kW");
    }

    /// <summary>
    /// Three rows per thermal node: temperature in °C, stored energy and storage rate.
    /// </summary>
    private static void AddNode(List<TelemetryRow> rows, string section, string name, ThermalNodeSnapshot node)
    {
        Add(rows, section, name + " temperature", Celsius(node.TemperatureKelvin), "°C");
        Add(rows, section, name + " stored energy", node.StoredEnergyKj, "kJ");
        Add(rows, section, name + " storage rate", node.StorageRateKw, "kW");
    }

    /// <summary>
    /// Full block for one superheater bank: gas and steam boundaries, heat flows, its metal node,
    /// the three residuals, and a clamp row labelled "Clamps".
    /// </summary>
    private static void AddSuperheaterBank(List<TelemetryRow> rows, string section, SuperheaterBankSnapshot bank, ThermalNodeSnapshot metalNode)
    {
        AddGasBoundary(rows, section, "Gas inlet", bank.Thermal.GasIn);
        AddGasBoundary(rows, section, "Gas outlet", bank.Thermal.GasOut);
        AddNullable(rows, section, "Steam inlet temperature", Celsius(bank.SteamIn.ObservableTemperatureKelvin), "°C");
        AddNullable(rows, section, "Steam outlet temperature", Celsius(bank.SteamOut.ObservableTemperatureKelvin), "°C");
        AddNullable(rows, section, "Steam outlet quality", bank.SteamOut.VaporQualityFraction, "-");
        Add(rows, section, "Gas to metal", bank.GasToMetalPowerKw, "kW");
        Add(rows, section, "Metal to steam", bank.MetalToSteamPowerKw, "kW");
        Add(rows, section, "Metal storage", bank.MetalStorageRateKw, "kW");
        Add(rows, section, "Latent heating", bank.LatentHeatingPowerKw, "kW");
        Add(rows, section, "Sensible superheating", bank.SensibleSuperheatingPowerKw, "kW");
        AddNode(rows, section, "Metal", metalNode);
        AddResidual(rows, section, "Gas balance", bank.GasBalanceResidual);
        AddResidual(rows, section, "Steam balance", bank.SteamBalanceResidual);
        AddResidual(rows, section, "Metal balance", bank.MetalBalanceResidual);
        AddClamps(rows, section, bank.Thermal.Clamps);
    }

    /// <summary>
    /// Shows every term of a zone power balance followed by its residual, all in kW.
    /// </summary>
    private static void AddBalance(List<TelemetryRow> rows, string section, ThermalPowerBalance balance)
    {
        Add(rows, section, "Balance input", balance.InputPowerKw, "kW");
        Add(rows, section, "Balance useful", balance.UsefulHeatToSteamKw, "kW");
        Add(rows, section, "Balance environment loss", balance.EnvironmentLossKw, "kW");
        Add(rows, section, "Balance environment heat gain", balance.EnvironmentHeatGainKw, "kW");
        Add(rows, section, "Balance environment net", balance.EnvironmentNetPowerKw, "kW");
        Add(rows, section, "Balance storage", balance.StorageRateKw, "kW");
        Add(rows, section, "Balance downstream", balance.DownstreamPowerKw, "kW");
        AddResidual(rows, section, "Balance residual", balance.Residual);
    }

    /// <summary>
    /// Residual rows put the absolute power at full G17 precision and the relative size at G6 in
    /// one cell. Example: "0.00012 (1.5E-08 rel.)".
    /// </summary>
    private static void AddResidual(List<TelemetryRow> rows, string section, string name, ThermalResidual residual) =>
        rows.Add(new TelemetryRow(section, name, $"{residual.PowerKw:G17} ({residual.Relative:G6} rel.)", "kW"));

    /// <summary>
    /// Adds one row that summarises all active clamps; inactive clamps are ignored.
    /// </summary>
    private static void AddClamps(
        List<TelemetryRow> rows,
        string section,
        IEnumerable<ThermalClamp> clamps,
        string prefix = "Clamps")
    {
        var activeClamps = clamps.Where(clamp => clamp.IsActive).ToArray();
        // With no active clamp the cell reads "OK" and the unit "-". Otherwise each active clamp
        // is described and joined with " | ". Example: two active clamps give "A: reason; req=…,
        // applied=…, limit=… | B: …".
        var text = activeClamps.Length == 0
            ? "OK"
            : string.Join(" | ", activeClamps.Select(
                clamp => $"{clamp.StageId}: {clamp.Reason}; req={clamp.RequestedValue:G6}, applied={clamp.AppliedValue:G6}, limit={clamp.LimitValue:G6}"));
        // The unit cell shows the first active clamp's unit only, even when later clamps use a
        // different unit.
        rows.Add(new TelemetryRow(section, prefix, text, activeClamps.Length == 0 ? "-" : activeClamps[0].Unit.ToString()));
    }

    /// <summary>
    /// Only null becomes N/A; any present value is printed with six decimals.
    /// </summary>
    private static void AddNullable(List<TelemetryRow> rows, string section, string metric, double? value, string unit) =>
        rows.Add(new TelemetryRow(section, metric, value is { } finite ? $"{finite:F6}" : "N/A", unit));

    private static void AddText(List<TelemetryRow> rows, string section, string metric, string value) =>
        rows.Add(new TelemetryRow(section, metric, value, "-"));

    /// <summary>
    /// Main numeric row writer. The format defaults to F3 and uses the current culture.
    /// </summary>
    private static void Add(
        List<TelemetryRow> rows,
        string section,
        string metric,
        double value,
        string unit,
        string pairedValue = "",
        string format = "F3")
    {
        // NaN and infinities show as N/A, so a derived value such as a flow divided by a zero step
        // length displays N/A rather than a symbol.
        var text = double.IsFinite(value) ? value.ToString(format) : "N/A";
        // The paired text is appended even when the main value is N/A, giving for example "N/A /
        // 12.000".
        if (!string.IsNullOrEmpty(pairedValue)) text = text + " / " + pairedValue;
        rows.Add(new TelemetryRow(section, metric, text, unit));
    }

    /// <summary>
    /// Kelvin to Celsius. Example: 300 K becomes 26.85 °C.
    /// </summary>
    private static double Celsius(double kelvin) => kelvin - 273.15d;

    /// <summary>
    /// The lifted subtraction keeps null as null, so a missing temperature stays missing.
    /// </summary>
    private static double? Celsius(double? kelvin) => kelvin - 273.15d;


    /// <summary>
    /// Keeps only the newest refresh and starts the timer if it is not already running. When the
    /// timer is running, its interval is left alone, so the newest snapshot is shown at the time
    /// set by the first deferral. Example: a deferral at 1050 arms a 150 ms wait, and a newer one
    /// at 1120 replaces the closure but still fires near 1200.
    /// </summary>
    private void ScheduleDeferredRefresh(Action refresh, int delayMilliseconds)
    {
        _deferredRefresh = refresh;
        if (_deferredRefreshTimer == null)
        {
            _deferredRefreshTimer = new System.Windows.Forms.Timer();
            // The handler is attached once, when the timer is created, so repeated deferrals do
            // not stack extra handlers.
            _deferredRefreshTimer.Tick += (s, e) =>
            {
                // Stopping first makes the timer one-shot. The invoked UpdateSnapshot then either
                // refreshes, or defers again if the tick came early.
                _deferredRefreshTimer.Stop();
                _deferredRefresh?.Invoke();
            };
        }
        if (!_deferredRefreshTimer.Enabled)
        {
            // Clamped to at least 1 ms, since a Windows Forms timer interval must be positive.
            _deferredRefreshTimer.Interval = Math.Max(1, delayMilliseconds);
            _deferredRefreshTimer.Start();
        }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // The deferred timer is not part of components, so it is disposed separately.
        if (disposing)
        {
            components?.Dispose();
            _deferredRefreshTimer?.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The grid is added before the header panel, so the header docks to the top
    /// and the grid fills the space below it. The section column is frozen, and the metric and
    /// value columns share the remaining width equally.
    /// </summary>
    private void InitializeComponent()
    {
        HeaderPanel = new Panel();
        NumericalIdentityLabel = new Label();
        SnapshotIdentityLabel = new Label();
        TelemetryGrid = new DataGridView();
        SectionColumn = new DataGridViewTextBoxColumn();
        MetricColumn = new DataGridViewTextBoxColumn();
        ValueColumn = new DataGridViewTextBoxColumn();
        UnitColumn = new DataGridViewTextBoxColumn();
        HeaderPanel.SuspendLayout();
        ((ISupportInitialize)TelemetryGrid).BeginInit();
        SuspendLayout();
        //
        // HeaderPanel
        //
        HeaderPanel.BackColor = Color.FromArgb(235, 235, 235);
        HeaderPanel.Controls.Add(NumericalIdentityLabel);
        HeaderPanel.Controls.Add(SnapshotIdentityLabel);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Location = new Point(0, 0);
        HeaderPanel.Name = "HeaderPanel";
        HeaderPanel.Size = new Size(1084, 62);
        HeaderPanel.TabIndex = 0;
        //
        // NumericalIdentityLabel
        //
        NumericalIdentityLabel.AutoSize = true;
        NumericalIdentityLabel.Location = new Point(12, 34);
        NumericalIdentityLabel.Name = "NumericalIdentityLabel";
        NumericalIdentityLabel.Size = new Size(29, 20);
        NumericalIdentityLabel.TabIndex = 1;
        NumericalIdentityLabel.Text = "----";
        //
        // SnapshotIdentityLabel
        //
        SnapshotIdentityLabel.AutoSize = true;
        SnapshotIdentityLabel.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        SnapshotIdentityLabel.Location = new Point(12, 9);
        SnapshotIdentityLabel.Name = "SnapshotIdentityLabel";
        SnapshotIdentityLabel.Size = new Size(33, 20);
        SnapshotIdentityLabel.TabIndex = 0;
        SnapshotIdentityLabel.Text = "----";
        //
        // TelemetryGrid
        //
        TelemetryGrid.AllowUserToAddRows = false;
        TelemetryGrid.AllowUserToDeleteRows = false;
        TelemetryGrid.AllowUserToOrderColumns = true;
        TelemetryGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
        TelemetryGrid.BackgroundColor = Color.White;
        TelemetryGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        TelemetryGrid.Columns.AddRange(new DataGridViewColumn[] { SectionColumn, MetricColumn, ValueColumn, UnitColumn });
        TelemetryGrid.Dock = DockStyle.Fill;
        TelemetryGrid.Location = new Point(0, 62);
        TelemetryGrid.MultiSelect = false;
        TelemetryGrid.Name = "TelemetryGrid";
        TelemetryGrid.ReadOnly = true;
        TelemetryGrid.RowTemplate.Height = 24;
        TelemetryGrid.RowHeadersVisible = false;
        TelemetryGrid.RowHeadersWidth = 51;
        TelemetryGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        TelemetryGrid.Size = new Size(1084, 659);
        TelemetryGrid.TabIndex = 1;
        //
        // SectionColumn
        //
        SectionColumn.Frozen = true;
        SectionColumn.HeaderText = "Section";
        SectionColumn.MinimumWidth = 240;
        SectionColumn.Name = "SectionColumn";
        SectionColumn.ReadOnly = true;
        SectionColumn.Width = 320;
        //
        // MetricColumn
        //
        MetricColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        MetricColumn.FillWeight = 45f;
        MetricColumn.HeaderText = "Metric / physical identity";
        MetricColumn.MinimumWidth = 240;
        MetricColumn.Name = "MetricColumn";
        MetricColumn.ReadOnly = true;
        //
        // ValueColumn
        //
        ValueColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        ValueColumn.FillWeight = 45f;
        ValueColumn.HeaderText = "Value";
        ValueColumn.MinimumWidth = 260;
        ValueColumn.Name = "ValueColumn";
        ValueColumn.ReadOnly = true;
        //
        // UnitColumn
        //
        UnitColumn.HeaderText = "Unit";
        UnitColumn.MinimumWidth = 100;
        UnitColumn.Name = "UnitColumn";
        UnitColumn.ReadOnly = true;
        UnitColumn.Width = 130;
        //
        // ZonalTelemetryForm
        //
        AutoScaleDimensions = new SizeF(8F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1084, 721);
        Controls.Add(TelemetryGrid);
        Controls.Add(HeaderPanel);
        MinimumSize = new Size(900, 600);
        Name = "ZonalTelemetryForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Zonal plant telemetry";
        HeaderPanel.ResumeLayout(false);
        HeaderPanel.PerformLayout();
        ((ISupportInitialize)TelemetryGrid).EndInit();
        ResumeLayout(false);
    }

    /// <summary>
    /// One grid row; the field order matches the four grid columns, and all values are already
    /// formatted text.
    /// </summary>
    private sealed record TelemetryRow(string Section, string Metric, string Value, string Unit);

    /// <summary>
    /// Adds the feedwater source and pumping rows. The source block is skipped entirely when there
    /// is no source. The pumping block is always emitted, with N/A for each value when the pump
    /// snapshot is null, so its row count does not depend on the pump being present.
    /// </summary>
    private static void AddFeedwaterRows(List<TelemetryRow> rows, EngineSnapshot snapshot)
    {
        var source = snapshot.FeedwaterSource;
        if (source is not null)
        {
            AddText(rows, "Feedwater source", "Active source", source.Kind.ToString());
            // Non-nullable temperatures are converted inline; the nullable ones below use the
            // lifted subtraction, so a missing value stays N/A.
            Add(rows, "Feedwater source", "Mixture temperature", source.MixtureTemperatureKelvin - 273.15d, "°C");
            Add(rows, "Feedwater source", "Mixture solids", source.MixtureSolidsPpm, "ppm");
            Add(rows, "Feedwater source", "Static supply pressure", source.SupplyPressureKpaAbsolute, "kPa(a)");
            AddNullable(rows, "Feedwater source", "Suction pressure", source.SuctionPressureKpaAbsolute, "kPa(a)");
            AddNullable(rows, "Feedwater source", "Economizer inlet temperature", source.EconomizerInletTemperatureKelvin - 273.15d, "°C");
            // The makeup and return rows exist only for locally configured sources, so switching
            // source kind changes the row count and forces a full grid rebuild.
            if (source.Kind == FeedwaterSourceKind.LocalConfigured)
            {
                AddNullable(rows, "Feedwater source", "Cold makeup temperature", source.MakeupTemperatureKelvin - 273.15d, "°C");
                AddNullable(rows, "Feedwater source", "Hot return temperature", source.ReturnTemperatureKelvin - 273.15d, "°C");
                AddNullable(rows, "Feedwater source", "Return mass fraction", source.ReturnMassFraction, "fraction");
                AddNullable(rows, "Feedwater source", "Makeup solids", source.MakeupSolidsPpm, "ppm");
                AddNullable(rows, "Feedwater source", "Return solids", source.ReturnSolidsPpm, "ppm");
                // Step mass divided by step length gives a flow rate. If the result is not finite,
                // Add shows N/A.
                Add(rows, "Feedwater source", "External return flow", source.LocalReturn.MassKg / source.StepSeconds, "kg/s");
                Add(rows, "Feedwater source", "External makeup flow", source.LocalMakeup.MassKg / source.StepSeconds, "kg/s");
            }
        }

        var pump = snapshot.FeedwaterPumping;
        // Status text and description come from the shared presentation helper, built from the
        // whole snapshot and not only from the pump snapshot.
        var presentation = FeedwaterPumpingPresentation.FromSnapshot(snapshot);
        AddText(rows, "Feedwater pumping", "Feedwater Status", presentation.StatusText);
        AddText(rows, "Feedwater pumping", "Status Detail", presentation.StatusDescription);
        // Nullable flags become Yes, No, or N/A when the pump or the flag is missing.
        AddText(rows, "Feedwater pumping", "Enabled Command", pump?.EnabledCommand is { } enabled ? enabled ? "Yes" : "No" : "N/A");
        AddText(rows, "Feedwater pumping", "Is Operational", pump?.IsOperational is { } operational ? operational ? "Yes" : "No" : "N/A");
        AddText(rows, "Feedwater pumping", "Pressure Sufficient", pump?.PressureSufficient is { } sufficient ? sufficient ? "Yes" : "No" : "N/A");
        AddText(rows, "Feedwater pumping", "Operating State", FeedwaterPumpingPresentation.DescribeState(pump?.OperatingState));
        AddPumpNumber(rows, "Normalized Speed", pump?.NormalizedSpeedFraction, "fraction");
        AddPumpNumber(rows, "Valve Opening Used", pump?.ValveOpeningUsedFraction, "fraction");
        AddPumpNumber(rows, "Source Temperature Used", pump?.SourceTemperatureUsedKelvin, "K");
        AddPumpNumber(rows, "Drum Pressure After", pump?.DrumPressureAfterKpaAbsolute, "kPa(a)");
        AddText(rows, "Feedwater pumping", "Provenance", pump?.Provenance ?? "N/A");
        AddText(rows, "Feedwater pumping", "Energy Reference", pump?.EnergyReference ?? "N/A");
        AddPumpNumber(rows, "Delivered Mass", pump?.DeliveredMassKg, "kg");
        AddPumpNumber(rows, "Hydraulic Energy", pump?.HydraulicEnergyKj, "kJ");
        AddPumpNumber(rows, "Shaft Energy", pump?.ShaftEnergyKj, "kJ");
        AddPumpNumber(rows, "Electrical Energy", pump?.ElectricalEnergyKj, "kJ");
        AddPumpNumber(rows, "Motor Loss Energy", pump?.MotorLossEnergyKj, "kJ");
        // Because of the null-conditional operator, a null pump makes Regime and both limit sets
        // null, and the describe helpers receive null.
        AddText(rows, "Feedwater pumping", "Regime", FeedwaterPumpingPresentation.DescribeState(pump?.Hydraulics.Regime));
        AddText(rows, "Feedwater pumping", "Common limits", FeedwaterPumpingPresentation.DescribeLimits(pump?.Hydraulics.CommonLimits));
        AddText(rows, "Feedwater pumping", "Feedwater limits", FeedwaterPumpingPresentation.DescribeLimits(pump?.Hydraulics.FeedwaterLimits));
        AddPumpNumber(rows, "Source Pressure", pump?.Hydraulics.SourcePressureKpaAbsolute, "kPa(a)");
        AddPumpNumber(rows, "Drum Pressure Used", pump?.Hydraulics.DrumPressureUsedKpaAbsolute, "kPa(a)");
        AddPumpNumber(rows, "Attempted Mass Flow", pump?.Hydraulics.AttemptedMassFlowKgPerSecond, "kg/s");
        AddPumpNumber(rows, "Attempted Suction Pressure", pump?.Hydraulics.AttemptedSuctionPressureKpaAbsolute, "kPa(a)");
        AddPumpNumber(rows, "Attempted Pump Differential Pressure", pump?.Hydraulics.AttemptedPumpDifferentialPressureKpa, "kPa");
        AddPumpNumber(rows, "Mass Flow", pump?.Hydraulics.MassFlowKgPerSecond, "kg/s");
        AddPumpNumber(rows, "Suction Pressure", pump?.Hydraulics.SuctionPressureKpaAbsolute, "kPa(a)");
        AddPumpNumber(rows, "Discharge Pressure", pump?.Hydraulics.DischargePressureKpaAbsolute, "kPa(a)");
        AddPumpNumber(rows, "Pump Differential Pressure", pump?.Hydraulics.PumpDifferentialPressureKpa, "kPa");
        AddPumpNumber(rows, "Pressure Margin", pump?.Hydraulics.PressureMarginKpa, "kPa");
        AddPumpNumber(rows, "Hydraulic Residual", pump?.Hydraulics.HydraulicResidualKpa, "kPa");
        AddPumpNumber(rows, "Held Boundary Differential", pump?.Hydraulics.HeldBoundaryDifferentialKpa, "kPa");
        AddPumpNumber(rows, "Source Specific Enthalpy", pump?.Hydraulics.SourceSpecificEnthalpyKjPerKg, "kJ/kg");
        AddPumpNumber(rows, "Suction Temperature", pump?.Hydraulics.SuctionTemperatureKelvin, "K");
        AddPumpNumber(rows, "Discharge Specific Enthalpy", pump?.Hydraulics.DischargeSpecificEnthalpyKjPerKg, "kJ/kg");
        AddPumpNumber(rows, "Delivery Specific Enthalpy", pump?.Hydraulics.DeliverySpecificEnthalpyKjPerKg, "kJ/kg");
        AddPumpNumber(rows, "Hydraulic Power", pump?.Hydraulics.HydraulicPowerKw, "kW");
        AddPumpNumber(rows, "Shaft Power", pump?.Hydraulics.ShaftPowerKw, "kW");
        AddPumpNumber(rows, "Electrical Power", pump?.Hydraulics.ElectricalPowerKw, "kW");
        AddPumpNumber(rows, "Motor Loss Power", pump?.Hydraulics.MotorLossPowerKw, "kW");
        AddPumpNumber(rows, "Elevation Power", pump?.Hydraulics.ElevationPowerKw, "kW");
        AddPumpNumber(rows, "Pump Energy Residual", pump?.Hydraulics.PumpEnergyResidualKw, "kW");
        AddPumpNumber(rows, "Circuit Energy Residual", pump?.Hydraulics.CircuitEnergyResidualKw, "kW");
        AddText(rows, "Feedwater pumping", "Is Within Domain", pump?.Hydraulics.IsWithinDomain is { } inDomain ? inDomain ? "Yes" : "No" : "N/A");
        AddText(rows, "Feedwater pumping", "Has Material Flow", pump?.Hydraulics.HasMaterialFlow is { } hasFlow ? hasFlow ? "Yes" : "No" : "N/A");
        AddPumpNumber(rows, "Electrical Energy Residual", pump?.Hydraulics.ElectricalEnergyResidualKw, "kW");
        AddPumpNumber(rows, "Mass Residual", pump?.Hydraulics.MassResidualKgPerSecond, "kg/s");
        AddPumpNumber(rows, "Suction pressure loss", pump?.Hydraulics.Losses.SuctionKpa, "kPa");
        AddPumpNumber(rows, "Discharge Line pressure loss", pump?.Hydraulics.Losses.DischargeLineKpa, "kPa");
        AddPumpNumber(rows, "Economizer pressure loss", pump?.Hydraulics.Losses.EconomizerKpa, "kPa");
        AddPumpNumber(rows, "Control Valve pressure loss", pump?.Hydraulics.Losses.ControlValveKpa, "kPa");
        AddPumpNumber(rows, "Check Valve pressure loss", pump?.Hydraulics.Losses.CheckValveKpa, "kPa");
        AddPumpNumber(rows, "Static Elevation pressure loss", pump?.Hydraulics.Losses.StaticElevationKpa, "kPa");
        // This residual comes from the zonal plant rather than the pump, but it is listed under
        // the pumping section; ZonalPlant was already checked as non-null by UpdateSnapshot.
        AddPumpNumber(
            rows,
            "Source-to-factory energy residual",
            snapshot.ZonalPlant!.SteamWaterLongitudinalEnergy.SourceToFactoryEnergyResidualKw,
            "kW");
        AddPumpNumber(rows, "Water Energy", pump?.WaterEnergyKj, "kJ");
        AddPumpNumber(rows, "Pump Dissipation Energy", pump?.PumpDissipationEnergyKj, "kJ");
        AddPumpNumber(rows, "Water Power", pump?.Hydraulics.WaterPowerKw, "kW");
        AddPumpNumber(rows, "Pump Dissipation Power", pump?.Hydraulics.PumpDissipationPowerKw, "kW");
        AddPumpNumber(rows, "Shaft Energy Residual", pump?.Hydraulics.ShaftEnergyResidualKw, "kW");
        AddText(rows, "Feedwater pumping", "Power model", pump?.PowerModel ?? "N/A");
    }

    /// <summary>
    /// Pump numbers use their own writer: a fixed section, N/A for null or non-finite values, and
    /// G17 so that the energy and residual values keep full round-trip precision.
    /// </summary>
    private static void AddPumpNumber(List<TelemetryRow> rows, string metric, double? value, string unit)
    {
        rows.Add(new TelemetryRow(
            "Feedwater pumping",
            metric,
            value is { } number && double.IsFinite(number) ? number.ToString("G17") : "N/A",
            unit));
    }

}
