/*
 * Places and captions the form's readout panels, gauges and alarm lamps, and wires each panel
 * header to the shared double-click handler.
 */
using System.ComponentModel;
using LicenseManager;
using Sollania.Engine;
using Sollania.Mcp;

namespace Sollania;

public partial class MainForm : Form {
    #region Private methods

    private void InitializeComponentPart4() {
        var resources = new ComponentResourceManager(typeof(MainForm));

        StackExhaustLossLabel.Margin = new Padding(3, 6, 3, 6);
        StackExhaustLossLabel.Name = "StackExhaustLossLabel";
        StackExhaustLossLabel.Size = new Size(33, SimIntervalMs);
        StackExhaustLossLabel.TabIndex = 8;
        StackExhaustLossLabel.Text = "----";

        BoilerEnergyLossesPanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        BoilerEnergyLossesPanelLabel.Dock = DockStyle.Top;
        BoilerEnergyLossesPanelLabel.Location = new Point(0, 0);
        BoilerEnergyLossesPanelLabel.Name = "BoilerEnergyLossesPanelLabel";
        BoilerEnergyLossesPanelLabel.Size = new Size(260, SimIntervalMs);
        BoilerEnergyLossesPanelLabel.TabIndex = 0;
        BoilerEnergyLossesPanelLabel.Text = "Energy Losses";
        BoilerEnergyLossesPanelLabel.TextAlign = ContentAlignment.MiddleCenter;
        BoilerEnergyLossesPanelLabel.DoubleClick += PanelLabel_DoubleClick;

        ThermalDutiesPanel.BackColor = Color.WhiteSmoke;
        ThermalDutiesPanel.Controls.Add(Evaporator2DutyLabel);
        ThermalDutiesPanel.Controls.Add(ThermalDutiesPanelLabel);
        ThermalDutiesPanel.Controls.Add(SuperheaterDutyLabel);
        ThermalDutiesPanel.Controls.Add(label62);
        ThermalDutiesPanel.Controls.Add(label22);
        ThermalDutiesPanel.Controls.Add(Evaporator1DutyLabel);
        ThermalDutiesPanel.Controls.Add(TotalWorkingFluidDutyLabel);
        ThermalDutiesPanel.Controls.Add(label40);
        ThermalDutiesPanel.Controls.Add(label33);
        ThermalDutiesPanel.Location = new Point(600, 690);
        ThermalDutiesPanel.Name = "ThermalDutiesPanel";
        ThermalDutiesPanel.Size = new Size(260, 145);
        ThermalDutiesPanel.TabIndex = 3;

        ThermalDutiesPanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        ThermalDutiesPanelLabel.Dock = DockStyle.Top;
        ThermalDutiesPanelLabel.Location = new Point(0, 0);
        ThermalDutiesPanelLabel.Name = "ThermalDutiesPanelLabel";
        ThermalDutiesPanelLabel.Size = new Size(260, SimIntervalMs);
        ThermalDutiesPanelLabel.TabIndex = 0;
        ThermalDutiesPanelLabel.Text = "Thermal Duties";
        ThermalDutiesPanelLabel.TextAlign = ContentAlignment.MiddleCenter;
        ThermalDutiesPanelLabel.DoubleClick += PanelLabel_DoubleClick;

        WaterLevelPanel.BackColor = Color.WhiteSmoke;
        WaterLevelPanel.Controls.Add(WaterLevelPanelLabel);
        WaterLevelPanel.Controls.Add(label8);
        WaterLevelPanel.Controls.Add(label26);
        WaterLevelPanel.Controls.Add(label15);
        WaterLevelPanel.Controls.Add(LiquidMassLabel);
        WaterLevelPanel.Controls.Add(TotalMassLabel);
        WaterLevelPanel.Controls.Add(WaterLevelTube);
        WaterLevelPanel.Controls.Add(WaterIndicLevelLabel);
        WaterLevelPanel.Controls.Add(WaterTrueLevelLabel);
        WaterLevelPanel.Controls.Add(label20);
        WaterLevelPanel.Location = new Point(30, 0);
        WaterLevelPanel.Name = "WaterLevelPanel";
        WaterLevelPanel.Size = new Size(125, 380);
        WaterLevelPanel.TabIndex = 10;

        WaterLevelPanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        WaterLevelPanelLabel.Dock = DockStyle.Top;
        WaterLevelPanelLabel.Location = new Point(0, 0);
        WaterLevelPanelLabel.Name = "WaterLevelPanelLabel";
        WaterLevelPanelLabel.Size = new Size(125, SimIntervalMs);
        WaterLevelPanelLabel.TabIndex = 0;
        WaterLevelPanelLabel.Text = "Water Level";
        WaterLevelPanelLabel.TextAlign = ContentAlignment.MiddleCenter;
        WaterLevelPanelLabel.DoubleClick += PanelLabel_DoubleClick;

        // ------------------------------------------------------------------
        // TransientPanel
        // ------------------------------------------------------------------
        TransientPanel.BackColor = Color.WhiteSmoke;
        TransientPanel.Controls.Add(label24);
        TransientPanel.Controls.Add(Evaporator2MetalStorageRateLabel);
        TransientPanel.Controls.Add(label30);
        TransientPanel.Controls.Add(StackShellStorageRateLabel);
        TransientPanel.Controls.Add(label74);
        TransientPanel.Controls.Add(SteamWaterInventoryStorageRateLabel);
        TransientPanel.Controls.Add(DrumMetalStorageCaptionLabel);
        TransientPanel.Controls.Add(DrumMetalStorageRateLabel);
        TransientPanel.Controls.Add(label29);
        TransientPanel.Controls.Add(Zone1WaterwallsMetalStorageRateLabel);
        TransientPanel.Controls.Add(label71);
        TransientPanel.Controls.Add(EconomizerLineStorageRateLabel);
        TransientPanel.Controls.Add(label56);
        TransientPanel.Controls.Add(AirPreheaterLineStorageRateLabel);
        TransientPanel.Controls.Add(label59);
        TransientPanel.Controls.Add(Zone2EnvelopeStorageRateLabel);
        TransientPanel.Controls.Add(label35);
        TransientPanel.Controls.Add(TransientPanelLabel);
        TransientPanel.Controls.Add(Zone1EnvelopeStorageRateLabel);
        TransientPanel.Location = new Point(1270, 790);
        TransientPanel.Name = "TransientPanel";
        TransientPanel.Size = new Size(170, 222);
        TransientPanel.TabIndex = 30;

        // --- Rows ---
        label24.Location = new Point(0, 88);
        label24.Margin = new Padding(3);
        label24.Name = "label24";
        label24.Size = new Size(74, SimIntervalMs);
        label24.TabIndex = 7;
        label24.Text = "E2 met.:";
        label24.TextAlign = ContentAlignment.MiddleRight;

        Evaporator2MetalStorageRateLabel.AutoSize = true;
        Evaporator2MetalStorageRateLabel.Location = new Point(80, 88);
        Evaporator2MetalStorageRateLabel.Margin = new Padding(3);
        Evaporator2MetalStorageRateLabel.Name = "Evaporator2MetalStorageRateLabel";
        Evaporator2MetalStorageRateLabel.Size = new Size(33, SimIntervalMs);
        Evaporator2MetalStorageRateLabel.TabIndex = 8;
        Evaporator2MetalStorageRateLabel.Text = "----";

        label30.Location = new Point(0, 198);
        label30.Margin = new Padding(3);
        label30.Name = "label30";
        label30.Size = new Size(74, SimIntervalMs);
        label30.TabIndex = 17;
        label30.Text = "Stack:";
        label30.TextAlign = ContentAlignment.MiddleRight;

        StackShellStorageRateLabel.AutoSize = true;
        StackShellStorageRateLabel.Location = new Point(80, 198);
        StackShellStorageRateLabel.Margin = new Padding(3);
        StackShellStorageRateLabel.Name = "StackShellStorageRateLabel";
        StackShellStorageRateLabel.Size = new Size(33, SimIntervalMs);
        StackShellStorageRateLabel.TabIndex = 18;
        StackShellStorageRateLabel.Text = "----";

        label74.Location = new Point(0, 110);
        label74.Margin = new Padding(3);
        label74.Name = "label74";
        label74.Size = new Size(74, SimIntervalMs);
        label74.TabIndex = 9;
        label74.Text = "St-wt inv.:";
        label74.TextAlign = ContentAlignment.MiddleRight;

        SteamWaterInventoryStorageRateLabel.AutoSize = true;
        SteamWaterInventoryStorageRateLabel.Location = new Point(80, 110);
        SteamWaterInventoryStorageRateLabel.Margin = new Padding(3);
        SteamWaterInventoryStorageRateLabel.Name = "SteamWaterInventoryStorageRateLabel";
        SteamWaterInventoryStorageRateLabel.Size = new Size(33, SimIntervalMs);
        SteamWaterInventoryStorageRateLabel.TabIndex = 10;
        SteamWaterInventoryStorageRateLabel.Text = "----";

        DrumMetalStorageCaptionLabel.Location = new Point(0, 132);
        DrumMetalStorageCaptionLabel.Margin = new Padding(3);
        DrumMetalStorageCaptionLabel.Name = "DrumMetalStorageCaptionLabel";
        DrumMetalStorageCaptionLabel.Size = new Size(74, SimIntervalMs);
        DrumMetalStorageCaptionLabel.TabIndex = 11;
        DrumMetalStorageCaptionLabel.Text = "Dm met.:";
        DrumMetalStorageCaptionLabel.TextAlign = ContentAlignment.MiddleRight;

        DrumMetalStorageRateLabel.AutoSize = true;
        DrumMetalStorageRateLabel.Location = new Point(80, 132);
        DrumMetalStorageRateLabel.Margin = new Padding(3);
        DrumMetalStorageRateLabel.Name = "DrumMetalStorageRateLabel";
        DrumMetalStorageRateLabel.Size = new Size(33, SimIntervalMs);
        DrumMetalStorageRateLabel.TabIndex = 12;
        DrumMetalStorageRateLabel.Text = "----";

        label29.Location = new Point(0, 66);
        label29.Margin = new Padding(3);
        label29.Name = "label29";
        label29.Size = new Size(74, SimIntervalMs);
        label29.TabIndex = 5;
        label29.Text = "E1 met.:";
        label29.TextAlign = ContentAlignment.MiddleRight;

        Zone1WaterwallsMetalStorageRateLabel.AutoSize = true;
        Zone1WaterwallsMetalStorageRateLabel.Location = new Point(80, 66);
        Zone1WaterwallsMetalStorageRateLabel.Margin = new Padding(3);
        Zone1WaterwallsMetalStorageRateLabel.Name = "Zone1WaterwallsMetalStorageRateLabel";
        Zone1WaterwallsMetalStorageRateLabel.Size = new Size(33, SimIntervalMs);
        Zone1WaterwallsMetalStorageRateLabel.TabIndex = 6;
        Zone1WaterwallsMetalStorageRateLabel.Text = "----";

        label71.Location = new Point(0, 154);
        label71.Margin = new Padding(3);
        label71.Name = "label71";
        label71.Size = new Size(74, SimIntervalMs);
        label71.TabIndex = 13;
        label71.Text = "ECO line:";
        label71.TextAlign = ContentAlignment.MiddleRight;

        EconomizerLineStorageRateLabel.AutoSize = true;
        EconomizerLineStorageRateLabel.Location = new Point(80, 154);
        EconomizerLineStorageRateLabel.Margin = new Padding(3);
        EconomizerLineStorageRateLabel.Name = "EconomizerLineStorageRateLabel";
        EconomizerLineStorageRateLabel.Size = new Size(33, SimIntervalMs);
        EconomizerLineStorageRateLabel.TabIndex = 14;
        EconomizerLineStorageRateLabel.Text = "----";

        label56.Location = new Point(0, 176);
        label56.Margin = new Padding(3);
        label56.Name = "label56";
        label56.Size = new Size(74, SimIntervalMs);
        label56.TabIndex = 15;
        label56.Text = "APH line:";
        label56.TextAlign = ContentAlignment.MiddleRight;

        AirPreheaterLineStorageRateLabel.AutoSize = true;
        AirPreheaterLineStorageRateLabel.Location = new Point(80, 176);
        AirPreheaterLineStorageRateLabel.Margin = new Padding(3);
        AirPreheaterLineStorageRateLabel.Name = "AirPreheaterLineStorageRateLabel";
        AirPreheaterLineStorageRateLabel.Size = new Size(33, SimIntervalMs);
        AirPreheaterLineStorageRateLabel.TabIndex = 16;
        AirPreheaterLineStorageRateLabel.Text = "----";

        label59.Location = new Point(0, 44);
        label59.Margin = new Padding(3);
        label59.Name = "label59";
        label59.Size = new Size(74, SimIntervalMs);
        label59.TabIndex = 3;
        label59.Text = "Z2 env.:";
        label59.TextAlign = ContentAlignment.MiddleRight;

        Zone2EnvelopeStorageRateLabel.AutoSize = true;
        Zone2EnvelopeStorageRateLabel.Location = new Point(80, 44);
        Zone2EnvelopeStorageRateLabel.Margin = new Padding(3);
        Zone2EnvelopeStorageRateLabel.Name = "Zone2EnvelopeStorageRateLabel";
        Zone2EnvelopeStorageRateLabel.Size = new Size(33, SimIntervalMs);
        Zone2EnvelopeStorageRateLabel.TabIndex = 4;
        Zone2EnvelopeStorageRateLabel.Text = "----";

        // --- Header ---
        TransientPanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        TransientPanelLabel.Dock = DockStyle.Top;
        TransientPanelLabel.Location = new Point(0, 0);
        TransientPanelLabel.Name = "TransientPanelLabel";
        TransientPanelLabel.Size = new Size(170, SimIntervalMs);
        TransientPanelLabel.TabIndex = 0;
        TransientPanelLabel.Text = "Transient Accum.";
        TransientPanelLabel.TextAlign = ContentAlignment.MiddleCenter;

        TransientPanelLabel.DoubleClick += PanelLabel_DoubleClick;

        // ------------------------------------------------------------------
        // SteamOutflowGaugePanel
        // ------------------------------------------------------------------
        SteamOutflowGaugePanel.BackColor = Color.WhiteSmoke;
        SteamOutflowGaugePanel.Controls.Add(SteamOutflowGauge);
        SteamOutflowGaugePanel.Controls.Add(SteamOutflowGaugePanelLabel);
        SteamOutflowGaugePanel.Location = new Point(1700, 540);
        SteamOutflowGaugePanel.Name = "SteamOutflowGaugePanel";
        SteamOutflowGaugePanel.Size = new Size(200, 230);
        SteamOutflowGaugePanel.TabIndex = 21;

        // --- Gauge ---
        SteamOutflowGauge.BackColor = Color.Transparent;
        SteamOutflowGauge.BezelInnerColor = Color.WhiteSmoke;
        SteamOutflowGauge.BezelOuterColor = Color.WhiteSmoke;
        SteamOutflowGauge.DialBorderColor = Color.DimGray;
        SteamOutflowGauge.DialInnerBorderColor = Color.LightGray;
        SteamOutflowGauge.DialInnerColor = Color.FromArgb(255, 255, 255);
        SteamOutflowGauge.DialOuterColor = Color.OldLace;
        SteamOutflowGauge.DisplayMaximum = FlameIndicatorMinimumReleasedPowerKw;
        SteamOutflowGauge.GreenRangeColor = Color.LimeGreen;
        SteamOutflowGauge.GreenRangeEnd = 220d;
        SteamOutflowGauge.Location = new Point(0, 30);
        SteamOutflowGauge.Maximum = 300d;
        SteamOutflowGauge.MinorScaleColor = Color.Gray;
        SteamOutflowGauge.MinorTicksPerMajor = 3;
        SteamOutflowGauge.Name = "SteamOutflowGauge";
        SteamOutflowGauge.RangeAlpha = 120;
        SteamOutflowGauge.RedRangeEnd = 300d;
        SteamOutflowGauge.RedRangeStart = 220d;
        SteamOutflowGauge.Size = new Size(200, 200);
        SteamOutflowGauge.TabIndex = 1;
        SteamOutflowGauge.UnitText = "t/h";
        SteamOutflowGauge.UseCustomDisplayRange = true;
        SteamOutflowGauge.ValueBackColor = Color.FromArgb(140, 175, 238, 238);
        SteamOutflowGauge.ValueFormat = "0.00";
        SteamOutflowGauge.YellowRangeColor = Color.Orange;
        SteamOutflowGauge.YellowRangeEnd = 0d;
        SteamOutflowGauge.YellowRangeStart = 0d;

        // --- Header ---
        SteamOutflowGaugePanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        SteamOutflowGaugePanelLabel.Dock = DockStyle.Top;
        SteamOutflowGaugePanelLabel.Location = new Point(0, 0);
        SteamOutflowGaugePanelLabel.Name = "SteamOutflowGaugePanelLabel";
        SteamOutflowGaugePanelLabel.Size = new Size(200, SimIntervalMs);
        SteamOutflowGaugePanelLabel.TabIndex = 0;
        SteamOutflowGaugePanelLabel.Text = "Steam Outflow";
        SteamOutflowGaugePanelLabel.TextAlign = ContentAlignment.MiddleCenter;

        SteamOutflowGaugePanelLabel.DoubleClick += PanelLabel_DoubleClick;

        VisibilityMenu.ImageScalingSize = new Size(SimIntervalMs, SimIntervalMs);
        VisibilityMenu.Name = "VisibilityMenu";
        VisibilityMenu.ShowCheckMargin = true;
        VisibilityMenu.ShowImageMargin = false;
        VisibilityMenu.Size = new Size(61, 4);


        // ------------------------------------------------------------------
        // TemperatureGaugePanel
        // ------------------------------------------------------------------
        TemperatureGaugePanel.BackColor = Color.WhiteSmoke;
        TemperatureGaugePanel.Controls.Add(TemperatureGauge);
        TemperatureGaugePanel.Controls.Add(TemperatureGaugePanelLabel);
        TemperatureGaugePanel.Location = new Point(1700, 300);
        TemperatureGaugePanel.Name = "TemperatureGaugePanel";
        TemperatureGaugePanel.Size = new Size(200, 230);
        TemperatureGaugePanel.TabIndex = 22;

        // --- Gauge ---
        TemperatureGauge.BackColor = Color.Transparent;
        TemperatureGauge.BezelInnerColor = Color.WhiteSmoke;
        TemperatureGauge.BezelOuterColor = Color.WhiteSmoke;
        TemperatureGauge.DialBorderColor = Color.DimGray;
        TemperatureGauge.DialInnerBorderColor = Color.LightGray;
        TemperatureGauge.DialInnerColor = Color.FromArgb(255, 255, 255);
        TemperatureGauge.DialOuterColor = Color.Honeydew;
        TemperatureGauge.DisplayMaximum = 500d;
        TemperatureGauge.DisplayMinimum = 100d;
        TemperatureGauge.GreenRangeColor = Color.LimeGreen;
        TemperatureGauge.GreenRangeEnd = 0d;
        TemperatureGauge.Location = new Point(0, 30);
        TemperatureGauge.Maximum = 300d;
        TemperatureGauge.MinorScaleColor = Color.Gray;
        TemperatureGauge.MinorTicksPerMajor = 2;
        TemperatureGauge.Name = "TemperatureGauge";
        TemperatureGauge.RangeAlpha = 120;
        TemperatureGauge.RedRangeEnd = 0d;
        TemperatureGauge.RedRangeStart = 0d;
        TemperatureGauge.ShowColorRanges = true;
        TemperatureGauge.Size = new Size(200, 200);
        TemperatureGauge.TabIndex = 1;
        TemperatureGauge.UnitText = "°C";
        TemperatureGauge.UseCustomDisplayRange = true;
        TemperatureGauge.ValueBackColor = Color.FromArgb(140, 175, 238, 238);
        TemperatureGauge.ValueFormat = "0.0";
        TemperatureGauge.YellowRangeColor = Color.Orange;
        TemperatureGauge.YellowRangeEnd = 0d;
        TemperatureGauge.YellowRangeStart = 0d;

        // --- Header ---
        TemperatureGaugePanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        TemperatureGaugePanelLabel.Dock = DockStyle.Top;
        TemperatureGaugePanelLabel.Location = new Point(0, 0);
        TemperatureGaugePanelLabel.Name = "TemperatureGaugePanelLabel";
        TemperatureGaugePanelLabel.Size = new Size(200, SimIntervalMs);
        TemperatureGaugePanelLabel.TabIndex = 0;
        TemperatureGaugePanelLabel.Text = "Steam Temperature";
        TemperatureGaugePanelLabel.TextAlign = ContentAlignment.MiddleCenter;

        TemperatureGaugePanelLabel.DoubleClick += PanelLabel_DoubleClick;
        // ------------------------------------------------------------------
        // AlarmsPanel
        // ------------------------------------------------------------------
        AlarmsPanel.BackColor = Color.WhiteSmoke;
        AlarmsPanel.Controls.Add(FlameoutAlarm);
        AlarmsPanel.Controls.Add(QualityAlarm);
        AlarmsPanel.Controls.Add(SafetyValveAlarm);
        AlarmsPanel.Controls.Add(LevelAlarm);
        AlarmsPanel.Controls.Add(PressureAlarm);
        AlarmsPanel.Controls.Add(AlarmsPanelLabel);
        AlarmsPanel.Location = new Point(1490, SimIntervalMs);
        AlarmsPanel.Name = "AlarmsPanel";
        AlarmsPanel.Size = new Size(150, 265);
        AlarmsPanel.TabIndex = 19;

        // ----- individual alarm LEDs -----
        FlameoutAlarm.BackColor = Color.Transparent;
        FlameoutAlarm.Bezel = 3;
        FlameoutAlarm.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
        FlameoutAlarm.ForeColor = Color.Black;
        FlameoutAlarm.GlowColor = Color.Empty;
        FlameoutAlarm.GlowRadius = 10;
        FlameoutAlarm.Location = new Point(3, 218);
        FlameoutAlarm.Name = "FlameoutAlarm";
        FlameoutAlarm.OffIntensityFactor = 0.2885D;
        FlameoutAlarm.Size = new Size(145, 40);
        FlameoutAlarm.TabIndex = 4;
        FlameoutAlarm.Text = "FLAMEOUT";
        FlameoutAlarm.WarningBackColor = Color.FromArgb(196, 116, 249);

        QualityAlarm.BackColor = Color.Transparent;
        QualityAlarm.Bezel = 3;
        QualityAlarm.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
        QualityAlarm.ForeColor = Color.Black;
        QualityAlarm.GlowColor = Color.Empty;
        QualityAlarm.GlowRadius = 10;
        QualityAlarm.Location = new Point(2, 76);
        QualityAlarm.Name = "QualityAlarm";
        QualityAlarm.OffIntensityFactor = 0.2762D;
        QualityAlarm.Size = new Size(145, 40);
        QualityAlarm.TabIndex = 1;
        QualityAlarm.Text = "QUALITY";
        QualityAlarm.WarningBackColor = Color.FromArgb(110, 154, 255);

        SafetyValveAlarm.BackColor = Color.Transparent;
        SafetyValveAlarm.Bezel = 3;
        SafetyValveAlarm.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
        SafetyValveAlarm.ForeColor = Color.Black;
        SafetyValveAlarm.GlowColor = Color.Empty;
        SafetyValveAlarm.GlowRadius = 10;
        SafetyValveAlarm.Location = new Point(2, 170);
        SafetyValveAlarm.Name = "SafetyValveAlarm";
        SafetyValveAlarm.OffIntensityFactor = 0.2889D;
        SafetyValveAlarm.Size = new Size(145, 40);
        SafetyValveAlarm.TabIndex = 3;
        SafetyValveAlarm.Text = "SAFETY VALVE";
        SafetyValveAlarm.WarningBackColor = Color.FromArgb(255, 75, 65);

        LevelAlarm.BackColor = Color.Transparent;
        LevelAlarm.Bezel = 3;
        LevelAlarm.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
        LevelAlarm.ForeColor = Color.Black;
        LevelAlarm.GlowColor = Color.Empty;
        LevelAlarm.GlowRadius = 10;
        LevelAlarm.Location = new Point(2, 123);
        LevelAlarm.Name = "LevelAlarm";
        LevelAlarm.OffIntensityFactor = 0.2889D;
        LevelAlarm.Size = new Size(145, 40);
        LevelAlarm.TabIndex = 2;
        LevelAlarm.Text = "LEVEL";
        LevelAlarm.WarningBackColor = Color.FromArgb(255, 75, 65);

        AlarmsPanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        AlarmsPanelLabel.Dock = DockStyle.Top;
        AlarmsPanelLabel.Location = new Point(0, 0);
        AlarmsPanelLabel.Name = "AlarmsPanelLabel";
        AlarmsPanelLabel.Size = new Size(150, SimIntervalMs);
        AlarmsPanelLabel.TabIndex = 0;
        AlarmsPanelLabel.Text = "Alarms";
        AlarmsPanelLabel.TextAlign = ContentAlignment.MiddleCenter;

        AlarmsPanelLabel.DoubleClick += PanelLabel_DoubleClick;

        OptionsBt.BackColor = Color.AliceBlue;
        OptionsBt.Cursor = Cursors.Hand;
        OptionsBt.FlatAppearance.BorderColor = Color.Silver;
        OptionsBt.FlatStyle = FlatStyle.Flat;
        OptionsBt.Image = (Image)resources.GetObject("OptionsBt.Image");
        OptionsBt.Location = new Point(0, 8);
        OptionsBt.Name = "OptionsBt";
        OptionsBt.Size = new Size(24, 100);
        OptionsBt.TabIndex = 0;
        OptionsBt.TextImageRelation = TextImageRelation.ImageBeforeText;
        OptionsBt.UseVisualStyleBackColor = false;
        OptionsBt.Click += OptionsBt_Click;


        AirPreheaterPanel.BackColor = Color.WhiteSmoke;
        AirPreheaterPanel.Controls.Add(AphHotOutPressureLabel);
        AirPreheaterPanel.Controls.Add(label100);
        AirPreheaterPanel.Controls.Add(label97);
        AirPreheaterPanel.Controls.Add(AphHotInPressureLabel);
        AirPreheaterPanel.Controls.Add(AphRecoveryShareLabel);
        AirPreheaterPanel.Controls.Add(label44);
        AirPreheaterPanel.Controls.Add(AphEffectivenessLabel);
        AirPreheaterPanel.Controls.Add(label65);
        AirPreheaterPanel.Controls.Add(label87);
        AirPreheaterPanel.Controls.Add(AphMinimumApproachLabel);
        AirPreheaterPanel.Controls.Add(AphColdOutTemperatureLabel);
        AirPreheaterPanel.Controls.Add(AirPreheaterPanelLabel);
        AirPreheaterPanel.Controls.Add(label72);
        AirPreheaterPanel.Controls.Add(label73);
        AirPreheaterPanel.Controls.Add(AphRecoveredDutyLabel);
        AirPreheaterPanel.Controls.Add(AphHotOutTemperatureLabel);
        AirPreheaterPanel.Controls.Add(label76);
        AirPreheaterPanel.Controls.Add(label77);
        AirPreheaterPanel.Controls.Add(label79);
        AirPreheaterPanel.Controls.Add(AphHotInTemperatureLabel);
        AirPreheaterPanel.Controls.Add(AphColdInTemperatureLabel);
        AirPreheaterPanel.Location = new Point(1180, 260);
        AirPreheaterPanel.Name = "AirPreheaterPanel";
        AirPreheaterPanel.Size = new Size(260, 315);
        AirPreheaterPanel.TabIndex = 31;

        AphHotOutPressureLabel.AutoSize = true;
        AphHotOutPressureLabel.Location = new Point(160, 143);
        AphHotOutPressureLabel.Margin = new Padding(3, 6, 3, 6);
        AphHotOutPressureLabel.Name = "AphHotOutPressureLabel";
        AphHotOutPressureLabel.Size = new Size(33, SimIntervalMs);
        AphHotOutPressureLabel.TabIndex = 9;
        AphHotOutPressureLabel.Text = "----";

        label100.Location = new Point(4, 143);
        label100.Margin = new Padding(3, 6, 3, 6);
        label100.Name = "label100";
        label100.Size = new Size(150, SimIntervalMs);
        label100.TabIndex = 8;
        label100.Text = "Gas outlet pressure:";
        label100.TextAlign = ContentAlignment.MiddleRight;

        label97.Location = new Point(4, 85);
        label97.Margin = new Padding(3, 6, 3, 6);
        label97.Name = "label97";
        label97.Size = new Size(150, SimIntervalMs);
        label97.TabIndex = 4;
        label97.Text = "Gas inlet pressure:";
        label97.TextAlign = ContentAlignment.MiddleRight;

        AphHotInPressureLabel.AutoSize = true;
        AphHotInPressureLabel.Location = new Point(160, 85);
        AphHotInPressureLabel.Margin = new Padding(3, 6, 3, 6);
        AphHotInPressureLabel.Name = "AphHotInPressureLabel";
        AphHotInPressureLabel.Size = new Size(33, SimIntervalMs);
        AphHotInPressureLabel.TabIndex = 5;
        AphHotInPressureLabel.Text = "----";

        AphRecoveryShareLabel.AutoSize = true;
        AphRecoveryShareLabel.Location = new Point(160, 288);
        AphRecoveryShareLabel.Margin = new Padding(3, 6, 3, 6);
        AphRecoveryShareLabel.Name = "AphRecoveryShareLabel";
        AphRecoveryShareLabel.Size = new Size(33, SimIntervalMs);
        AphRecoveryShareLabel.TabIndex = 19;
        AphRecoveryShareLabel.Text = "----";

        label44.Location = new Point(4, 288);
        label44.Margin = new Padding(3, 6, 3, 6);
        label44.Name = "label44";
        label44.Size = new Size(150, SimIntervalMs);
        label44.TabIndex = 18;
        label44.Text = "Share of HR:";
        label44.TextAlign = ContentAlignment.MiddleRight;

        AphEffectivenessLabel.AutoSize = true;
        AphEffectivenessLabel.Location = new Point(160, 230);
        AphEffectivenessLabel.Margin = new Padding(3, 6, 3, 6);
        AphEffectivenessLabel.Name = "AphEffectivenessLabel";
        AphEffectivenessLabel.Size = new Size(33, SimIntervalMs);
        AphEffectivenessLabel.TabIndex = 15;
        AphEffectivenessLabel.Text = "----";

        label65.Location = new Point(4, 259);
        label65.Margin = new Padding(3, 6, 3, 6);
        label65.Name = "label65";
        label65.Size = new Size(150, SimIntervalMs);
        label65.TabIndex = 16;
        label65.Text = "Min. approach:";
        label65.TextAlign = ContentAlignment.MiddleRight;

        label87.Location = new Point(4, 230);
        label87.Margin = new Padding(3, 6, 3, 6);
        label87.Name = "label87";
        label87.Size = new Size(150, SimIntervalMs);
        label87.TabIndex = 14;
        label87.Text = "Effectiv. (ε-NTU):";
        label87.TextAlign = ContentAlignment.MiddleRight;

        AphMinimumApproachLabel.AutoSize = true;
        AphMinimumApproachLabel.Location = new Point(160, 259);
        AphMinimumApproachLabel.Margin = new Padding(3, 6, 3, 6);
        AphMinimumApproachLabel.Name = "AphMinimumApproachLabel";
        AphMinimumApproachLabel.Size = new Size(33, SimIntervalMs);
        AphMinimumApproachLabel.TabIndex = 17;
        AphMinimumApproachLabel.Text = "----";

        AphColdOutTemperatureLabel.AutoSize = true;
        AphColdOutTemperatureLabel.Location = new Point(160, 201);
        AphColdOutTemperatureLabel.Margin = new Padding(3, 6, 3, 6);
        AphColdOutTemperatureLabel.Name = "AphColdOutTemperatureLabel";
        AphColdOutTemperatureLabel.Size = new Size(33, SimIntervalMs);
        AphColdOutTemperatureLabel.TabIndex = 13;
        AphColdOutTemperatureLabel.Text = "----";

        AirPreheaterPanelLabel.BackColor = Color.FromArgb(235, 235, 235);
        AirPreheaterPanelLabel.Dock = DockStyle.Top;
        AirPreheaterPanelLabel.Location = new Point(0, 0);
        AirPreheaterPanelLabel.Name = "AirPreheaterPanelLabel";
        AirPreheaterPanelLabel.Size = new Size(260, SimIntervalMs);
        AirPreheaterPanelLabel.TabIndex = 0;
        AirPreheaterPanelLabel.Text = "Air Preheater";
        AirPreheaterPanelLabel.TextAlign = ContentAlignment.MiddleCenter;


        AirPreheaterPanelLabel.DoubleClick += PanelLabel_DoubleClick;

        label72.Location = new Point(4, 201);
        label72.Margin = new Padding(3, 6, 3, 6);
        label72.Name = "label72";
        label72.Size = new Size(150, SimIntervalMs);
        label72.TabIndex = 12;
        label72.Text = "Cold side outlet:";
        label72.TextAlign = ContentAlignment.MiddleRight;

        label73.Location = new Point(4, 27);
        label73.Margin = new Padding(3, 6, 3, 6);
        label73.Name = "label73";
        label73.Size = new Size(150, SimIntervalMs);
        label73.TabIndex = 0;
        label73.Text = "Recovered duty:";
        label73.TextAlign = ContentAlignment.MiddleRight;

        AphRecoveredDutyLabel.AutoSize = true;
        AphRecoveredDutyLabel.Location = new Point(160, 27);
        AphRecoveredDutyLabel.Margin = new Padding(3, 6, 3, 6);
        AphRecoveredDutyLabel.Name = "AphRecoveredDutyLabel";
        AphRecoveredDutyLabel.Size = new Size(33, SimIntervalMs);
        AphRecoveredDutyLabel.TabIndex = 1;
        AphRecoveredDutyLabel.Text = "----";

        AphHotOutTemperatureLabel.AutoSize = true;
        AphHotOutTemperatureLabel.Location = new Point(160, 114);
        AphHotOutTemperatureLabel.Margin = new Padding(3, 6, 3, 6);
        AphHotOutTemperatureLabel.Name = "AphHotOutTemperatureLabel";
        AphHotOutTemperatureLabel.Size = new Size(33, SimIntervalMs);
        AphHotOutTemperatureLabel.TabIndex = 7;
        AphHotOutTemperatureLabel.Text = "----";

        label76.Location = new Point(4, 172);
        label76.Margin = new Padding(3, 6, 3, 6);
        label76.Name = "label76";
        label76.Size = new Size(150, SimIntervalMs);
        label76.TabIndex = 10;
        label76.Text = "Cold side inlet:";
        label76.TextAlign = ContentAlignment.MiddleRight;

        label77.Location = new Point(4, 56);
        label77.Margin = new Padding(3, 6, 3, 6);
        label77.Name = "label77";
        label77.Size = new Size(150, SimIntervalMs);
        label77.TabIndex = 2;
        label77.Text = "Gas inlet temp.:";
        label77.TextAlign = ContentAlignment.MiddleRight;

        label79.Location = new Point(4, 114);
        label79.Margin = new Padding(3, 6, 3, 6);
        label79.Name = "label79";
        label79.Size = new Size(150, SimIntervalMs);
        label79.TabIndex = 6;
        label79.Text = "Gas outlet temp.:";
        label79.TextAlign = ContentAlignment.MiddleRight;

        AphHotInTemperatureLabel.AutoSize = true;
        AphHotInTemperatureLabel.Location = new Point(160, 56);
        AphHotInTemperatureLabel.Margin = new Padding(3, 6, 3, 6);
        AphHotInTemperatureLabel.Name = "AphHotInTemperatureLabel";
        AphHotInTemperatureLabel.Size = new Size(33, SimIntervalMs);
        AphHotInTemperatureLabel.TabIndex = 3;
        AphHotInTemperatureLabel.Text = "----";

        AphColdInTemperatureLabel.AutoSize = true;
        AphColdInTemperatureLabel.Location = new Point(160, 172);
        AphColdInTemperatureLabel.Margin = new Padding(3, 6, 3, 6);
        AphColdInTemperatureLabel.Name = "AphColdInTemperatureLabel";
        AphColdInTemperatureLabel.Size = new Size(33, SimIntervalMs);
        AphColdInTemperatureLabel.TabIndex = 11;
        AphColdInTemperatureLabel.Text = "----";

        RecoveryFeedbackStorageRateLabel.AutoSize = true;
        RecoveryFeedbackStorageRateLabel.Location = new Point(160, 201);
        RecoveryFeedbackStorageRateLabel.Margin = new Padding(3, 6, 3, 6);
        RecoveryFeedbackStorageRateLabel.Name = "RecoveryFeedbackStorageRateLabel";
        RecoveryFeedbackStorageRateLabel.Size = new Size(33, SimIntervalMs);
        RecoveryFeedbackStorageRateLabel.TabIndex = 14;
        RecoveryFeedbackStorageRateLabel.Text = "----";

        label75.Location = new Point(4, 201);
        label75.Margin = new Padding(3, 6, 3, 6);
        label75.Name = "label75";
        label75.Size = new Size(150, SimIntervalMs);
        label75.TabIndex = 13;
        label75.Text = "Recov. buffer rate:";
        label75.TextAlign = ContentAlignment.MiddleRight;

        label78.Location = new Point(4, 230);
        label78.Margin = new Padding(3, 6, 3, 6);
        label78.Name = "label78";
        label78.Size = new Size(150, SimIntervalMs);
        label78.TabIndex = 15;
        label78.Text = "Recov. / fuel LHV:";
        label78.TextAlign = ContentAlignment.MiddleRight;

        RecoveryChemicalInputFractionLabel.AutoSize = true;
        RecoveryChemicalInputFractionLabel.Location = new Point(160, 230);
        RecoveryChemicalInputFractionLabel.Margin = new Padding(3, 6, 3, 6);
        RecoveryChemicalInputFractionLabel.Name = "RecoveryChemicalInputFractionLabel";
        RecoveryChemicalInputFractionLabel.Size = new Size(33, SimIntervalMs);
        RecoveryChemicalInputFractionLabel.TabIndex = 16;
        RecoveryChemicalInputFractionLabel.Text = "----";

        label86.Location = new Point(4, 172);
        label86.Margin = new Padding(3, 6, 3, 6);
        label86.Name = "label86";
        label86.Size = new Size(150, SimIntervalMs);
        label86.TabIndex = 11;
        label86.Text = "Applied recov. heat:";
        label86.TextAlign = ContentAlignment.MiddleRight;

        label83.Location = new Point(4, 259);
        label83.Margin = new Padding(3, 6, 3, 6);
        label83.Name = "label83";
        label83.Size = new Size(150, SimIntervalMs);
        label83.TabIndex = 17;
        label83.Text = "Stack sensible power:";
        label83.TextAlign = ContentAlignment.MiddleRight;

        StackExhaustSensiblePowerLabel.AutoSize = true;
        StackExhaustSensiblePowerLabel.Location = new Point(160, 259);
        StackExhaustSensiblePowerLabel.Margin = new Padding(3, 6, 3, 6);
        StackExhaustSensiblePowerLabel.Name = "StackExhaustSensiblePowerLabel";
        StackExhaustSensiblePowerLabel.Size = new Size(33, SimIntervalMs);
        StackExhaustSensiblePowerLabel.TabIndex = 18;
        StackExhaustSensiblePowerLabel.Text = "----";

        AppliedRecoveredHeatPowerLabel.AutoSize = true;
        AppliedRecoveredHeatPowerLabel.Location = new Point(160, 172);
        AppliedRecoveredHeatPowerLabel.Margin = new Padding(3, 6, 3, 6);
        AppliedRecoveredHeatPowerLabel.Name = "AppliedRecoveredHeatPowerLabel";
        AppliedRecoveredHeatPowerLabel.Size = new Size(33, SimIntervalMs);
        AppliedRecoveredHeatPowerLabel.TabIndex = 12;
        AppliedRecoveredHeatPowerLabel.Text = "----";

        HeatRecoveryPanel.BackColor = Color.WhiteSmoke;
        HeatRecoveryPanel.Controls.Add(RecoveryFeedbackStorageRateLabel);
        HeatRecoveryPanel.Controls.Add(AirPreheaterRecoveryShareLabel);
        HeatRecoveryPanel.Controls.Add(HeatRecoveryPanelLabel);
        HeatRecoveryPanel.Controls.Add(label75);
        HeatRecoveryPanel.Controls.Add(label82);
        HeatRecoveryPanel.Controls.Add(label78);
        HeatRecoveryPanel.Controls.Add(label85);
        HeatRecoveryPanel.Controls.Add(RecoveryChemicalInputFractionLabel);
        HeatRecoveryPanel.Controls.Add(HeatRecoveryInletPowerLabel);
        HeatRecoveryPanel.Controls.Add(label86);
        HeatRecoveryPanel.Controls.Add(HeatRecoveryInletFractionLabel);
        HeatRecoveryPanel.Controls.Add(label83);
        HeatRecoveryPanel.Controls.Add(label89);
        HeatRecoveryPanel.Controls.Add(StackExhaustSensiblePowerLabel);
        HeatRecoveryPanel.Controls.Add(label90);
        HeatRecoveryPanel.Controls.Add(AppliedRecoveredHeatPowerLabel);
        HeatRecoveryPanel.Controls.Add(label91);
        HeatRecoveryPanel.Controls.Add(TotalRecoveredHeatPowerLabel);
        HeatRecoveryPanel.Controls.Add(EconomizerRecoveryShareLabel);
        HeatRecoveryPanel.Location = new Point(1440, 500);
        HeatRecoveryPanel.Name = "HeatRecoveryPanel";
        HeatRecoveryPanel.Size = new Size(260, 290);
        HeatRecoveryPanel.TabIndex = 33;

        AirPreheaterRecoveryShareLabel.AutoSize = true;
        AirPreheaterRecoveryShareLabel.Location = new Point(160, 143);
        AirPreheaterRecoveryShareLabel.Margin = new Padding(3, 6, 3, 6);
    }

    #endregion
}
