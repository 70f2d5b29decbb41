/*
 * Formats thermal-limit, energy, ratio and pressure values into label and tooltip text, and builds
 * the boiler mimic diagram from the active heat-recovery configuration. Most formatting helpers
 * are static and return "N/A", null or 0.0 when an input is non-finite or a denominator is too
 * small, so callers can show their results directly. ConfigureMimic picks one MimicConfigSuffix
 * from the economizer and air-preheater flags and the series order, then loads background, overlay
 * images, areas, flow arrows, labels and flames onto MimicCanvas in that order. LoadMimicLabels
 * fills _mimicLabelNormalBackColors, which SetMimicLabelAlarmVisual later reads to restore a label
 * once its alarm clears. Clicks on mimic areas open panels or send actuator commands, and the
 * oxygen-trim device toggles its control mode behind a pending flag that blocks repeat clicks
 * until the command finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sollania.Contracts.Zonal;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Thermal;
using Sollania.Engine;
using Sollania.Engine.Hosting;
using Sollania.Mcp;

namespace Sollania
{
    /// <summary>
    /// Main application form.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Shows "OK" in the normal text color when no clamp is active; otherwise shows the last
        /// active clamp as the summary and lists every active clamp in the tooltip, so the label
        /// and the tooltip's "final" line always describe the same clamp.
        /// </summary>
        private void SetZonalClampLabel(Label label, ImmutableArray<ThermalClamp> clamps)
        {
            // Inactive clamps are dropped before both the summary and the tooltip are built, so an
            // inactive trailing entry can never become the displayed limit.
            ImmutableArray<ThermalClamp> activeClamps = ImmutableArray.CreateRange(clamps.Where(clamp => clamp.IsActive));
            if (activeClamps.IsEmpty)
            {
                label.ForeColor = SystemColors.ControlText;
                label.Text = "OK";
                SetDynamicToolTip(label, "No active thermal limit.");
                return;
            }

            // The last active entry is the effective limit; FormatZonalClampTooltip labels the
            // same position "final".
            ThermalClamp finalClamp = activeClamps[activeClamps.Length - 1];
            label.ForeColor = Color.RoyalBlue;
            label.Text = FormatZonalClampSummary(finalClamp);
            SetDynamicToolTip(label, FormatZonalClampTooltip(activeClamps));
        }

        /// <summary>
        /// Example: AppliedValue 85, unit Kilowatts, reason AvailableEnergy gives "85 kW · energy".
        /// </summary>
        private static string FormatZonalClampSummary(ThermalClamp clamp) =>
            FormatZonalClampValue(clamp.AppliedValue, clamp.Unit) + " · " + FormatZonalClampReason(clamp.Reason);

        /// <summary>
        /// Builds one numbered line per clamp, joined with newlines; every entry but the last is
        /// worded "limited to" and the last "final". Example with two clamps: "1. Potential 120 kW
        /// → limited to 100 kW; energy" then "2. Potential 100 kW → final 85 kW; Tmax".
        /// </summary>
        private static string FormatZonalClampTooltip(ImmutableArray<ThermalClamp> clamps)
        {
            var lines = new List<string>(clamps.Length);
            for (int i = 0; i < clamps.Length; i++)
            {
                ThermalClamp clamp = clamps[i];
                string stage = i == clamps.Length - 1 ? "final" : "limited to";
                lines.Add(
                    $"{i + 1}. Potential {FormatZonalClampValue(clamp.RequestedValue, clamp.Unit)} " +
                    $"→ {stage} {FormatZonalClampValue(clamp.AppliedValue, clamp.Unit)}; " +
                    FormatZonalClampTooltipReason(clamp.Reason));
            }

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Fractions use the whole-percent format in the current culture, so 0.853 shows as 85
        /// percent; every other unit is rounded to a whole number with F0 and followed by its
        /// suffix, e.g. 12.6 Kelvin becomes "13 K".
        /// </summary>
        private static string FormatZonalClampValue(double value, ThermalQuantityUnit unit)
        {
            if (unit == ThermalQuantityUnit.Fraction)
                return $"{value:P0}";

            // Any unit not listed falls to the empty suffix, and the value is then printed bare.
            string suffix = unit switch
            {
                ThermalQuantityUnit.Kilograms => "kg",
                ThermalQuantityUnit.KilogramsPerSecond => "kg/s",
                ThermalQuantityUnit.Kilojoules => "kJ",
                ThermalQuantityUnit.Kilowatts => "kW",
                ThermalQuantityUnit.Kelvin => "K",
                ThermalQuantityUnit.KilopascalsAbsolute => "kPa(a)",
                ThermalQuantityUnit.BarAbsolute => "bar(a)",
                ThermalQuantityUnit.BarGauge => "bar(g)",
                ThermalQuantityUnit.KilojoulesPerKilogram => "kJ/kg",
                ThermalQuantityUnit.KilojoulesPerKelvin => "kJ/K",
                ThermalQuantityUnit.KilowattsPerKelvin => "kW/K",
                ThermalQuantityUnit.Count => "count",
                ThermalQuantityUnit.Seconds => "s",
                ThermalQuantityUnit.CubicMetres => "m³",
                ThermalQuantityUnit.Ratio => "ratio",
                ThermalQuantityUnit.KelvinDifference => "ΔK",
                ThermalQuantityUnit.SquareMetres => "m²",
                ThermalQuantityUnit.Millimetres => "mm",
                _ => string.Empty
            };

            // F0 drops all decimals, so 0.4 kg/s prints as "0 kg/s"; only the Fraction branch
            // above keeps sub-unit resolution.
            return string.IsNullOrEmpty(suffix) ? $"{value:F0}" : $"{value:F0} {suffix}";
        }

        /// <summary>
        /// The reason is a set of bit flags. Each flag that is set adds its short text in the fixed
        /// order below, joined with '/', e.g. AvailableEnergy with MaximumPressure gives
        /// "energy/Pmax". When no listed flag is set, including a zero reason, the result is
        /// "limit".
        /// </summary>
        private static string FormatZonalClampReason(ThermalClampReason reason)
        {
            // The exact pair is tested before the flag checks; otherwise it would come out as
            // "Tmax/steam flow". The pair plus any further flag does not match here and uses the
            // joined form.
            if (reason == (ThermalClampReason.SteamFlowAvailability | ThermalClampReason.MaximumTemperature))
                return "steam capacity";

            // The capacity is only an initial size; the list grows if more than three flags are
            // set.
            var parts = new List<string>(3);
            Add(ThermalClampReason.AvailableEnergy, "energy");
            Add(ThermalClampReason.MinimumApproachTemperature, "ΔTmin");
            Add(ThermalClampReason.MaximumTemperature, "Tmax");
            Add(ThermalClampReason.MinimumTemperature, "Tmin");
            Add(ThermalClampReason.SteamFlowAvailability, "steam flow");
            Add(ThermalClampReason.WaterInventoryAvailability, "water");
            Add(ThermalClampReason.MinimumStackExitTemperature, "Tstack min");
            Add(ThermalClampReason.NumericalSafety, "numeric");
            Add(ThermalClampReason.IterationLimit, "iterations");
            Add(ThermalClampReason.SaturationSubcooling, "subcool");
            Add(ThermalClampReason.ColdSideFlowAvailability, "cold flow");
            Add(ThermalClampReason.MaximumPressure, "Pmax");
            Add(ThermalClampReason.MinimumWaterInventory, "water min");
            return parts.Count == 0 ? "limit" : string.Join('/', parts);

            // A flag counts when any of its bits overlap the reason, and each match is appended in
            // call order.
            void Add(ThermalClampReason flag, string text)
            {
                if ((reason & flag) != 0)
                    parts.Add(text);
            }
        }

        /// <summary>
        /// Tooltip wording for a reason: the steam-flow and maximum-temperature pair gets a longer
        /// phrase than in the summary, and all other reasons follow the rule below.
        /// </summary>
        private static string FormatZonalClampTooltipReason(ThermalClampReason reason)
        {
            if (reason == (ThermalClampReason.SteamFlowAvailability | ThermalClampReason.MaximumTemperature))
                return "steam-side capacity";

            // Only a reason that is exactly MinimumApproachTemperature gets the long wording. Combinations
            // use the short joined form from the summary.
            return reason switch
            {
                ThermalClampReason.MinimumApproachTemperature => "minimum approach",
                _ => FormatZonalClampReason(reason)
            };
        }

        /// <summary>
        /// Returns 0.0 for a null, NaN or infinite reading instead of propagating it; otherwise
        /// subtracts 273.15, so 300 K gives 26.85.
        /// </summary>
        private static double KelvinToCelsius(double? kelvin) =>
            kelvin is { } value && double.IsFinite(value) ? value - 273.15 : 0.0;

        /// <summary>
        /// In absolute mode the loss is shown in kJ/s and the chemical power is not consulted. In
        /// percent mode the loss is divided by the chemical power and clamped to 0–100, e.g. 150 kW
        /// of 1000 kW gives "15.0[%]", a negative loss gives "0.0[%]" and a loss above the chemical
        /// power gives "100.0[%]".
        /// </summary>
        private static string FormatBoilerEnergyLoss(double lossPowerKw, double chemicalPowerKw, bool showPercent)
        {
            if (!double.IsFinite(lossPowerKw))
                return "N/A";
            if (!showPercent)
                return $"{lossPowerKw:F1}[kJ/s]";
            // The chemical power is checked only in percent mode, where it is the divisor; zero or
            // negative power gives "N/A" instead of a division.
            if (!double.IsFinite(chemicalPowerKw) || chemicalPowerKw <= 0.0)
                return "N/A";

            double percent = Math.Clamp(100.0 * lossPowerKw / chemicalPowerKw, 0.0, 100.0);
            return double.IsFinite(percent) ? $"{percent:F1}[%]" : "N/A";
        }

        /// <summary>
        /// Any authority value other than the two listed throws, so a new enum member needs its own
        /// case here before it can be displayed.
        /// </summary>
        private static string FormatFactoryConsumer(Sollania.Contracts.Snapshots.EngineFactoryBoundaryAuthority authority) =>
            authority switch
            {
                Sollania.Contracts.Snapshots.EngineFactoryBoundaryAuthority.StandaloneConfigured => "Consumer: Local",
                Sollania.Contracts.Snapshots.EngineFactoryBoundaryAuthority.RemotePlant => "Consumer: Remote",
                _ => throw new ArgumentOutOfRangeException(nameof(authority))
            };

        /// <summary>
        /// Returns numerator over denominator as a one-decimal percent, but only when the
        /// denominator is at least the positive minimum reference, e.g. 30 kW over 200 kW with a 10
        /// kW minimum gives 15.0 percent, while a 5 kW denominator gives "N/A". A numerator larger
        /// than the denominator is not clamped and shows above 100 percent.
        /// </summary>
        private static string FormatHeatRecoveryFraction(
            double numeratorPowerKw,
            double denominatorPowerKw,
            double minimumReferencePowerKw)
        {
            if (!double.IsFinite(numeratorPowerKw) ||
                !double.IsFinite(denominatorPowerKw) ||
                !double.IsFinite(minimumReferencePowerKw) ||
                minimumReferencePowerKw <= 0.0 ||
                denominatorPowerKw < minimumReferencePowerKw)
            {
                return "N/A";
            }

            double fraction = numeratorPowerKw / denominatorPowerKw;
            return double.IsFinite(fraction) ? fraction.ToString("P1") : "N/A";
        }
        /// <summary>
        /// Returns steam mass flow over total fuel mass flow, or null when steam flow is negative
        /// or non-finite or fuel flow is at or below 1e-9 kg/s. Zero steam flow is allowed and
        /// gives 0. Example: 2.0 kg/s steam over 0.15 kg/s fuel gives 13.33 after
        /// FormatSteamToFuelRatio.
        /// </summary>
        private static double? CalculateSteamToFuelRatio(
            double postSuperheaterProcessSteamMassFlowKgPerSecond,
            double totalFuelMassFlowKgPerSecond)
        {
            if (!double.IsFinite(postSuperheaterProcessSteamMassFlowKgPerSecond) ||
                postSuperheaterProcessSteamMassFlowKgPerSecond < 0.0 ||
                !double.IsFinite(totalFuelMassFlowKgPerSecond) ||
                totalFuelMassFlowKgPerSecond <= 1.0E-9)
            {
                return null;
            }

            double ratio = postSuperheaterProcessSteamMassFlowKgPerSecond / totalFuelMassFlowKgPerSecond;
            return double.IsFinite(ratio) ? ratio : null;
        }

        private static string FormatSteamToFuelRatio(double? ratio) =>
            ratio is { } value && double.IsFinite(value)
                ? value.ToString("F2")
                : "N/A";
        /// <summary>
        /// Finds the port by Id, taking the first match if Ids repeat, and shows "N/A" when the
        /// network or port is missing or the pressure is unavailable or non-finite. The format has
        /// separate sections for positive, negative and zero values, so 12.34 Pa shows as
        /// "+12.3[Pa(g)]".
        /// </summary>
        private static string FormatAirGasPressure(AirGasNetworkSnapshot? network, string portId)
        {
            AirGasPortSnapshot? measurement = network?.Ports.FirstOrDefault(p => p.Id == portId);
            if (measurement is null || !measurement.PressureAvailable || !double.IsFinite(measurement.StaticPressurePaGauge))
                return "N/A";
            // A value that rounds to 0.0 at one decimal is replaced with an exact zero, so values
            // such as -0.04 always take the zero section and print "0.0".
            double value = Math.Round(measurement.StaticPressurePaGauge, 1) == 0.0
                ? 0.0
                : measurement.StaticPressurePaGauge;
            return $"{value:+0.0;-0.0;0.0}[Pa(g)]";
        }

        /// <summary>
        /// Returns value over maximum, or 0.0 when either input is non-finite or the maximum is not
        /// positive. The result is not clamped, so 30 of 120 gives 0.25 but 150 of 120 gives 1.25.
        /// </summary>
        private static double SafeRatio(double value, double maximum)
        {
            if (!double.IsFinite(value) || !double.IsFinite(maximum) || maximum <= 0.0) return 0.0;
            double ratio = value / maximum;
            return double.IsFinite(ratio) ? ratio : 0.0;
        }

        private async Task InitializeMcpServerAsync()
        {
        }

        /// <summary>
        /// Clears the field before any await, so a second call made during shutdown finds null and
        /// returns at once. The host is stopped under a two-second token and disposed only after
        /// the stop completes. A cancelled stop therefore skips DisposeAsync, and any other
        /// exception is written to debug output and swallowed. ConfigureAwait(true) resumes on the
        /// UI thread.
        /// </summary>
        private async Task ShutdownSimulationServicesAsync()
        {
            SimulationEngineHost? engineHost = _simulationEngineHost;
            _simulationEngineHost = null;

            if (engineHost is null)
            {
                return;
            }

            using CancellationTokenSource engineTimeout = new(TimeSpan.FromSeconds(2));
            try
            {
                // The deadline token is passed only to StopHostAsync; DisposeAsync runs without
                // one.
                await engineHost.StopHostAsync(engineTimeout.Token).ConfigureAwait(true);
                await engineHost.DisposeAsync().ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // Shutdown deadline reached; process termination owns the final boundary.
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(
                    $"[MainForm] Simulation Host shutdown failed: {ex.GetType().Name}: {ex.Message}");
            }
        }

        private async void McpServerBt_Click(object sender, EventArgs e)
        {
            GuiSupportClass.DemoMessage();
        }

        private void MimicAreasCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Shows or hides the canvas's area debug outlines to match the checkbox.
            this.MimicCanvas.ShowAreasDebug = MimicAreasCheck.Checked;
        }

        /// <summary>
        /// Does nothing when the canvas is null. Both recovery stages give _BoilerAcuo1 or
        /// _BoilerAcuo2 by series order, economizer only gives _BoilerAcuo3, air preheater only
        /// gives _BoilerAcuo4, and neither gives _BoilerAcuo5.
        /// </summary>
        private void ConfigureMimic()
        {
            if (this.MimicCanvas == null)
                return;

            ZonalHeatRecoveryConfiguration recoveryConfiguration = GetActiveZonalConfiguration().HeatRecovery;
            bool economizer = recoveryConfiguration.EconomizerEnabled;
            bool airPreheater = recoveryConfiguration.AirPreheaterEnabled;
            HeatRecoverySeriesOrder seriesOrder = recoveryConfiguration.SeriesOrder;

            MimicConfigSuffix mimicSuffix;

            if (economizer && airPreheater)
            {
                // Set before the switch so any series order not listed below keeps _BoilerAcuo1.
                mimicSuffix = MimicConfigSuffix._BoilerAcuo1;
                switch (seriesOrder)
                {
                    case HeatRecoverySeriesOrder.EconomizerThenAirPreheater:
                        mimicSuffix = MimicConfigSuffix._BoilerAcuo1;
                        break;
                    case HeatRecoverySeriesOrder.AirPreheaterThenEconomizer:
                        mimicSuffix = MimicConfigSuffix._BoilerAcuo2;
                        break;
                }
            }
            else if (economizer && !airPreheater)
            {
                mimicSuffix = MimicConfigSuffix._BoilerAcuo3;
            }
            else if (!economizer && airPreheater)
            {
                mimicSuffix = MimicConfigSuffix._BoilerAcuo4;
            }
            else
            {
                mimicSuffix = MimicConfigSuffix._BoilerAcuo5;
            }

            // Every loader except flow arrows uses the same suffix, so the background, images,
            // areas, labels and flames all match one layout. Overlay loading also re-syncs the
            // pump, attemperator and fan overlays from the current snapshot. The alarm-state flag
            // is set only after the labels are rebuilt, because reloaded labels start from their
            // configured color and blink.
            this.LoadMimicBackground(suffix: mimicSuffix);
            this.LoadMimicOverlayImages(suffix: mimicSuffix);
            this.LoadMimicAreas(suffix: mimicSuffix);
            this.LoadMimicFlowArrows();
            this.LoadMimicLabels(suffix: mimicSuffix);
            ResetMimicLabelAlarmVisualState();
            this.LoadMimicFlames(suffix: mimicSuffix);
        }

        /// <summary>
        /// Only sets the dirty flag; it neither changes labels nor redraws the canvas.
        /// </summary>
        private void ResetMimicLabelAlarmVisualState()
        {
            _mimicAlarmVisualStateDirty = true;
        }

        /// <summary>
        /// Returns false when the label is missing or already in the requested state, and true only
        /// when it changed Blink or BackColor. An active alarm makes the label blink on LightCoral,
        /// and clearing it restores the color registered by LoadMimicLabels. The canvas is not
        /// invalidated here; the return value tells the caller whether anything changed.
        /// </summary>
        private bool SetMimicLabelAlarmVisual(string labelId, bool active)
        {
            if (!this.MimicCanvas.TryGetLabel(labelId, out LabelSpec label) || label is null)
                return false;

            // Every label loaded through LoadMimicLabels registers its color, so a missing entry
            // means the label reached the canvas some other way, and this throws rather than guess
            // a color.
            if (!_mimicLabelNormalBackColors.TryGetValue(labelId, out Color normalBackColor))
                throw new InvalidOperationException($"Normal background color was not registered for mimic label '{labelId}'.");

            Color targetBackColor = active ? Color.LightCoral : normalBackColor;
            if (label.Blink == active && label.BackColor == targetBackColor)
                return false;

            label.Blink = active;
            label.BackColor = targetBackColor;
            return true;
        }


        /// <summary>
        /// Does nothing if the "PUMP_CONN" overlay is absent, and repaints the canvas only when its
        /// visibility actually changes.
        /// </summary>
        private void UpdateFeedwaterPumpConnectionOverlay(bool shouldBeVisible)
        {
            if (!this.MimicCanvas.TryGetOverlayImage("PUMP_CONN", out var image) || image is null)
                return;

            if (image.Visible == shouldBeVisible)
                return;

            image.Visible = shouldBeVisible;
            this.MimicCanvas.Invalidate();
        }

        private void UpdateRemotePlantOutletConnectionOverlay(EngineRemotePlantConnectionState connectionState)
        {
            // Only the Active state counts as connected; every other state hides the outlet
            // connection image.
            bool isConnected = connectionState == EngineRemotePlantConnectionState.Active;
            if (!this.MimicCanvas.TryGetOverlayImage("OUTLET_CONN", out var image) || image is null)
                return;
            if (image.Visible == isConnected)
                return;
            image.Visible = isConnected;
            this.MimicCanvas.Invalidate();
        }
        /// <summary>
        /// Any failure while composing the background is shown in a message box instead of
        /// propagating to ConfigureMimic, so the remaining loaders still run.
        /// </summary>
        private void LoadMimicBackground(MimicConfigSuffix suffix)
        {
            try
            {
                // Used as the fallback for any suffix not matched by the switch below.
                MimicBackgroundCompositionSpec bgConfig = MimicBackgroundConfig.Back_BoilerAcuo1;

                switch (suffix)
                {
                    case MimicConfigSuffix._BoilerAcuo1:
                        bgConfig = MimicBackgroundConfig.Back_BoilerAcuo1;
                        break;
                    case MimicConfigSuffix._BoilerAcuo2:
                        bgConfig = MimicBackgroundConfig.Back_BoilerAcuo2;
                        break;
                    case MimicConfigSuffix._BoilerAcuo3:
                        bgConfig = MimicBackgroundConfig.Back_BoilerAcuo3;
                        break;
                    case MimicConfigSuffix._BoilerAcuo4:
                        bgConfig = MimicBackgroundConfig.Back_BoilerAcuo4;
                        break;
                    case MimicConfigSuffix._BoilerAcuo5:
                        bgConfig = MimicBackgroundConfig.Back_BoilerAcuo5;
                        break;
                    case MimicConfigSuffix._BoilerHumo1:
                        bgConfig = MimicBackgroundConfig.Back_BoilerHumo1;
                        break;
                }

                this.MimicCanvas.LoadBackgroundComposition(bgConfig);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Error composing the mimic background: {ex.Message}", "Message");
            }
        }

        /// <summary>
        /// Clears every overlay, then adds each image on its own, so one failing image is reported
        /// and the rest still load; a null collection adds nothing. Newly added images carry their
        /// configured visibility, so the pump, attemperator and fan overlays are re-synced from the
        /// engine snapshot afterwards.
        /// </summary>
        private void LoadMimicOverlayImages(MimicConfigSuffix suffix)
        {
            try
            {
                MimicImageCollection collection = MimicImagesConfig.Images_BoilerAcuo1;

                switch (suffix)
                {
                    case MimicConfigSuffix._BoilerAcuo1:
                        collection = MimicImagesConfig.Images_BoilerAcuo1;
                        break;
                    case MimicConfigSuffix._BoilerAcuo2:
                        collection = MimicImagesConfig.Images_BoilerAcuo2;
                        break;
                    case MimicConfigSuffix._BoilerAcuo3:
                        collection = MimicImagesConfig.Images_BoilerAcuo3;
                        break;
                    case MimicConfigSuffix._BoilerAcuo4:
                        collection = MimicImagesConfig.Images_BoilerAcuo4;
                        break;
                    case MimicConfigSuffix._BoilerAcuo5:
                        collection = MimicImagesConfig.Images_BoilerAcuo5;
                        break;
                    case MimicConfigSuffix._BoilerHumo1:
                        collection = MimicImagesConfig.Images_BoilerHumo1;
                        break;
                }

                this.MimicCanvas.ClearOverlayImages();

                foreach (MimicImageSpec spec in collection?.Images ?? Array.Empty<MimicImageSpec>())
                {
                    try
                    {
                        this.MimicCanvas.SetOrAddOverlayImage(spec);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, $"Error loading overlay image '{spec.Id}': {ex.Message}", "Message");
                    }
                }

                // The pump connection is shown only when a feedwater pumping snapshot exists and
                // reports sufficient pressure; a missing snapshot hides it.
                UpdateFeedwaterPumpConnectionOverlay(GetEngineSnapshot().FeedwaterPumping?.PressureSufficient ?? false);
                UpdateAttemperatorOverlays(AttemperatorPresentation.FromSnapshot(GetEngineSnapshot(), false));
                UpdateAirDraftFanLeds(GetEngineSnapshot());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Error loading mimic overlay images: {ex.Message}", "Message");
            }
        }

        /// <summary>
        /// A null collection passes an empty array rather than null to the canvas; any failure is
        /// shown in a message box.
        /// </summary>
        private void LoadMimicAreas(MimicConfigSuffix suffix)
        {
            try
            {
                AreaCollection collection = MimicAreasConfig.Areas_BoilerAcuo1;

                switch (suffix)
                {
                    case MimicConfigSuffix._BoilerAcuo1:
                        collection = MimicAreasConfig.Areas_BoilerAcuo1;
                        break;
                    case MimicConfigSuffix._BoilerAcuo2:
                        collection = MimicAreasConfig.Areas_BoilerAcuo2;
                        break;
                    case MimicConfigSuffix._BoilerAcuo3:
                        collection = MimicAreasConfig.Areas_BoilerAcuo3;
                        break;
                    case MimicConfigSuffix._BoilerAcuo4:
                        collection = MimicAreasConfig.Areas_BoilerAcuo4;
                        break;
                    case MimicConfigSuffix._BoilerAcuo5:
                        collection = MimicAreasConfig.Areas_BoilerAcuo5;
                        break;
                    case MimicConfigSuffix._BoilerHumo1:
                        collection = MimicAreasConfig.Areas_BoilerHumo1;
                        break;
                }

                this.MimicCanvas.LoadAreas(collection?.Areas ?? Array.Empty<Area>());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Error loading mimic areas: {ex.Message}", "Message");
            }
        }

        /// <summary>
        /// The same arrows are used for every layout. A null or empty list returns before touching
        /// the canvas, leaving its flow settings and arrows as they were.
        /// </summary>
        private void LoadMimicFlowArrows()
        {
            try
            {
                FlowArrowSpec[]? flowArrows = MimicFlowArrowsConfig.FlowArrows;

                if (flowArrows is null || flowArrows.Length == 0)
                {
                    return;
                }

                // Coordinate space and render mode are set before the arrows are loaded, so the
                // canvas already knows how to read their coordinates when it receives them.
                this.MimicCanvas.FlowArrowsDefinedInImageSpace = true;
                this.MimicCanvas.FlowRendering = FlowRenderMode.Orthogonal;
                this.MimicCanvas.LoadFlowArrows(flowArrows);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Error loading mimic flow arrows: {ex.Message}", "Message");
            }
        }

        /// <summary>
        /// Clears the canvas labels and the normal-color map together so the map holds exactly the
        /// loaded labels. Each spec is copied into a new LabelSpec, so later alarm changes to Blink
        /// and BackColor on the canvas leave the configuration object unchanged.
        /// </summary>
        private void LoadMimicLabels(MimicConfigSuffix suffix)
        {
            try
            {
                LabelCollection collection = MimicLabelsConfig.Labels_BoilerAcuo1;

                switch (suffix)
                {
                    case MimicConfigSuffix._BoilerAcuo1:
                        collection = MimicLabelsConfig.Labels_BoilerAcuo1;
                        break;
                    case MimicConfigSuffix._BoilerAcuo2:
                        collection = MimicLabelsConfig.Labels_BoilerAcuo2;
                        break;
                    case MimicConfigSuffix._BoilerAcuo3:
                        collection = MimicLabelsConfig.Labels_BoilerAcuo3;
                        break;
                    case MimicConfigSuffix._BoilerAcuo4:
                        collection = MimicLabelsConfig.Labels_BoilerAcuo4;
                        break;
                    case MimicConfigSuffix._BoilerAcuo5:
                        collection = MimicLabelsConfig.Labels_BoilerAcuo5;
                        break;
                    case MimicConfigSuffix._BoilerHumo1:
                        collection = MimicLabelsConfig.Labels_BoilerHumo1;
                        break;
                }

                this.MimicCanvas.ClearLabels();
                _mimicLabelNormalBackColors.Clear();

                foreach (LabelSpec spec in collection?.Labels ?? Array.Empty<LabelSpec>())
                {
                    try
                    {
                        // The color is registered before the label is added, so an entry remains
                        // even if adding that label fails; a repeated Id overwrites the earlier
                        // color.
                        _mimicLabelNormalBackColors[spec.Id] = spec.BackColor;
                        var label = new LabelSpec
                        {
                            Id = spec.Id,
                            Location = spec.Location,
                            Text = spec.Text,
                            ForeColor = spec.ForeColor,
                            BackTransparent = spec.BackTransparent,
                            BackColor = spec.BackColor,
                            Blink = spec.Blink,
                            Visible = spec.Visible,
                            Font = spec.Font,
                            Alignment = spec.Alignment,
                            Padding = spec.Padding,
                            FixedWidth = spec.FixedWidth
                        };

                        this.MimicCanvas.SetOrAddLabel(label);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, $"Error loading label '{spec.Id}': {ex.Message}", "Message");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Error loading mimic labels: {ex.Message}", "Message");
            }
        }

        /// <summary>
        /// Every listed suffix receives the same flame values; any other suffix leaves the canvas
        /// flame properties as they were.
        /// </summary>
        private void LoadMimicFlames(MimicConfigSuffix suffix)
        {
            switch (suffix)
            {
                case MimicConfigSuffix._BoilerAcuo1:
                case MimicConfigSuffix._BoilerAcuo2:
                case MimicConfigSuffix._BoilerAcuo3:
                case MimicConfigSuffix._BoilerAcuo4:
                case MimicConfigSuffix._BoilerAcuo5:
                    this.MimicCanvas.Bag_FlamePositionX = 403.0;
                    this.MimicCanvas.Bag_FlamePositionY = 670.0;
                    this.MimicCanvas.Bag_FlameBaseAspect = 0.90;
                    this.MimicCanvas.Bag_FlameTiltAngleDeg = -5.0;
                    this.MimicCanvas.Bag_FlameMaxHeight = 120.0;

                    this.MimicCanvas.Gas_FlamePositionX = 316.0;
                    this.MimicCanvas.Gas_FlamePositionY = 468.0;
                    this.MimicCanvas.Gas_FlameBaseAspect = 0.34;
                    this.MimicCanvas.Gas_FlameTiltAngleDeg = 86.0;
                    this.MimicCanvas.Gas_FlameMaxHeight = 170.0;
                    break;

                case MimicConfigSuffix._BoilerHumo1:
                    this.MimicCanvas.Bag_FlamePositionX = 403.0;
                    this.MimicCanvas.Bag_FlamePositionY = 670.0;
                    this.MimicCanvas.Bag_FlameBaseAspect = 0.90;
                    this.MimicCanvas.Bag_FlameTiltAngleDeg = -5.0;
                    this.MimicCanvas.Bag_FlameMaxHeight = 120.0;

                    this.MimicCanvas.Gas_FlamePositionX = 316.0;
                    this.MimicCanvas.Gas_FlamePositionY = 468.0;
                    this.MimicCanvas.Gas_FlameBaseAspect = 0.34;
                    this.MimicCanvas.Gas_FlameTiltAngleDeg = 86.0;
                    this.MimicCanvas.Gas_FlameMaxHeight = 170.0;
                    break;
            }
        }

        /// <summary>
        /// Adds a new handler on each call, so calling it twice would run every area action twice
        /// per click.
        /// </summary>
        private void LoadAreaClicked()
        {
            // The handler is an async lambda, so an exception from an awaited command surfaces on
            // the UI thread just as it would from an async void event handler.
            this.MimicCanvas.AreaClicked += async (s, e) =>
            {
                switch (e.AreaId)
                {
                    case "FLAME":
                        _panelManager.SetPanelVisibility("CombustionPanel", true);
                        break;

                    case "WALLS":
                        _panelManager.SetPanelVisibility("PowerPanel", true);
                        break;

                    case "EVAPORATOR":
                        _panelManager.SetPanelVisibility("ProductionPanel", true);
                        break;

                    case "ECONOMIZER":
                        _panelManager.SetPanelVisibility("EconomizerPanel", true);
                        break;

                    case "AIREPREHEATER":
                        _panelManager.SetPanelVisibility("AirPreheaterPanel", true);
                        break;

                    case "STACK":
                        _panelManager.SetPanelVisibility("HeatRecoveryPanel", true);
                        break;

                    case "DEMISTER":
                        _panelManager.SetPanelVisibility("QualityPanel", true);
                        break;

                    case "PLANT":
                        _panelManager.SetPanelVisibility("ConsumptionPanel", true);
                        break;

                    case "PURGE_VALVE":
                        _panelManager.SetPanelVisibility("WaterPurgeValvePanel", true);
                        break;

                    case "FEEDWATER_VALVE":
                        _panelManager.SetPanelVisibility("WaterFeedValvePanel", true);
                        break;

                    case "ATTEMPERATOR":
                        _panelManager.SetPanelVisibility("AttemperatorPanel", true);
                        // Refreshed right away so the panel opens with current values rather than
                        // waiting for the next update.
                        RefreshAttemperatorLabels(GetEngineSnapshot());
                        break;

                    case "BURNER":
                        _panelManager.SetPanelVisibility("ThermalDutiesPanel", true);
                        break;

                    case "PURGE":
                        _panelManager.SetPanelVisibility("TdsPanel", true);
                        break;

                    case "LOGO":

                        // The logo click is ignored unless the panel manager has ShowLogo set.
                        if (!_panelManager.ShowLogo)
                        {
                            break;
                        }

                        var aboutForm = new AboutForm();
                        aboutForm.ShowDialog(this);
                        break;

                    case "SAFETYVALVE1":
                        // Toggles the override from the snapshot read at click time: an open
                        // request sends 0.0, otherwise 1.0.
                        bool requested = GetEngineSnapshot().Actuators.SafetyValveOpenRequested;
                        await ExecuteUiCommandAsync(
                            new SetActuatorCommand(EngineActuatorId.SafetyValveOverride, requested ? 0.0 : 1.0))
                            .ConfigureAwait(true);
                        break;

                    case "SAFETYVALVE2":
                        bool superheaterRequested = GetEngineSnapshot().Actuators.SuperheaterSafetyValveOpenRequested;
                        await ExecuteUiCommandAsync(
                            new SetActuatorCommand(
                                EngineActuatorId.SuperheaterSafetyValveOverride,
                                superheaterRequested ? 0.0 : 1.0))
                            .ConfigureAwait(true);
                        break;
                }
            };
        }

        /// <summary>
        /// The lifecycle must be Ready, Running or Paused and automatic air-gas control must be on;
        /// the &amp;&amp; sits outside the or-pattern, so it applies to all three states.
        /// </summary>
        private static bool CanChangeOxygenTrim(EngineSnapshot snapshot) =>
            snapshot.Lifecycle is EngineLifecycleState.Ready or EngineLifecycleState.Running or EngineLifecycleState.Paused
                && snapshot.ControlModes.AirGasAutomaticEnabled;

        /// <summary>
        /// Does nothing once the form is disposed or cts is cancelled. The device stays disabled
        /// while a command is pending, and measured O₂ is shown only when material flow is
        /// available. Fractions are scaled by 100, so 0.0312 shows as "3.12 %", and Δλ is signed to
        /// three decimals.
        /// </summary>
        private void ProjectOxygenTrim(EngineSnapshot snapshot)
        {
            if (IsDisposed || cts.IsCancellationRequested) return;
            this.OxygenTrimDevice.IsOn = snapshot.ControlModes.OxygenTrimEnabled;
            this.OxygenTrimDevice.Enabled = CanChangeOxygenTrim(snapshot) && !_oxygenTrimCommandPending;
            this.OxygenTrimDevice.Cursor = this.OxygenTrimDevice.Enabled ? Cursors.Hand : Cursors.Default;
            var measurement = snapshot.ZonalPlant?.SteamPath.FlueGasMeasurement;
            string measured = measurement is not null && measurement.MaterialFlowAvailable
                ? $"{100.0 * measurement.MeasuredOxygenDryMoleFraction:F2} %"
                : "N/A (no material flow)";
            string target = measurement is not null ? $"{100.0 * measurement.OxygenSetpointFraction:F2} %" : "N/A";
            string lambda = measurement is not null ? $"{measurement.OxygenTrimOutput:+0.000;-0.000;0.000}" : "N/A";
            // A pending command takes priority over everything else, then missing automatic air
            // control, then the enabled flag itself.
            string status = _oxygenTrimCommandPending
                ? "Applying command."
                : !snapshot.ControlModes.AirGasAutomaticEnabled
                    ? "Disabled: requires automatic air control."
                    : snapshot.ControlModes.OxygenTrimEnabled ? "Enabled." : "Disabled.";
            string advance = snapshot.Lifecycle == EngineLifecycleState.Running
                ? "Analyzer measurement includes filter and delay."
                : "Readings are held; the controller advances only while Running.";
            SetDynamicToolTip(this.OxygenTrimDevice,
                $"O₂ trim: {status} The light indicates enablement, not O₂ at target.\n" +
                $"Measured O₂ (dry): {measured} · Target O₂ (dry): {target}\n" +
                $"Last calculated Δλ: {lambda} (dimensionless). {advance}");
        }

        /// <summary>
        /// Ignored while controls are being synchronized, while a command is pending, after
        /// disposal or cancellation, or when CanChangeOxygenTrim rejects the current state. The new
        /// value is the inverse of the snapshot's flag. Pending is set and projected before the
        /// await so the device is disabled during the command.
        /// </summary>
        private async void OxygenTrimDevice_DeviceClick(object sender, EventArgs e)
        {
            if (_synchronizingUiControls || _oxygenTrimCommandPending || IsDisposed || cts.IsCancellationRequested) return;
            var snapshot = GetEngineSnapshot();
            if (!CanChangeOxygenTrim(snapshot)) return;
            bool enabled = !snapshot.ControlModes.OxygenTrimEnabled;
            _oxygenTrimCommandPending = true;
            ProjectOxygenTrim(snapshot);
            try
            {
                await ExecuteUiCommandAsync(new SetControlModeCommand(
                    EngineControlModeId.OxygenTrim, enabled)).ConfigureAwait(true);
            }
            finally
            {
                // Runs even if the command throws, so the device never stays locked; it is
                // re-projected from a fresh snapshot to show the outcome.
                _oxygenTrimCommandPending = false;
                if (!IsDisposed && !cts.IsCancellationRequested) ProjectOxygenTrim(GetEngineSnapshot());
            }
        }
    }
}
