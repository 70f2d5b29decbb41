/*
 * Creates the main window's controls, suspends their layout, sets appearance and click handlers,
 * then hands the remaining setup to five follow-on methods.
 */
using static Sollania.Configuration;
using System.Collections.Immutable;
using Sollania.Contracts;
using System.Drawing;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.ComponentModel;

namespace Sollania
{
    public partial class MainForm : Form
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            StartBt = new Button();
            PauseResumeBt = new Button();
            QToWaterLabel = new Label();
            TotalMassLabel = new Label();
            label15 = new Label();
            QualityGlobalLabel = new Label();
            StatusStrip = new StatusStrip();
            StatusLabel = new ToolStripStatusLabel();
            RunTimeLabel = new ToolStripStatusLabel();
            SimTimeLabel = new ToolStripStatusLabel();
            GuitimeLabel = new ToolStripStatusLabel();
            StatusStripSpacerLabel = new ToolStripStatusLabel();
            SteamFlowLabel = new Label();
            SaveDataCheck = new CheckBox();
            WaterFeedLabel = new Label();
            QualityGlobalBar = new CustomProgressBar();
            label25 = new Label();
            AutoConsumptionCheck = new CheckBox();
            PidTargetPressure = new Label();
            WaterPurgeLabel = new Label();
            ProdRateLabel = new Label();
            label31 = new Label();
            ShowConfigBt = new Button();
            QtoWaterBar = new CustomProgressBar();
            FuelFlowBaseLabel = new Label();
            QCombBar = new CustomProgressBar();
            QualityOutletBar = new CustomProgressBar();
            EffOutBaseLabel = new Label();
            EtaCombLabel = new Label();
            label2 = new Label();
            QCombLabel = new Label();
            ProdRateBar = new CustomProgressBar();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label50 = new Label();
            LambdaEffLabel = new Label();
            label57 = new Label();
            ChEffLabel = new Label();
            label51 = new Label();
            label53 = new Label();
            MdotFuelLabel = new Label();
            MdotAirLabel = new Label();
            LastO2DryLabel = new Label();
            label23 = new Label();
            LastCO2DryLabel = new Label();
            label32 = new Label();
            label7 = new Label();
            FuelPowerLabel = new Label();
            label40 = new Label();
            label37 = new Label();
            TotalBoilerEnergyLossLabel = new Label();
            TotalWorkingFluidDutyLabel = new Label();
            DrumMetalEnvironmentLossCaptionLabel = new Label();
            label35 = new Label();
            DrumMetalEnvironmentLossLabel = new Label();
            Zone1EnvelopeStorageRateLabel = new Label();
            label36 = new Label();
            BlowdownHeatLossLabel = new Label();
            label34 = new Label();
            ZoneEnvelopeLossLabel = new Label();
            label33 = new Label();
            label22 = new Label();
            SuperheaterDutyLabel = new Label();
            Evaporator2DutyLabel = new Label();
            label52 = new Label();
            SteamAccumRateLabel = new Label();
            CarryoverLabel = new Label();
            label18 = new Label();
            SHxoutLabel = new Label();
            SteamRecondLabel = new Label();
            QualityOutletLabel = new Label();
            label66 = new Label();
            SteamShortfallLabel = new Label();
            label11 = new Label();
            label21 = new Label();
            label6 = new Label();
            SteamDeliveredLabel = new Label();
            label19 = new Label();
            SteamDeliverableLabel = new Label();
            label16 = new Label();
            label26 = new Label();
            WaterIndicLevelLabel = new Label();
            label8 = new Label();
            LiquidMassLabel = new Label();
            WaterLevelTube = new LevelTube();
            label20 = new Label();
            WaterTrueLevelLabel = new Label();
            ToolTip = new ToolTip(components);
            RemotePlantConnectionLabel = new Label();
            FactoryBoundaryPressureLabel = new Label();
            FactoryBoundaryAuthorityLabel = new Label();
            label39 = new Label();
            EconRecoveredDutyLabel = new Label();
            label46 = new Label();
            EconHotInTemperatureLabel = new Label();
            label48 = new Label();
            EconHotOutTemperatureLabel = new Label();
            EconColdOutTemperatureLabel = new Label();
            label61 = new Label();
            EconEffectivenessLabel = new Label();
            label60 = new Label();
            label49 = new Label();
            label47 = new Label();
            label45 = new Label();
            label41 = new Label();
            ClampEconLabel = new Label();
            ClampStackLabel = new Label();
            ClampWallLabel = new Label();
            ClampEvapLabel = new Label();
            PressureGauge = new RadialGauge();
            FuelFlowGauge = new RadialGauge();
            Evaporator1DutyLabel = new Label();
            label62 = new Label();
            label58 = new Label();
            ClampFlameLabel = new Label();
            ClampSuperLabel = new Label();
            label63 = new Label();
            WaterFeedKnob = new CircularKnob();
            WaterPurgeKnob = new CircularKnob();
            PressureGaugePanel = new Panel();
            PressureGaugePanelLabel = new Label();
            OptionsPanel = new Panel();
            AirGasPressurePanelBt = new Button();
            AboutBt = new Button();
            ZonalTelemetryBt = new Button();
            SankeyBt = new Button();
            McpServerBt = new Button();
            OpenScopesBt = new Button();
            SnapshotBt = new Button();
            PanelVisibilityBt = new Button();
            PressureAlarm = new CautionLight();
            FuelFlowGaugePanel = new Panel();
            FuelFlowGaugePanelLabel = new Label();
            CombustionPanel = new Panel();
            LastFgVdotLabel = new Label();
            label84 = new Label();
            LastFgMdotLabel = new Label();
            label80 = new Label();
            CombustionPanelLabel = new Label();
            FlmLight = new CautionLight();
            FuelFlowBaseKnob = new CircularKnob();
            PowerPanel = new Panel();
            PowerPanelLabel = new Label();
            QualityPanel = new Panel();
            QualityPanelLabel = new Label();
            ConsumptionPanel = new Panel();
            label68 = new Label();
            label69 = new Label();
            HeaderMdotOutText = new Label();
            HeaderMdotInText = new Label();
            label67 = new Label();
            label55 = new Label();
            HeaderLineDeltaPLabel = new Label();
            HeaderBackPressureLabel = new Label();
            label10 = new Label();
            ConsumptionPanelLabel = new Label();
            SteamFlowTHLabel = new Label();
            SteamValveKnob = new CircularKnob();
            ProductionPanel = new Panel();
            SteamToFuelRatioLabel = new Label();
            label38 = new Label();
            ProductionPanelLabel = new Label();
            GenLight = new CautionLight();
            DirectBoilerEfficiencyPanel = new Panel();
            DirectBoilerEfficiencyGauge = new RadialGauge();
            DirectBoilerEfficiencyPanelLabel = new Label();
            EconomizerPanel = new Panel();
            label98 = new Label();
            EconHotOutPressureLabel = new Label();
            label96 = new Label();
            EconHotInPressureLabel = new Label();
            EconMinimumApproachLabel = new Label();
            label43 = new Label();
            EconRecoveryShareLabel = new Label();
            label54 = new Label();
            EconColdInTemperatureLabel = new Label();
            label14 = new Label();
            EconomizerPanelLabel = new Label();
            ClampsPanel = new Panel();
            label70 = new Label();
            ClampAirPreLabel = new Label();
            ClampsPanelLabel = new Label();
            BoilerEnergyLossesPanel = new Panel();
            UnreleasedChemicalEnergyLabel = new Label();
            label13 = new Label();
            LossesUnitCheckBox = new CheckBox();
            label17 = new Label();
            StackExhaustLossLabel = new Label();
            BoilerEnergyLossesPanelLabel = new Label();
            ThermalDutiesPanel = new Panel();
            ThermalDutiesPanelLabel = new Label();
            WaterLevelPanel = new Panel();
            WaterLevelPanelLabel = new Label();
            TransientPanel = new Panel();
            label24 = new Label();
            Evaporator2MetalStorageRateLabel = new Label();
            label30 = new Label();
            StackShellStorageRateLabel = new Label();
            label74 = new Label();
            SteamWaterInventoryStorageRateLabel = new Label();
            DrumMetalStorageCaptionLabel = new Label();
            DrumMetalStorageRateLabel = new Label();
            label29 = new Label();
            Zone1WaterwallsMetalStorageRateLabel = new Label();
            label71 = new Label();
            EconomizerLineStorageRateLabel = new Label();
            label56 = new Label();
            AirPreheaterLineStorageRateLabel = new Label();
            label59 = new Label();
            Zone2EnvelopeStorageRateLabel = new Label();
            TransientPanelLabel = new Label();
            SteamOutflowGaugePanel = new Panel();
            SteamOutflowGauge = new RadialGauge();
            SteamOutflowGaugePanelLabel = new Label();
            VisibilityMenu = new ContextMenuStrip(components);
            TemperatureGaugePanel = new Panel();
            TemperatureGauge = new RadialGauge();
            TemperatureGaugePanelLabel = new Label();
            AlarmsPanel = new Panel();
            FlameoutAlarm = new CautionLight();
            QualityAlarm = new CautionLight();
            SafetyValveAlarm = new CautionLight();
            LevelAlarm = new CautionLight();
            AlarmsPanelLabel = new Label();
            OptionsBt = new Button();
            AirPreheaterPanel = new Panel();
            AphHotOutPressureLabel = new Label();
            label100 = new Label();
            label97 = new Label();
            AphHotInPressureLabel = new Label();
            AphRecoveryShareLabel = new Label();
            label44 = new Label();
            AphEffectivenessLabel = new Label();
            label65 = new Label();
            label87 = new Label();
            AphMinimumApproachLabel = new Label();
            AphColdOutTemperatureLabel = new Label();
            AirPreheaterPanelLabel = new Label();
            label72 = new Label();
            label73 = new Label();
            AphRecoveredDutyLabel = new Label();
            AphHotOutTemperatureLabel = new Label();
            label76 = new Label();
            label77 = new Label();
            label79 = new Label();
            AphHotInTemperatureLabel = new Label();
            AphColdInTemperatureLabel = new Label();
            RecoveryFeedbackStorageRateLabel = new Label();
            label75 = new Label();
            label78 = new Label();
            RecoveryChemicalInputFractionLabel = new Label();
            label86 = new Label();
            label83 = new Label();
            StackExhaustSensiblePowerLabel = new Label();
            AppliedRecoveredHeatPowerLabel = new Label();
            HeatRecoveryPanel = new Panel();
            AirPreheaterRecoveryShareLabel = new Label();
            HeatRecoveryPanelLabel = new Label();
            label82 = new Label();
            label85 = new Label();
            HeatRecoveryInletPowerLabel = new Label();
            HeatRecoveryInletFractionLabel = new Label();
            label89 = new Label();
            label90 = new Label();
            label91 = new Label();
            TotalRecoveredHeatPowerLabel = new Label();
            EconomizerRecoveryShareLabel = new Label();
            TdsPanel = new Panel();
            label28 = new Label();
            TdsCarryoverLiqLabel = new Label();
            label27 = new Label();
            TdsQblowEffLabel = new Label();
            TdsPanelLabel = new Label();
            label81 = new Label();
            TdsPpmLabel = new Label();
            label88 = new Label();
            TdsQaLabel = new Label();
            label93 = new Label();
            label95 = new Label();
            TdsQblowSSLabel = new Label();
            TdsCondLabel = new Label();
            TdsLight = new CautionLight();
            MoistureKnob = new CircularKnob();
            FuelMoisturePanel = new Panel();
            MoistureValueLabel = new Label();
            AutoMoistureCheck = new CheckBox();
            FuelMoisturePanelLabel = new Label();
            MimicPanel = new Panel();
            MimicCanvas = new MimicCanvas();
            MimicAreasCheck = new CheckBox();
            MimicPanelLabel = new Label();
            WaterFeedValvePanel = new Panel();
            WaterFeedValvePanelLabel = new Label();
            WaterPurgeValvePanel = new Panel();
            WaterPurgeValvePanelLabel = new Label();
            ConsumptionValvePanel = new Panel();
            ConsumptionValvePanelLabel = new Label();
            FuelValvePanel = new Panel();
            FuelValvePanelLabel = new Label();
            IndicatorsPanel = new Panel();
            SupLight = new CautionLight();
            LtpLight = new CautionLight();
            FshLight = new CautionLight();
            IndicatorsPanelLabel = new Label();
            label9 = new Label();
            label1 = new Label();
            PurgePidDevice = new DeviceLight();
            LevelPidDevice = new DeviceLight();
            PressPidDevice = new DeviceLight();
            AirValvePanel = new Panel();
            AirFlowLabel = new Label();
            AirValvePanelLabel = new Label();
            AirFlowKnob = new CircularKnob();
            ControlsPanel = new Panel();
            label99 = new Label();
            AutoSpeedFansDevice = new DeviceLight();
            label92 = new Label();
            OxygenTrimDevice = new DeviceLight();
            label94 = new Label();
            AttemperatorTemperatureSetpoint = new Label();
            AttemperatorPidDevice = new DeviceLight();
            label64 = new Label();
            AttemperatorDevice = new DeviceLight();
            label42 = new Label();
            FeedwaterPumpDischargePressure = new Label();
            FeedwaterPumpDevice = new DeviceLight();
            label12 = new Label();
            AirCtrDevice = new DeviceLight();
            ControlsPanelLabel = new Label();
            FuelValveAssistPanel = new Panel();
            EffOutAssistLabel = new Label();
            FuelFlowAssistLabel = new Label();
            FuelValveAssistPanelLabel = new Label();
            FuelFlowAssistKnob = new CircularKnob();
            AirValveAssistPanel = new Panel();
            AirFlowAssistLabel = new Label();
            AirValveAssistPanelLabel = new Label();
            AirFlowAssistKnob = new CircularKnob();
            FuelFlowGaugeAssistPanel = new Panel();
            FuelFlowGaugeAssistPanelLabel = new Label();
            FuelFlowAssistGauge = new RadialGauge();
            AttemperatorPanel = new Panel();
            AttemperatorOutletTemperatureLabel = new Label();
            AttemperatorSprayFlowLabel = new Label();
            AttemperatorValveKnob = new CircularKnob();
            AttemperatorPanelLabel = new Label();
            DraftFanPanel = new Panel();
            VtiSpeedLabel = new Label();
            DraftFanPanelLabel = new Label();
            VtiSpeedKnob = new CircularKnob();
            AirFanPanel = new Panel();
            VtfSpeedLabel = new Label();
            AirFanPanelLabel = new Label();
            VtfSpeedKnob = new CircularKnob();
            StatusStrip.SuspendLayout();
            PressureGaugePanel.SuspendLayout();
            OptionsPanel.SuspendLayout();
            FuelFlowGaugePanel.SuspendLayout();
            CombustionPanel.SuspendLayout();
            PowerPanel.SuspendLayout();
            QualityPanel.SuspendLayout();
            ConsumptionPanel.SuspendLayout();
            ProductionPanel.SuspendLayout();
            DirectBoilerEfficiencyPanel.SuspendLayout();
            EconomizerPanel.SuspendLayout();
            ClampsPanel.SuspendLayout();
            BoilerEnergyLossesPanel.SuspendLayout();
            ThermalDutiesPanel.SuspendLayout();
            WaterLevelPanel.SuspendLayout();
            TransientPanel.SuspendLayout();
            SteamOutflowGaugePanel.SuspendLayout();
            TemperatureGaugePanel.SuspendLayout();
            AlarmsPanel.SuspendLayout();
            AirPreheaterPanel.SuspendLayout();
            HeatRecoveryPanel.SuspendLayout();
            TdsPanel.SuspendLayout();
            FuelMoisturePanel.SuspendLayout();
            MimicPanel.SuspendLayout();
            WaterFeedValvePanel.SuspendLayout();
            WaterPurgeValvePanel.SuspendLayout();
            ConsumptionValvePanel.SuspendLayout();
            FuelValvePanel.SuspendLayout();
            IndicatorsPanel.SuspendLayout();
            AirValvePanel.SuspendLayout();
            ControlsPanel.SuspendLayout();
            FuelValveAssistPanel.SuspendLayout();
            AirValveAssistPanel.SuspendLayout();
            FuelFlowGaugeAssistPanel.SuspendLayout();
            AttemperatorPanel.SuspendLayout();
            DraftFanPanel.SuspendLayout();
            AirFanPanel.SuspendLayout();
            SuspendLayout();
            // 
            // StartBt
            // 
            StartBt.BackColor = System.Drawing.Color.Honeydew;
            StartBt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            StartBt.FlatStyle = FlatStyle.Flat;
            StartBt.Image = (Image)resources.GetObject("StartBt.Image");
            StartBt.Location = new Point(14, 49);
            StartBt.Name = "StartBt";
            StartBt.Padding = new Padding(28, 0, 0, 0);
            StartBt.Size = new Size(150, 30);
            StartBt.TabIndex = 1;
            StartBt.Text = "Start";
            StartBt.TextImageRelation = TextImageRelation.ImageBeforeText;
            StartBt.UseVisualStyleBackColor = false;
            StartBt.Click += StartBt_Click;
            // 
            // PauseResumeBt
            // 
            PauseResumeBt.BackColor = System.Drawing.Color.LemonChiffon;
            PauseResumeBt.Enabled = false;
            PauseResumeBt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            PauseResumeBt.FlatStyle = FlatStyle.Flat;
            PauseResumeBt.Image = (Image)resources.GetObject("PauseResumeBt.Image");
            PauseResumeBt.Location = new Point(14, 84);
            PauseResumeBt.Name = "PauseResumeBt";
            PauseResumeBt.Padding = new Padding(28, 0, 0, 0);
            PauseResumeBt.Size = new Size(150, 30);
            PauseResumeBt.TabIndex = 2;
            PauseResumeBt.Text = "Pause";
            PauseResumeBt.TextImageRelation = TextImageRelation.ImageBeforeText;
            PauseResumeBt.UseVisualStyleBackColor = false;
            PauseResumeBt.Click += PauseResumeBt_Click;
            // 
            // QToWaterLabel
            // 
            QToWaterLabel.AutoSize = true;
            QToWaterLabel.Location = new Point(318, 101);
            QToWaterLabel.Margin = new Padding(3, 6, 3, 6);
            QToWaterLabel.Name = "QToWaterLabel";
            QToWaterLabel.Size = new Size(33, SimIntervalMs);
            QToWaterLabel.TabIndex = 10;
            QToWaterLabel.Text = "----";
            // 
            // TotalMassLabel
            // 
            TotalMassLabel.AutoSize = true;
            TotalMassLabel.Location = new Point(49, 352);
            TotalMassLabel.Margin = new Padding(3, 6, 3, 6);
            TotalMassLabel.Name = "TotalMassLabel";
            TotalMassLabel.Size = new Size(33, SimIntervalMs);
            TotalMassLabel.TabIndex = 11;
            TotalMassLabel.Text = "----";
            // 
            // label15
            // 
            label15.Location = new Point(3, 352);
            label15.Margin = new Padding(3, 6, 3, 6);
            label15.Name = "label15";
            label15.Size = new Size(40, SimIntervalMs);
            label15.TabIndex = 10;
            label15.Text = "Tot.:";
            label15.TextAlign = ContentAlignment.MiddleRight;
            // 
            // QualityGlobalLabel
            // 
            QualityGlobalLabel.AutoSize = true;
            QualityGlobalLabel.Location = new Point(318, 49);
            QualityGlobalLabel.Margin = new Padding(3, 6, 3, 6);
            QualityGlobalLabel.Name = "QualityGlobalLabel";
            QualityGlobalLabel.Size = new Size(33, SimIntervalMs);
            QualityGlobalLabel.TabIndex = 3;
            QualityGlobalLabel.Text = "----";
            // 
            // StatusStrip
            // 
            StatusStrip.BackColor = System.Drawing.Color.LightGray;
            StatusStrip.ImageScalingSize = new Size(SimIntervalMs, SimIntervalMs);
            StatusStrip.Items.AddRange(new ToolStripItem[] { StatusLabel, RunTimeLabel, SimTimeLabel, GuitimeLabel, StatusStripSpacerLabel });
            StatusStrip.Location = new Point(0, 1009);
            StatusStrip.Name = "StatusStrip";
            StatusStrip.Size = new Size(1902, 24);
            StatusStrip.TabIndex = 13;
            // 
            // StatusLabel
            // 
            StatusLabel.AutoSize = false;
            StatusLabel.Name = "StatusLabel";
            StatusLabel.Size = new Size(711, 18);
            StatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // RunTimeLabel
            // 
            RunTimeLabel.AutoSize = false;
            RunTimeLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            RunTimeLabel.Name = "RunTimeLabel";
            RunTimeLabel.Size = new Size(150, 18);
            // 
            // SimTimeLabel
            // 
            SimTimeLabel.AutoSize = false;
            SimTimeLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            SimTimeLabel.Name = "SimTimeLabel";
            SimTimeLabel.Size = new Size(150, 18);
            // 
            // GuitimeLabel
            // 
            GuitimeLabel.AutoSize = false;
            GuitimeLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            GuitimeLabel.Name = "GuitimeLabel";
            GuitimeLabel.Size = new Size(150, 18);
            // 
            // StatusStripSpacerLabel
            // 
            StatusStripSpacerLabel.AutoSize = false;
            StatusStripSpacerLabel.Name = "StatusStripSpacerLabel";
            StatusStripSpacerLabel.Size = new Size(711, 18);
            // 
            // SteamFlowLabel
            // 
            SteamFlowLabel.AutoSize = true;
            SteamFlowLabel.Font = new Font("Segoe UI", 9F);
            SteamFlowLabel.Location = new Point(160, 27);
            SteamFlowLabel.Margin = new Padding(3, 6, 3, 6);
            SteamFlowLabel.Name = "SteamFlowLabel";
            SteamFlowLabel.Size = new Size(33, SimIntervalMs);
            SteamFlowLabel.TabIndex = 2;
            SteamFlowLabel.Text = "----";
            // 
            // SaveDataCheck
            // 
            SaveDataCheck.AutoSize = true;
            SaveDataCheck.Cursor = Cursors.Hand;
            SaveDataCheck.Location = new Point(18, 399);
            SaveDataCheck.Name = "SaveDataCheck";
            SaveDataCheck.Size = new Size(140, 24);
            SaveDataCheck.TabIndex = 11;
            SaveDataCheck.Text = "Runtime capture";
            SaveDataCheck.UseVisualStyleBackColor = true;
            SaveDataCheck.CheckedChanged += SaveDataCheck_CheckedChanged;
            // 
            // WaterFeedLabel
            // 
            WaterFeedLabel.Location = new Point(0, 149);
            WaterFeedLabel.Margin = new Padding(3, 6, 3, 6);
            WaterFeedLabel.Name = "WaterFeedLabel";
            WaterFeedLabel.Size = new Size(120, SimIntervalMs);
            WaterFeedLabel.TabIndex = 6;
            WaterFeedLabel.Text = "----";
            WaterFeedLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // QualityGlobalBar
            // 
            QualityGlobalBar.BackgroundColor = System.Drawing.Color.White;
            QualityGlobalBar.BarColor = System.Drawing.Color.FromArgb(0, 139, 0);
            QualityGlobalBar.BigJumpFullRedrawFraction = 0.25D;
            QualityGlobalBar.BorderColor = System.Drawing.Color.DarkGray;
            QualityGlobalBar.CenterOrigin = false;
            QualityGlobalBar.DivisionColor = System.Drawing.Color.LightGray;
            QualityGlobalBar.Divisions = 10;
            QualityGlobalBar.HighSpeedRendering = true;
            QualityGlobalBar.IsVertical = false;
            QualityGlobalBar.Location = new Point(12, 53);
            QualityGlobalBar.Maximum = 100;
            QualityGlobalBar.MaxInvalidateRateHz = 60;
            QualityGlobalBar.Minimum = 0;
            QualityGlobalBar.Name = "QualityGlobalBar";
            QualityGlobalBar.PixelChangeThreshold = 1;
            QualityGlobalBar.Size = new Size(300, 12);
            QualityGlobalBar.TabIndex = 2;
            QualityGlobalBar.TipLineWidth = 1;
            QualityGlobalBar.UseGradient = false;
            QualityGlobalBar.UseTriangularGradient = false;
            QualityGlobalBar.Value = 0;
            // 
            // label25
            // 
            label25.AutoSize = true;
            label25.Location = new Point(12, 27);
            label25.Margin = new Padding(3, 6, 3, 6);
            label25.Name = "label25";
            label25.Size = new Size(102, SimIntervalMs);
            label25.TabIndex = 1;
            label25.Text = "Global quality";
            // 
            // AutoConsumptionCheck
            // 
            AutoConsumptionCheck.AutoSize = true;
            AutoConsumptionCheck.BackColor = System.Drawing.Color.WhiteSmoke;
            AutoConsumptionCheck.Cursor = Cursors.Hand;
            AutoConsumptionCheck.Location = new Point(46, 192);
            AutoConsumptionCheck.Name = "AutoConsumptionCheck";
            AutoConsumptionCheck.Size = new Size(63, 24);
            AutoConsumptionCheck.TabIndex = 2;
            AutoConsumptionCheck.Text = "Auto";
            AutoConsumptionCheck.UseVisualStyleBackColor = false;
            AutoConsumptionCheck.CheckedChanged += AutoConsumptionCheck_CheckedChanged;
            // 
            // PidTargetPressure
            // 
            PidTargetPressure.Cursor = Cursors.Hand;
            PidTargetPressure.Font = new Font("Segoe UI", 9F);
            PidTargetPressure.ForeColor = System.Drawing.Color.MidnightBlue;
            PidTargetPressure.Location = new Point(6, 248);
            PidTargetPressure.Margin = new Padding(3, 6, 3, 6);
            PidTargetPressure.Name = "PidTargetPressure";
            PidTargetPressure.Size = new Size(74, SimIntervalMs);
            PidTargetPressure.TabIndex = 14;
            PidTargetPressure.Text = "----";
            PidTargetPressure.TextAlign = ContentAlignment.MiddleCenter;
            PidTargetPressure.Click += PidTargetPressure_Click;
            // 
            // WaterPurgeLabel
            // 
            WaterPurgeLabel.Location = new Point(0, 149);
            WaterPurgeLabel.Margin = new Padding(3, 6, 3, 6);
            WaterPurgeLabel.Name = "WaterPurgeLabel";
            WaterPurgeLabel.Size = new Size(120, SimIntervalMs);
            WaterPurgeLabel.TabIndex = 9;
            WaterPurgeLabel.Text = "----";
            WaterPurgeLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ProdRateLabel
            // 
            ProdRateLabel.AutoSize = true;
            ProdRateLabel.BackColor = System.Drawing.Color.WhiteSmoke;
            ProdRateLabel.Location = new Point(318, 49);
            ProdRateLabel.Margin = new Padding(3, 6, 3, 6);
            ProdRateLabel.Name = "ProdRateLabel";
            ProdRateLabel.Size = new Size(33, SimIntervalMs);
            ProdRateLabel.TabIndex = 4;
            ProdRateLabel.Text = "----";
            // 
            // label31
            // 
            label31.Location = new Point(11, 175);
            label31.Margin = new Padding(3, 6, 3, 6);
            label31.Name = "label31";
            label31.Size = new Size(64, SimIntervalMs);
            label31.TabIndex = 12;
            label31.Text = "Pressure";
            label31.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ShowConfigBt
            // 
            ShowConfigBt.BackColor = System.Drawing.Color.LightCyan;
            ShowConfigBt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            ShowConfigBt.FlatStyle = FlatStyle.Flat;
            ShowConfigBt.Image = (Image)resources.GetObject("ShowConfigBt.Image");
            ShowConfigBt.Location = new Point(14, 14);
            ShowConfigBt.Name = "ShowConfigBt";
            ShowConfigBt.Padding = new Padding(8, 0, 0, 0);
            ShowConfigBt.Size = new Size(150, 30);
            ShowConfigBt.TabIndex = 0;
            ShowConfigBt.Text = "Configuration";
            ShowConfigBt.TextImageRelation = TextImageRelation.ImageBeforeText;
            ShowConfigBt.UseVisualStyleBackColor = false;
            ShowConfigBt.Click += ShowConfigBt_Click;
            // 
            // QtoWaterBar
            // 
            QtoWaterBar.BackgroundColor = System.Drawing.Color.White;
            QtoWaterBar.BarColor = System.Drawing.Color.DarkOrange;
            QtoWaterBar.BigJumpFullRedrawFraction = 0.25D;
            QtoWaterBar.BorderColor = System.Drawing.Color.DarkGray;
            QtoWaterBar.CenterOrigin = false;
            QtoWaterBar.DivisionColor = System.Drawing.Color.LightGray;
            QtoWaterBar.Divisions = 10;
            QtoWaterBar.HighSpeedRendering = true;
            QtoWaterBar.IsVertical = false;
            QtoWaterBar.Location = new Point(12, 104);
            QtoWaterBar.Maximum = 100;
            QtoWaterBar.MaxInvalidateRateHz = 60;
            QtoWaterBar.Minimum = 0;
            QtoWaterBar.Name = "QtoWaterBar";
            QtoWaterBar.PixelChangeThreshold = 1;
            QtoWaterBar.Size = new Size(300, 12);
            QtoWaterBar.TabIndex = 9;
            QtoWaterBar.TipLineWidth = 1;
            QtoWaterBar.UseGradient = false;
            QtoWaterBar.UseTriangularGradient = false;
            QtoWaterBar.Value = 0;
            // 
            // FuelFlowBaseLabel
            // 
            FuelFlowBaseLabel.Location = new Point(100, 210);
            FuelFlowBaseLabel.Margin = new Padding(3, 6, 3, 6);
            FuelFlowBaseLabel.Name = "FuelFlowBaseLabel";
            FuelFlowBaseLabel.Size = new Size(100, SimIntervalMs);
            FuelFlowBaseLabel.TabIndex = 6;
            FuelFlowBaseLabel.Text = "----";
            FuelFlowBaseLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // QCombBar
            // 
            QCombBar.BackgroundColor = System.Drawing.Color.White;
            QCombBar.BarColor = System.Drawing.Color.DarkOrange;
            QCombBar.BigJumpFullRedrawFraction = 0.25D;
            QCombBar.BorderColor = System.Drawing.Color.DarkGray;
            QCombBar.CenterOrigin = false;
            QCombBar.DivisionColor = System.Drawing.Color.LightGray;
            QCombBar.Divisions = 10;
            QCombBar.HighSpeedRendering = true;
            QCombBar.IsVertical = false;
            QCombBar.Location = new Point(12, 53);
            QCombBar.Maximum = 100;
            QCombBar.MaxInvalidateRateHz = 60;
            QCombBar.Minimum = 0;
            QCombBar.Name = "QCombBar";
            QCombBar.PixelChangeThreshold = 1;
            QCombBar.Size = new Size(300, 12);
            QCombBar.TabIndex = 4;
            QCombBar.TipLineWidth = 1;
            QCombBar.UseGradient = false;
            QCombBar.UseTriangularGradient = false;
            QCombBar.Value = 0;
            // 
            // QualityOutletBar
            // 
            QualityOutletBar.BackgroundColor = System.Drawing.Color.White;
            QualityOutletBar.BarColor = System.Drawing.Color.FromArgb(0, 139, 0);
            QualityOutletBar.BigJumpFullRedrawFraction = 0.25D;
            QualityOutletBar.BorderColor = System.Drawing.Color.DarkGray;
            QualityOutletBar.CenterOrigin = false;
            QualityOutletBar.DivisionColor = System.Drawing.Color.LightGray;
            QualityOutletBar.Divisions = 10;
            QualityOutletBar.HighSpeedRendering = true;
            QualityOutletBar.IsVertical = false;
            QualityOutletBar.Location = new Point(12, 100);
            QualityOutletBar.Maximum = 100;
            QualityOutletBar.MaxInvalidateRateHz = 60;
            QualityOutletBar.Minimum = 0;
            QualityOutletBar.Name = "QualityOutletBar";
            QualityOutletBar.PixelChangeThreshold = 1;
            QualityOutletBar.Size = new Size(300, 12);
            QualityOutletBar.TabIndex = 5;
            QualityOutletBar.TipLineWidth = 1;
            QualityOutletBar.UseGradient = false;
            QualityOutletBar.UseTriangularGradient = false;
            QualityOutletBar.Value = 0;
            // 
            // EffOutBaseLabel
            // 
            EffOutBaseLabel.Location = new Point(0, 210);
            EffOutBaseLabel.Margin = new Padding(3, 6, 3, 6);
            EffOutBaseLabel.Name = "EffOutBaseLabel";
            EffOutBaseLabel.Size = new Size(100, SimIntervalMs);
            EffOutBaseLabel.TabIndex = 4;
            EffOutBaseLabel.Text = "----";
            EffOutBaseLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // EtaCombLabel
            // 
            EtaCombLabel.AutoSize = true;
            EtaCombLabel.Location = new Point(318, 78);
            EtaCombLabel.Margin = new Padding(3, 6, 3, 6);
            EtaCombLabel.Name = "EtaCombLabel";
            EtaCombLabel.Size = new Size(33, SimIntervalMs);
            EtaCombLabel.TabIndex = 8;
            EtaCombLabel.Text = "----";
            // 
            // label2
            // 
            label2.Location = new Point(132, 78);
            label2.Margin = new Padding(3, 6, 3, 6);
            label2.Name = "label2";
            label2.Size = new Size(180, SimIntervalMs);
            label2.TabIndex = 7;
            label2.Text = "Rel./chem. (η):";
            label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // QCombLabel
            // 
            QCombLabel.AutoSize = true;
            QCombLabel.Location = new Point(318, 49);
            QCombLabel.Margin = new Padding(3, 6, 3, 6);
            QCombLabel.Name = "QCombLabel";
            QCombLabel.Size = new Size(33, SimIntervalMs);
            QCombLabel.TabIndex = 5;
            QCombLabel.Text = "----";
            // 
            // ProdRateBar
            // 
            ProdRateBar.BackgroundColor = System.Drawing.Color.White;
            ProdRateBar.BarColor = System.Drawing.Color.DarkOrange;
            ProdRateBar.BigJumpFullRedrawFraction = 0.25D;
            ProdRateBar.BorderColor = System.Drawing.Color.DarkGray;
            ProdRateBar.CenterOrigin = false;
            ProdRateBar.DivisionColor = System.Drawing.Color.LightGray;
            ProdRateBar.Divisions = 10;
            ProdRateBar.HighSpeedRendering = true;
            ProdRateBar.IsVertical = false;
            ProdRateBar.Location = new Point(12, 53);
            ProdRateBar.Maximum = 100;
            ProdRateBar.MaxInvalidateRateHz = 60;
            ProdRateBar.Minimum = 0;
            ProdRateBar.Name = "ProdRateBar";
            ProdRateBar.PixelChangeThreshold = 1;
            ProdRateBar.Size = new Size(300, 12);
            ProdRateBar.TabIndex = 3;
            ProdRateBar.TipLineWidth = 1;
            ProdRateBar.UseGradient = false;
            ProdRateBar.UseTriangularGradient = false;
            ProdRateBar.Value = 0;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 27);
            label3.Margin = new Padding(3, 6, 3, 6);
            label3.Name = "label3";
            label3.Size = new Size(111, SimIntervalMs);
            label3.TabIndex = 0;
            label3.Text = "Production rate";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(12, 27);
            label4.Margin = new Padding(3, 6, 3, 6);
            label4.Name = "label4";
            label4.Size = new Size(200, SimIntervalMs);
            label4.TabIndex = 1;
            label4.Text = "Released power (Q released)";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(12, 78);
            label5.Margin = new Padding(3, 6, 3, 6);
            label5.Name = "label5";
            label5.Size = new Size(192, SimIntervalMs);
            label5.TabIndex = 6;
            label5.Text = "Applied evaporation power";
            // 
            // label50
            // 
            label50.Location = new Point(282, 124);
            label50.Margin = new Padding(3, 6, 3, 6);
            label50.Name = "label50";
            label50.Size = new Size(30, SimIntervalMs);
            label50.TabIndex = 17;
            label50.Text = "λ:";
            label50.TextAlign = ContentAlignment.MiddleRight;
            // 
            // LambdaEffLabel
            // 
            LambdaEffLabel.AutoSize = true;
            LambdaEffLabel.Location = new Point(318, 124);
            LambdaEffLabel.Margin = new Padding(3, 6, 3, 6);
            LambdaEffLabel.Name = "LambdaEffLabel";
            LambdaEffLabel.Size = new Size(33, SimIntervalMs);
            LambdaEffLabel.TabIndex = 18;
            LambdaEffLabel.Text = "----";
            // 
            // label57
            // 
            label57.Location = new Point(152, 124);
            label57.Margin = new Padding(3, 6, 3, 6);
            label57.Name = "label57";
            label57.Size = new Size(40, SimIntervalMs);
            label57.TabIndex = 13;
            label57.Text = "Air:";
            label57.TextAlign = ContentAlignment.MiddleRight;
            // 
            // ChEffLabel
            // 
            ChEffLabel.AutoSize = true;
            ChEffLabel.Location = new Point(318, 111);
            ChEffLabel.Margin = new Padding(3, 6, 3, 6);
            ChEffLabel.Name = "ChEffLabel";
            ChEffLabel.Size = new Size(33, SimIntervalMs);
            ChEffLabel.TabIndex = 16;
            ChEffLabel.Text = "----";
            // 
            // label51
            // 
            label51.Location = new Point(192, 111);
            label51.Margin = new Padding(3, 6, 3, 6);
            label51.Name = "label51";
            label51.Size = new Size(120, SimIntervalMs);
            label51.TabIndex = 15;
            label51.Text = "Heat cap. of gas:";
            label51.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label53
            // 
            label53.Location = new Point(6, 124);
            label53.Margin = new Padding(3, 6, 3, 6);
            label53.Name = "label53";
            label53.Size = new Size(44, SimIntervalMs);
            label53.TabIndex = 11;
            label53.Text = "Fuel:";
            label53.TextAlign = ContentAlignment.MiddleRight;
            // 
            // MdotFuelLabel
            // 
            MdotFuelLabel.AutoSize = true;
            MdotFuelLabel.Location = new Point(56, 124);
            MdotFuelLabel.Margin = new Padding(3, 6, 3, 6);
            MdotFuelLabel.Name = "MdotFuelLabel";
            MdotFuelLabel.Size = new Size(33, SimIntervalMs);
            MdotFuelLabel.TabIndex = 12;
            MdotFuelLabel.Text = "----";
            // 
            // MdotAirLabel
            // 
            MdotAirLabel.AutoSize = true;
            MdotAirLabel.Location = new Point(198, 124);
            MdotAirLabel.Margin = new Padding(3, 6, 3, 6);
            MdotAirLabel.Name = "MdotAirLabel";
            MdotAirLabel.Size = new Size(33, SimIntervalMs);
            MdotAirLabel.TabIndex = 14;
            MdotAirLabel.Text = "----";
            // 
            // LastO2DryLabel
            // 
            LastO2DryLabel.AutoSize = true;
            LastO2DryLabel.Location = new Point(318, 27);
            LastO2DryLabel.Margin = new Padding(3, 6, 3, 6);
            LastO2DryLabel.Name = "LastO2DryLabel";
            LastO2DryLabel.Size = new Size(33, SimIntervalMs);
            LastO2DryLabel.TabIndex = 10;
            LastO2DryLabel.Text = "----";
            // 
            // label23
            // 
            label23.Location = new Point(212, 27);
            label23.Margin = new Padding(3, 6, 3, 6);
            label23.Name = "label23";
            label23.Size = new Size(100, SimIntervalMs);
            label23.TabIndex = 9;
            label23.Text = "O₂ in stack:";
            label23.TextAlign = ContentAlignment.MiddleRight;
            // 
            // LastCO2DryLabel
            // 
            LastCO2DryLabel.AutoSize = true;
            LastCO2DryLabel.Location = new Point(128, 27);
            LastCO2DryLabel.Margin = new Padding(3, 6, 3, 6);
            LastCO2DryLabel.Name = "LastCO2DryLabel";
            LastCO2DryLabel.Size = new Size(33, SimIntervalMs);
            LastCO2DryLabel.TabIndex = 8;
            LastCO2DryLabel.Text = "----";
            // 
            // label32
            // 
            label32.Location = new Point(22, 27);
            label32.Margin = new Padding(3, 6, 3, 6);
            label32.Name = "label32";
            label32.Size = new Size(100, SimIntervalMs);
            label32.TabIndex = 7;
            label32.Text = "CO₂ in stack:";
            label32.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            label7.Location = new Point(212, 27);
            label7.Margin = new Padding(3, 6, 3, 6);
            label7.Name = "label7";
            label7.Size = new Size(100, SimIntervalMs);
            label7.TabIndex = 2;
            label7.Text = "Chemical power:";
            label7.TextAlign = ContentAlignment.MiddleRight;
            // 
            // FuelPowerLabel
            // 
            FuelPowerLabel.AutoSize = true;
            FuelPowerLabel.Location = new Point(318, 27);
            FuelPowerLabel.Margin = new Padding(3, 6, 3, 6);
            FuelPowerLabel.Name = "FuelPowerLabel";
            FuelPowerLabel.Size = new Size(33, SimIntervalMs);
            FuelPowerLabel.TabIndex = 3;
            FuelPowerLabel.Text = "----";
            // 
            // label40
            // 
            label40.Location = new Point(3, 114);
            label40.Margin = new Padding(3, 6, 3, 6);
            label40.Name = "label40";
            label40.Size = new Size(141, SimIntervalMs);
            label40.TabIndex = 7;
            label40.Text = "Total to fluid:";
            label40.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label37
            // 
            label37.Location = new Point(6, 27);
            label37.Margin = new Padding(3, 6, 3, 6);
            label37.Name = "label37";
            InitializeComponentPart2();
            InitializeComponentPart3();
            InitializeComponentPart4();
            InitializeComponentPart5();
            InitializeComponentPart6();
        }
    }
}
