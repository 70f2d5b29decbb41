namespace Sollania
{
    public partial class MainForm
    {
        private void InitializeComponentPart3()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.OpenScopesBt.Name = "OpenScopesBt";
            this.OpenScopesBt.Padding = new System.Windows.Forms.Padding(24, 0, 0, 0);
            this.OpenScopesBt.Size = new System.Drawing.Size(150, 30);
            this.OpenScopesBt.TabIndex = 4;
            this.OpenScopesBt.Text = "Scopes";
            this.OpenScopesBt.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.OpenScopesBt.UseVisualStyleBackColor = false;
            this.OpenScopesBt.Click += new System.EventHandler(this.ScopeBt_Click);
            // 
            // SnapshotBt
            // 
            this.SnapshotBt.BackColor = System.Drawing.Color.Cornsilk;
            this.SnapshotBt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.SnapshotBt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SnapshotBt.Image = (System.Drawing.Image)resources.GetObject("SnapshotBt.Image");
            this.SnapshotBt.Location = new System.Drawing.Point(14, 189);
            this.SnapshotBt.Name = "SnapshotBt";
            this.SnapshotBt.Padding = new System.Windows.Forms.Padding(SimIntervalMs, 0, 0, 0);
            this.SnapshotBt.Size = new System.Drawing.Size(150, 30);
            this.SnapshotBt.TabIndex = 5;
            this.SnapshotBt.Text = "Snapshot";
            this.SnapshotBt.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.SnapshotBt.UseVisualStyleBackColor = false;
            this.SnapshotBt.Click += new System.EventHandler(this.SnapshotBt_Click);
            // 
            // PanelVisibilityBt
            // 
            this.PanelVisibilityBt.BackColor = System.Drawing.Color.PapayaWhip;
            this.PanelVisibilityBt.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.PanelVisibilityBt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PanelVisibilityBt.Image = (System.Drawing.Image)resources.GetObject("PanelVisibilityBt.Image");
            this.PanelVisibilityBt.Location = new System.Drawing.Point(14, 119);
            this.PanelVisibilityBt.Name = "PanelVisibilityBt";
            this.PanelVisibilityBt.Padding = new System.Windows.Forms.Padding(24, 0, 0, 0);
            this.PanelVisibilityBt.Size = new System.Drawing.Size(150, 30);
            this.PanelVisibilityBt.TabIndex = 3;
            this.PanelVisibilityBt.Text = "Panels";
            this.PanelVisibilityBt.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.PanelVisibilityBt.UseVisualStyleBackColor = false;
            this.PanelVisibilityBt.Click += new System.EventHandler(this.PanelVisibilityBt_Click);

            // 
            // PressureAlarm
            // 
            this.PressureAlarm.BackColor = System.Drawing.Color.Transparent;
            this.PressureAlarm.Bezel = 3;
            this.PressureAlarm.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.PressureAlarm.ForeColor = System.Drawing.Color.Black;
            this.PressureAlarm.GlowColor = System.Drawing.Color.Empty;
            this.PressureAlarm.GlowRadius = 10;
            this.PressureAlarm.Location = new System.Drawing.Point(2, 29);
            this.PressureAlarm.Name = "PressureAlarm";
            this.PressureAlarm.OffIntensityFactor = 0.2395D;
            this.PressureAlarm.Size = new System.Drawing.Size(145, 40);
            this.PressureAlarm.TabIndex = 0;
            this.PressureAlarm.Text = "PRESSURE";
            this.PressureAlarm.WarningBackColor = System.Drawing.Color.FromArgb(195, 185, 0);
            // 
            // FuelFlowGaugePanel
            // 
            this.FuelFlowGaugePanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.FuelFlowGaugePanel.Controls.Add(this.FuelFlowGaugePanelLabel);
            this.FuelFlowGaugePanel.Controls.Add(this.FuelFlowGauge);
            this.FuelFlowGaugePanel.Location = new System.Drawing.Point(200, 390);
            this.FuelFlowGaugePanel.Name = "FuelFlowGaugePanel";
            this.FuelFlowGaugePanel.Size = new System.Drawing.Size(150, 180);
            this.FuelFlowGaugePanel.TabIndex = 18;
            // 
            // FuelFlowGaugePanelLabel
            // 
            this.FuelFlowGaugePanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.FuelFlowGaugePanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.FuelFlowGaugePanelLabel.Location = new System.Drawing.Point(0, 0);
            this.FuelFlowGaugePanelLabel.Name = "FuelFlowGaugePanelLabel";
            this.FuelFlowGaugePanelLabel.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.FuelFlowGaugePanelLabel.TabIndex = 0;
            this.FuelFlowGaugePanelLabel.Text = "Fuel Flow (Base)";
            this.FuelFlowGaugePanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FuelFlowGaugePanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // CombustionPanel
            // 
            this.CombustionPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CombustionPanel.Controls.Add(this.LastFgVdotLabel);
            this.CombustionPanel.Controls.Add(this.label84);
            this.CombustionPanel.Controls.Add(this.LastFgMdotLabel);
            this.CombustionPanel.Controls.Add(this.label80);
            this.CombustionPanel.Controls.Add(this.CombustionPanelLabel);
            this.CombustionPanel.Controls.Add(this.ChEffLabel);
            this.CombustionPanel.Controls.Add(this.label51);
            this.CombustionPanel.Controls.Add(this.LastO2DryLabel);
            this.CombustionPanel.Controls.Add(this.label23);
            this.CombustionPanel.Controls.Add(this.LastCO2DryLabel);
            this.CombustionPanel.Controls.Add(this.label32);
            this.CombustionPanel.Location = new System.Drawing.Point(430, 860);
            this.CombustionPanel.Name = "CombustionPanel";
            this.CombustionPanel.Size = new System.Drawing.Size(420, 140);
            this.CombustionPanel.TabIndex = 7;
            // 
            // LastFgVdotLabel
            // 
            this.LastFgVdotLabel.AutoSize = true;
            this.LastFgVdotLabel.Location = new System.Drawing.Point(318, 59);
            this.LastFgVdotLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.LastFgVdotLabel.Name = "LastFgVdotLabel";
            this.LastFgVdotLabel.Size = new System.Drawing.Size(33, 40);
            this.LastFgVdotLabel.TabIndex = 39;
            this.LastFgVdotLabel.Text = "----\r\n----";
            // 
            // label84
            // 
            this.label84.Location = new System.Drawing.Point(212, 69);
            this.label84.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label84.Name = "label84";
            this.label84.Size = new System.Drawing.Size(100, SimIntervalMs);
            this.label84.TabIndex = 38;
            this.label84.Text = "Vol. flow rate:";
            this.label84.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LastFgMdotLabel
            // 
            this.LastFgMdotLabel.AutoSize = true;
            this.LastFgMdotLabel.Location = new System.Drawing.Point(101, 59);
            this.LastFgMdotLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.LastFgMdotLabel.Name = "LastFgMdotLabel";
            this.LastFgMdotLabel.Size = new System.Drawing.Size(33, 40);
            this.LastFgMdotLabel.TabIndex = 37;
            this.LastFgMdotLabel.Text = "----\r\n----";
            // 
            // label80
            // 
            this.label80.Location = new System.Drawing.Point(5, 59);
            this.label80.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label80.Name = "label80";
            this.label80.Size = new System.Drawing.Size(90, 40);
            this.label80.TabIndex = 36;
            this.label80.Text = "Mass flow rate:";
            this.label80.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CombustionPanelLabel
            // 
            this.CombustionPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.CombustionPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.CombustionPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.CombustionPanelLabel.Name = "CombustionPanelLabel";
            this.CombustionPanelLabel.Size = new System.Drawing.Size(420, SimIntervalMs);
            this.CombustionPanelLabel.TabIndex = 0;
            this.CombustionPanelLabel.Text = "Combustion";
            this.CombustionPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.CombustionPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // FlmLight
            // 
            this.FlmLight.BackColor = System.Drawing.Color.Transparent;
            this.FlmLight.Bezel = 4;
            this.FlmLight.CornerRadius = 4;
            this.FlmLight.EnableBlink = false;
            this.FlmLight.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.FlmLight.ForeColor = System.Drawing.Color.Black;
            this.FlmLight.GlowColor = System.Drawing.Color.Empty;
            this.FlmLight.GlowRadius = 5;
            this.FlmLight.Location = new System.Drawing.Point(4, 24);
            this.FlmLight.Name = "FlmLight";
            this.FlmLight.OffIntensityFactor = 0.2885D;
            this.FlmLight.ResetOnClick = false;
            this.FlmLight.Size = new System.Drawing.Size(66, 36);
            this.FlmLight.TabIndex = 0;
            this.FlmLight.Text = "FLM";
            this.FlmLight.WarningBackColor = System.Drawing.Color.FromArgb(196, 116, 249);
            // 
            // FuelFlowBaseKnob
            // 
            this.FuelFlowBaseKnob.BackColor = System.Drawing.Color.Transparent;
            this.FuelFlowBaseKnob.BezelInnerColor = System.Drawing.Color.White;
            this.FuelFlowBaseKnob.BezelOuterColor = System.Drawing.Color.WhiteSmoke;
            this.FuelFlowBaseKnob.CenterColor = System.Drawing.Color.FromArgb(255, 239, 206);
            this.FuelFlowBaseKnob.CenterEdgeColor = System.Drawing.Color.FromArgb(204, 199, 176);
            this.FuelFlowBaseKnob.Location = new System.Drawing.Point(0, 22);
            this.FuelFlowBaseKnob.MajorTickInnerRadius = 0.94F;
            this.FuelFlowBaseKnob.MajorTickOuterRadius = 1.07F;
            this.FuelFlowBaseKnob.MarkerColor = System.Drawing.Color.FromArgb(137, 86, 0);
            this.FuelFlowBaseKnob.MarkerInnerRadius = 0.43F;
            this.FuelFlowBaseKnob.MarkerOuterRadius = 0.7F;
            this.FuelFlowBaseKnob.Maximum = 300;
            this.FuelFlowBaseKnob.MetalModulationFrequency = 4;
            this.FuelFlowBaseKnob.MetalTextureStrength = 0.4F;
            this.FuelFlowBaseKnob.MinorTickOuterRadius = 0.99F;
            this.FuelFlowBaseKnob.Name = "FuelFlowBaseKnob";
            this.FuelFlowBaseKnob.RingHighlightColor = System.Drawing.Color.WhiteSmoke;
            this.FuelFlowBaseKnob.RingShadowColor = System.Drawing.Color.FromArgb(250, 250, 250);
            this.FuelFlowBaseKnob.ShowValue = true;
            this.FuelFlowBaseKnob.Size = new System.Drawing.Size(200, 200);
            this.FuelFlowBaseKnob.TabIndex = 35;
            this.FuelFlowBaseKnob.UseCustomValueFont = true;
            this.FuelFlowBaseKnob.ValueFont = new System.Drawing.Font("Lucida Console", 10F);
            this.FuelFlowBaseKnob.ValueChanged += new System.EventHandler(this.FuelFlowKnob_Scroll);
            // 
            // PowerPanel
            // 
            this.PowerPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.PowerPanel.Controls.Add(this.PowerPanelLabel);
            this.PowerPanel.Controls.Add(this.FuelPowerLabel);
            this.PowerPanel.Controls.Add(this.EtaCombLabel);
            this.PowerPanel.Controls.Add(this.label7);
            this.PowerPanel.Controls.Add(this.QToWaterLabel);
            this.PowerPanel.Controls.Add(this.label50);
            this.PowerPanel.Controls.Add(this.label5);
            this.PowerPanel.Controls.Add(this.LambdaEffLabel);
            this.PowerPanel.Controls.Add(this.label4);
            this.PowerPanel.Controls.Add(this.label57);
            this.PowerPanel.Controls.Add(this.QtoWaterBar);
            this.PowerPanel.Controls.Add(this.QCombLabel);
            this.PowerPanel.Controls.Add(this.MdotAirLabel);
            this.PowerPanel.Controls.Add(this.label2);
            this.PowerPanel.Controls.Add(this.label53);
            this.PowerPanel.Controls.Add(this.MdotFuelLabel);
            this.PowerPanel.Controls.Add(this.QCombBar);
            this.PowerPanel.Location = new System.Drawing.Point(850, 860);
            this.PowerPanel.Name = "PowerPanel";
            this.PowerPanel.Size = new System.Drawing.Size(420, 150);
            this.PowerPanel.TabIndex = 8;
            // 
            // PowerPanelLabel
            // 
            this.PowerPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.PowerPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.PowerPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.PowerPanelLabel.Name = "PowerPanelLabel";
            this.PowerPanelLabel.Size = new System.Drawing.Size(420, SimIntervalMs);
            this.PowerPanelLabel.TabIndex = 0;
            this.PowerPanelLabel.Text = "Power";
            this.PowerPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.PowerPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // QualityPanel
            // 
            this.QualityPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.QualityPanel.Controls.Add(this.QualityPanelLabel);
            this.QualityPanel.Controls.Add(this.label25);
            this.QualityPanel.Controls.Add(this.QualityGlobalBar);
            this.QualityPanel.Controls.Add(this.SHxoutLabel);
            this.QualityPanel.Controls.Add(this.QualityOutletBar);
            this.QualityPanel.Controls.Add(this.QualityGlobalLabel);
            this.QualityPanel.Controls.Add(this.QualityOutletLabel);
            this.QualityPanel.Controls.Add(this.label66);
            this.QualityPanel.Controls.Add(this.label6);
            this.QualityPanel.Location = new System.Drawing.Point(380, 480);
            this.QualityPanel.Name = "QualityPanel";
            this.QualityPanel.Size = new System.Drawing.Size(420, 155);
            this.QualityPanel.TabIndex = 6;
            // 
            // QualityPanelLabel
            // 
            this.QualityPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.QualityPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.QualityPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.QualityPanelLabel.Name = "QualityPanelLabel";
            this.QualityPanelLabel.Size = new System.Drawing.Size(420, SimIntervalMs);
            this.QualityPanelLabel.TabIndex = 0;
            this.QualityPanelLabel.Text = "Steam Quality";
            this.QualityPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.QualityPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // ConsumptionPanel
            // 
            this.ConsumptionPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ConsumptionPanel.Controls.Add(this.FactoryBoundaryAuthorityLabel);
            this.ConsumptionPanel.Controls.Add(this.FactoryBoundaryPressureLabel);
            this.ConsumptionPanel.Controls.Add(this.RemotePlantConnectionLabel);
            this.ConsumptionPanel.Controls.Add(this.label68);
            this.ConsumptionPanel.Controls.Add(this.label69);
            this.ConsumptionPanel.Controls.Add(this.HeaderMdotOutText);
            this.ConsumptionPanel.Controls.Add(this.HeaderMdotInText);
            this.ConsumptionPanel.Controls.Add(this.label67);
            this.ConsumptionPanel.Controls.Add(this.label55);
            this.ConsumptionPanel.Controls.Add(this.HeaderLineDeltaPLabel);
            this.ConsumptionPanel.Controls.Add(this.HeaderBackPressureLabel);
            this.ConsumptionPanel.Controls.Add(this.label10);
            this.ConsumptionPanel.Controls.Add(this.ConsumptionPanelLabel);
            this.ConsumptionPanel.Controls.Add(this.SteamFlowLabel);
            this.ConsumptionPanel.Location = new System.Drawing.Point(580, 90);
            this.ConsumptionPanel.Name = "ConsumptionPanel";
            this.ConsumptionPanel.Size = new System.Drawing.Size(260, 250);
            this.ConsumptionPanel.TabIndex = 9;
            // 
            // label68
            // 
            this.label68.Location = new System.Drawing.Point(34, 143);
            this.label68.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label68.Name = "label68";
            this.label68.Size = new System.Drawing.Size(120, SimIntervalMs);
            this.label68.TabIndex = 9;
            this.label68.Text = "Header mass out:";
            this.label68.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label69
            // 
            this.label69.Location = new System.Drawing.Point(34, 114);
            this.label69.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label69.Name = "label69";
            this.label69.Size = new System.Drawing.Size(120, SimIntervalMs);
            this.label69.TabIndex = 7;
            this.label69.Text = "Header mass in:";
            this.label69.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // HeaderMdotOutText
            // 
            this.HeaderMdotOutText.AutoSize = true;
            this.HeaderMdotOutText.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.HeaderMdotOutText.Location = new System.Drawing.Point(160, 143);
            this.HeaderMdotOutText.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.HeaderMdotOutText.Name = "HeaderMdotOutText";
            this.HeaderMdotOutText.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.HeaderMdotOutText.TabIndex = 10;
            this.HeaderMdotOutText.Text = "----";
            // 
            // HeaderMdotInText
            // 
            this.HeaderMdotInText.AutoSize = true;
            this.HeaderMdotInText.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.HeaderMdotInText.Location = new System.Drawing.Point(160, 114);
            this.HeaderMdotInText.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.HeaderMdotInText.Name = "HeaderMdotInText";
            this.HeaderMdotInText.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.HeaderMdotInText.TabIndex = 8;
            this.HeaderMdotInText.Text = "----";
            // 
            // label67
            // 
            this.label67.Location = new System.Drawing.Point(34, 56);
            this.label67.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label67.Name = "label67";
            this.label67.Size = new System.Drawing.Size(120, SimIntervalMs);
            this.label67.TabIndex = 3;
            this.label67.Text = "Header line ΔP:";
            this.label67.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label55
            // 
            this.label55.Location = new System.Drawing.Point(34, 85);
            this.label55.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label55.Name = "label55";
            this.label55.Size = new System.Drawing.Size(120, SimIntervalMs);
            this.label55.TabIndex = 5;
            this.label55.Text = "Header back P:";
            this.label55.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // HeaderLineDeltaPLabel
            // 
            this.HeaderLineDeltaPLabel.AutoSize = true;
            this.HeaderLineDeltaPLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.HeaderLineDeltaPLabel.Location = new System.Drawing.Point(160, 56);
            this.HeaderLineDeltaPLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.HeaderLineDeltaPLabel.Name = "HeaderLineDeltaPLabel";
            this.HeaderLineDeltaPLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.HeaderLineDeltaPLabel.TabIndex = 4;
            this.HeaderLineDeltaPLabel.Text = "----";
            // 
            // HeaderBackPressureLabel
            // 
            this.HeaderBackPressureLabel.AutoSize = true;
            this.HeaderBackPressureLabel.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.HeaderBackPressureLabel.Location = new System.Drawing.Point(160, 85);
            this.HeaderBackPressureLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.HeaderBackPressureLabel.Name = "HeaderBackPressureLabel";
            this.HeaderBackPressureLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.HeaderBackPressureLabel.TabIndex = 6;
            this.HeaderBackPressureLabel.Text = "----";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(4, 27);
            this.label10.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.label10.TabIndex = 1;
            this.label10.Text = "Effective steam flow:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ConsumptionPanelLabel
            // 
            this.ConsumptionPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.ConsumptionPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ConsumptionPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.ConsumptionPanelLabel.Name = "ConsumptionPanelLabel";
            this.ConsumptionPanelLabel.Size = new System.Drawing.Size(260, SimIntervalMs);
            this.ConsumptionPanelLabel.TabIndex = 0;
            this.ConsumptionPanelLabel.Text = "Consumption Simulation";
            this.ConsumptionPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ConsumptionPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // SteamFlowTHLabel
            // 
            this.SteamFlowTHLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.SteamFlowTHLabel.Location = new System.Drawing.Point(0, 166);
            this.SteamFlowTHLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.SteamFlowTHLabel.Name = "SteamFlowTHLabel";
            this.SteamFlowTHLabel.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.SteamFlowTHLabel.TabIndex = 37;
            this.SteamFlowTHLabel.Text = "----";
            this.SteamFlowTHLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SteamValveKnob
            // 
            this.SteamValveKnob.BackColor = System.Drawing.Color.Transparent;
            this.SteamValveKnob.BezelInnerColor = System.Drawing.Color.White;
            this.SteamValveKnob.BezelOuterColor = System.Drawing.Color.WhiteSmoke;
            this.SteamValveKnob.CenterCircleRadius = 0.44F;
            this.SteamValveKnob.CenterColor = System.Drawing.Color.FromArgb(209, 250, 229);
            this.SteamValveKnob.CenterEdgeColor = System.Drawing.Color.FromArgb(175, 205, 196);
            this.SteamValveKnob.KnobOuterRadius = 0.44F;
            this.SteamValveKnob.Location = new System.Drawing.Point(0, 22);
            this.SteamValveKnob.MajorTickInnerRadius = 0.84F;
            this.SteamValveKnob.MajorTickOuterRadius = 1.0F;
            this.SteamValveKnob.MarkerColor = System.Drawing.Color.FromArgb(0, 113, 39);
            this.SteamValveKnob.MarkerInnerRadius = 0.48F;
            this.SteamValveKnob.MarkerOuterRadius = 0.78F;
            this.SteamValveKnob.MarkerThickness = 2F;
            this.SteamValveKnob.Maximum = 300;
            this.SteamValveKnob.MetalModulationFrequency = 4;
            this.SteamValveKnob.MetalRingInnerRadius = 0.44F;
            this.SteamValveKnob.MetalRingOuterRadius = 0.78F;
            this.SteamValveKnob.MetalTextureStrength = 0.4F;
            this.SteamValveKnob.MinorTickInnerRadius = 0.92F;
            this.SteamValveKnob.MinorTickOuterRadius = 0.84F;
            this.SteamValveKnob.Name = "SteamValveKnob";
            this.SteamValveKnob.PaddingFactor = 0F;
            this.SteamValveKnob.RingHighlightColor = System.Drawing.Color.WhiteSmoke;
            this.SteamValveKnob.RingShadowColor = System.Drawing.Color.FromArgb(250, 250, 250);
            this.SteamValveKnob.ShowLabels = false;
            this.SteamValveKnob.ShowValue = true;
            this.SteamValveKnob.Size = new System.Drawing.Size(150, 150);
            this.SteamValveKnob.TabIndex = 36;
            this.SteamValveKnob.UseCustomValueFont = true;
            this.SteamValveKnob.ValueFont = new System.Drawing.Font("Lucida Console", 9F);
            this.SteamValveKnob.ValueChanged += new System.EventHandler(this.SteamValveKnob_Scroll);
            // 
            // ProductionPanel
            // 
            this.ProductionPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ProductionPanel.Controls.Add(this.SteamToFuelRatioLabel);
            this.ProductionPanel.Controls.Add(this.label38);
            this.ProductionPanel.Controls.Add(this.label52);
            this.ProductionPanel.Controls.Add(this.ProductionPanelLabel);
            this.ProductionPanel.Controls.Add(this.SteamAccumRateLabel);
            this.ProductionPanel.Controls.Add(this.label3);
            this.ProductionPanel.Controls.Add(this.CarryoverLabel);
            this.ProductionPanel.Controls.Add(this.ProdRateLabel);
            this.ProductionPanel.Controls.Add(this.label18);
            this.ProductionPanel.Controls.Add(this.ProdRateBar);
            this.ProductionPanel.Controls.Add(this.label16);
            this.ProductionPanel.Controls.Add(this.SteamRecondLabel);
            this.ProductionPanel.Controls.Add(this.SteamDeliverableLabel);
            this.ProductionPanel.Controls.Add(this.label19);
            this.ProductionPanel.Controls.Add(this.SteamShortfallLabel);
            this.ProductionPanel.Controls.Add(this.SteamDeliveredLabel);
            this.ProductionPanel.Controls.Add(this.label11);
            this.ProductionPanel.Controls.Add(this.label21);
            this.ProductionPanel.Location = new System.Drawing.Point(380, 290);
            this.ProductionPanel.Name = "ProductionPanel";
            this.ProductionPanel.Size = new System.Drawing.Size(420, 190);
            this.ProductionPanel.TabIndex = 16;
            // 
            // SteamToFuelRatioLabel
            // 
            this.SteamToFuelRatioLabel.AutoSize = true;
            this.SteamToFuelRatioLabel.Location = new System.Drawing.Point(130, 162);
            this.SteamToFuelRatioLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.SteamToFuelRatioLabel.Name = "SteamToFuelRatioLabel";
            this.SteamToFuelRatioLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.SteamToFuelRatioLabel.TabIndex = 14;
            this.SteamToFuelRatioLabel.Text = "----";
            // 
            // label38
            // 
            this.label38.Location = new System.Drawing.Point(4, 162);
            this.label38.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label38.Name = "label38";
            this.label38.Size = new System.Drawing.Size(120, SimIntervalMs);
            this.label38.TabIndex = 13;
            this.label38.Text = "St.-to-fuel ratio:";
            this.label38.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ProductionPanelLabel
            // 
            this.ProductionPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.ProductionPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ProductionPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.ProductionPanelLabel.Name = "ProductionPanelLabel";
            this.ProductionPanelLabel.Size = new System.Drawing.Size(420, SimIntervalMs);
            this.ProductionPanelLabel.TabIndex = 0;
            this.ProductionPanelLabel.Text = "Steam Production";
            this.ProductionPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ProductionPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // GenLight
            // 
            this.GenLight.BackColor = System.Drawing.Color.Transparent;
            this.GenLight.Bezel = 4;
            this.GenLight.CornerRadius = 4;
            this.GenLight.EnableBlink = false;
            this.GenLight.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.GenLight.ForeColor = System.Drawing.Color.Black;
            this.GenLight.GlowColor = System.Drawing.Color.Empty;
            this.GenLight.GlowRadius = 5;
            this.GenLight.Location = new System.Drawing.Point(76, 24);
            this.GenLight.Name = "GenLight";
            this.GenLight.OffIntensityFactor = 0.2646D;
            this.GenLight.ResetOnClick = false;
            this.GenLight.Size = new System.Drawing.Size(66, 36);
            this.GenLight.TabIndex = 1;
            this.GenLight.Text = "GEN";
            this.GenLight.WarningBackColor = System.Drawing.Color.FromArgb(48, 189, 68);
            // 
            // DirectBoilerEfficiencyPanel
            // 
            this.DirectBoilerEfficiencyPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.DirectBoilerEfficiencyPanel.Controls.Add(this.DirectBoilerEfficiencyGauge);
            this.DirectBoilerEfficiencyPanel.Controls.Add(this.DirectBoilerEfficiencyPanelLabel);
            this.DirectBoilerEfficiencyPanel.Location = new System.Drawing.Point(1700, 780);
            this.DirectBoilerEfficiencyPanel.Name = "DirectBoilerEfficiencyPanel";
            this.DirectBoilerEfficiencyPanel.Size = new System.Drawing.Size(200, 230);
            this.DirectBoilerEfficiencyPanel.TabIndex = SimIntervalMs;
            // 
            // DirectBoilerEfficiencyGauge
            // 
            this.DirectBoilerEfficiencyGauge.BackColor = System.Drawing.Color.Transparent;
            this.DirectBoilerEfficiencyGauge.BezelInnerColor = System.Drawing.Color.WhiteSmoke;
            this.DirectBoilerEfficiencyGauge.BezelOuterColor = System.Drawing.Color.WhiteSmoke;
            this.DirectBoilerEfficiencyGauge.DialBorderColor = System.Drawing.Color.DimGray;
            this.DirectBoilerEfficiencyGauge.DialInnerBorderColor = System.Drawing.Color.LightGray;
            this.DirectBoilerEfficiencyGauge.DialInnerColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.DirectBoilerEfficiencyGauge.DialOuterColor = System.Drawing.Color.OldLace;
            this.DirectBoilerEfficiencyGauge.GreenRangeColor = System.Drawing.Color.LimeGreen;
            this.DirectBoilerEfficiencyGauge.GreenRangeEnd = 300D;
            this.DirectBoilerEfficiencyGauge.GreenRangeStart = 210D;
            this.DirectBoilerEfficiencyGauge.Location = new System.Drawing.Point(0, 30);
            this.DirectBoilerEfficiencyGauge.Maximum = 300D;
            this.DirectBoilerEfficiencyGauge.MinorScaleColor = System.Drawing.Color.Gray;
            this.DirectBoilerEfficiencyGauge.MinorTicksPerMajor = 3;
            this.DirectBoilerEfficiencyGauge.Name = "DirectBoilerEfficiencyGauge";
            this.DirectBoilerEfficiencyGauge.RangeAlpha = 120;
            this.DirectBoilerEfficiencyGauge.RedRangeEnd = 0D;
            this.DirectBoilerEfficiencyGauge.RedRangeStart = 0D;
            this.DirectBoilerEfficiencyGauge.ShowColorRanges = true;
            this.DirectBoilerEfficiencyGauge.Size = new System.Drawing.Size(200, 200);
            this.DirectBoilerEfficiencyGauge.TabIndex = 1;
            this.DirectBoilerEfficiencyGauge.UnitText = "%";
            this.DirectBoilerEfficiencyGauge.UseCustomDisplayRange = true;
            this.DirectBoilerEfficiencyGauge.ValueBackColor = System.Drawing.Color.FromArgb(140, 175, 238, 238);
            this.DirectBoilerEfficiencyGauge.ValueFormat = "0.0";
            this.DirectBoilerEfficiencyGauge.YellowRangeColor = System.Drawing.Color.Orange;
            this.DirectBoilerEfficiencyGauge.YellowRangeEnd = 0D;
            this.DirectBoilerEfficiencyGauge.YellowRangeStart = 0D;
            // 
            // DirectBoilerEfficiencyPanelLabel
            // 
            this.DirectBoilerEfficiencyPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.DirectBoilerEfficiencyPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.DirectBoilerEfficiencyPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.DirectBoilerEfficiencyPanelLabel.Name = "DirectBoilerEfficiencyPanelLabel";
            this.DirectBoilerEfficiencyPanelLabel.Size = new System.Drawing.Size(200, SimIntervalMs);
            this.DirectBoilerEfficiencyPanelLabel.TabIndex = 0;
            this.DirectBoilerEfficiencyPanelLabel.Text = "Boiler efficiency (η)";
            this.DirectBoilerEfficiencyPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.DirectBoilerEfficiencyPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // EconomizerPanel
            // 
            this.EconomizerPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.EconomizerPanel.Controls.Add(this.label98);
            this.EconomizerPanel.Controls.Add(this.EconHotOutPressureLabel);
            this.EconomizerPanel.Controls.Add(this.label96);
            this.EconomizerPanel.Controls.Add(this.EconHotInPressureLabel);
            this.EconomizerPanel.Controls.Add(this.EconMinimumApproachLabel);
            this.EconomizerPanel.Controls.Add(this.label43);
            this.EconomizerPanel.Controls.Add(this.EconRecoveryShareLabel);
            this.EconomizerPanel.Controls.Add(this.label54);
            this.EconomizerPanel.Controls.Add(this.EconColdInTemperatureLabel);
            this.EconomizerPanel.Controls.Add(this.label14);
            this.EconomizerPanel.Controls.Add(this.EconColdOutTemperatureLabel);
            this.EconomizerPanel.Controls.Add(this.EconomizerPanelLabel);
            this.EconomizerPanel.Controls.Add(this.label61);
            this.EconomizerPanel.Controls.Add(this.label39);
            this.EconomizerPanel.Controls.Add(this.EconRecoveredDutyLabel);
            this.EconomizerPanel.Controls.Add(this.EconHotInTemperatureLabel);
            this.EconomizerPanel.Controls.Add(this.label48);
            this.EconomizerPanel.Controls.Add(this.EconEffectivenessLabel);
            this.EconomizerPanel.Controls.Add(this.label46);
            this.EconomizerPanel.Controls.Add(this.label60);
            this.EconomizerPanel.Controls.Add(this.EconHotOutTemperatureLabel);
            this.EconomizerPanel.Location = new System.Drawing.Point(910, 230);
            this.EconomizerPanel.Name = "EconomizerPanel";
            this.EconomizerPanel.Size = new System.Drawing.Size(260, 315);
            this.EconomizerPanel.TabIndex = 2;
            // 
            // label98
            // 
            this.label98.Location = new System.Drawing.Point(4, 143);
            this.label98.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label98.Name = "label98";
            this.label98.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.label98.TabIndex = 8;
            this.label98.Text = "Gas outlet pressure:";
            this.label98.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EconHotOutPressureLabel
            // 
            this.EconHotOutPressureLabel.AutoSize = true;
            this.EconHotOutPressureLabel.Location = new System.Drawing.Point(160, 143);
            this.EconHotOutPressureLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.EconHotOutPressureLabel.Name = "EconHotOutPressureLabel";
            this.EconHotOutPressureLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.EconHotOutPressureLabel.TabIndex = 9;
            this.EconHotOutPressureLabel.Text = "----";
            // 
            // label96
            // 
            this.label96.Location = new System.Drawing.Point(4, 85);
            this.label96.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label96.Name = "label96";
            this.label96.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.label96.TabIndex = 4;
            this.label96.Text = "Gas inlet pressure:";
            this.label96.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EconHotInPressureLabel
            // 
            this.EconHotInPressureLabel.AutoSize = true;
            this.EconHotInPressureLabel.Location = new System.Drawing.Point(160, 85);
            this.EconHotInPressureLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.EconHotInPressureLabel.Name = "EconHotInPressureLabel";
            this.EconHotInPressureLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.EconHotInPressureLabel.TabIndex = 5;
            this.EconHotInPressureLabel.Text = "----";
            // 
            // EconMinimumApproachLabel
            // 
            this.EconMinimumApproachLabel.AutoSize = true;
            this.EconMinimumApproachLabel.Location = new System.Drawing.Point(160, 259);
            this.EconMinimumApproachLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.EconMinimumApproachLabel.Name = "EconMinimumApproachLabel";
            this.EconMinimumApproachLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.EconMinimumApproachLabel.TabIndex = 17;
            this.EconMinimumApproachLabel.Text = "----";
            // 
            // label43
            // 
            this.label43.Location = new System.Drawing.Point(4, 259);
            this.label43.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.label43.TabIndex = 16;
            this.label43.Text = "Min. approach:";
            this.label43.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EconRecoveryShareLabel
            // 
            this.EconRecoveryShareLabel.AutoSize = true;
            this.EconRecoveryShareLabel.Location = new System.Drawing.Point(160, 288);
            this.EconRecoveryShareLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.EconRecoveryShareLabel.Name = "EconRecoveryShareLabel";
            this.EconRecoveryShareLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.EconRecoveryShareLabel.TabIndex = 19;
            this.EconRecoveryShareLabel.Text = "----";
            // 
            // label54
            // 
            this.label54.Location = new System.Drawing.Point(4, 288);
            this.label54.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.label54.TabIndex = 18;
            this.label54.Text = "Share of HR:";
            this.label54.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EconColdInTemperatureLabel
            // 
            this.EconColdInTemperatureLabel.AutoSize = true;
            this.EconColdInTemperatureLabel.Location = new System.Drawing.Point(160, 172);
            this.EconColdInTemperatureLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.EconColdInTemperatureLabel.Name = "EconColdInTemperatureLabel";
            this.EconColdInTemperatureLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.EconColdInTemperatureLabel.TabIndex = 11;
            this.EconColdInTemperatureLabel.Text = "----";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(4, 172);
            this.label14.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(150, SimIntervalMs);
            this.label14.TabIndex = 10;
            this.label14.Text = "Cold side inlet:";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EconomizerPanelLabel
            // 
            this.EconomizerPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.EconomizerPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.EconomizerPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.EconomizerPanelLabel.Name = "EconomizerPanelLabel";
            this.EconomizerPanelLabel.Size = new System.Drawing.Size(260, SimIntervalMs);
            this.EconomizerPanelLabel.TabIndex = 0;
            this.EconomizerPanelLabel.Text = "Economizer";
            this.EconomizerPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.EconomizerPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // ClampsPanel
            // 
            this.ClampsPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClampsPanel.Controls.Add(this.label70);
            this.ClampsPanel.Controls.Add(this.ClampAirPreLabel);
            this.ClampsPanel.Controls.Add(this.ClampSuperLabel);
            this.ClampsPanel.Controls.Add(this.ClampsPanelLabel);
            this.ClampsPanel.Controls.Add(this.label63);
            this.ClampsPanel.Controls.Add(this.label58);
            this.ClampsPanel.Controls.Add(this.label49);
            this.ClampsPanel.Controls.Add(this.ClampFlameLabel);
            this.ClampsPanel.Controls.Add(this.label47);
            this.ClampsPanel.Controls.Add(this.ClampStackLabel);
            this.ClampsPanel.Controls.Add(this.label45);
            this.ClampsPanel.Controls.Add(this.ClampEconLabel);
            this.ClampsPanel.Controls.Add(this.label41);
            this.ClampsPanel.Controls.Add(this.ClampWallLabel);
            this.ClampsPanel.Controls.Add(this.ClampEvapLabel);
            this.ClampsPanel.Location = new System.Drawing.Point(1440, 260);
            this.ClampsPanel.Name = "ClampsPanel";
            this.ClampsPanel.Size = new System.Drawing.Size(260, 230);
            this.ClampsPanel.TabIndex = 4;
            // 
            // label70
            // 
            this.label70.Location = new System.Drawing.Point(4, 172);
            this.label70.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label70.Name = "label70";
            this.label70.Size = new System.Drawing.Size(100, SimIntervalMs);
            this.label70.TabIndex = 13;
            this.label70.Text = "Air preheater:";
            this.label70.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ClampAirPreLabel
            // 
            this.ClampAirPreLabel.AutoSize = true;
            this.ClampAirPreLabel.Location = new System.Drawing.Point(110, 172);
            this.ClampAirPreLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.ClampAirPreLabel.Name = "ClampAirPreLabel";
            this.ClampAirPreLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.ClampAirPreLabel.TabIndex = 14;
            this.ClampAirPreLabel.Text = "----";
            // 
            // ClampsPanelLabel
            // 
            this.ClampsPanelLabel.BackColor = System.Drawing.Color.FromArgb(235, 235, 235);
            this.ClampsPanelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ClampsPanelLabel.Location = new System.Drawing.Point(0, 0);
            this.ClampsPanelLabel.Name = "ClampsPanelLabel";
            this.ClampsPanelLabel.Size = new System.Drawing.Size(260, SimIntervalMs);
            this.ClampsPanelLabel.TabIndex = 0;
            this.ClampsPanelLabel.Text = "Clamps";
            this.ClampsPanelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ClampsPanelLabel.DoubleClick += new System.EventHandler(this.PanelLabel_DoubleClick);
            // 
            // BoilerEnergyLossesPanel
            // 
            this.BoilerEnergyLossesPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.BoilerEnergyLossesPanel.Controls.Add(this.UnreleasedChemicalEnergyLabel);
            this.BoilerEnergyLossesPanel.Controls.Add(this.label13);
            this.BoilerEnergyLossesPanel.Controls.Add(this.LossesUnitCheckBox);
            this.BoilerEnergyLossesPanel.Controls.Add(this.label17);
            this.BoilerEnergyLossesPanel.Controls.Add(this.StackExhaustLossLabel);
            this.BoilerEnergyLossesPanel.Controls.Add(this.BoilerEnergyLossesPanelLabel);
            this.BoilerEnergyLossesPanel.Controls.Add(this.TotalBoilerEnergyLossLabel);
            this.BoilerEnergyLossesPanel.Controls.Add(this.DrumMetalEnvironmentLossCaptionLabel);
            this.BoilerEnergyLossesPanel.Controls.Add(this.DrumMetalEnvironmentLossLabel);
            this.BoilerEnergyLossesPanel.Controls.Add(this.label36);
            this.BoilerEnergyLossesPanel.Controls.Add(this.BlowdownHeatLossLabel);
            this.BoilerEnergyLossesPanel.Controls.Add(this.label34);
            this.BoilerEnergyLossesPanel.Controls.Add(this.label37);
            this.BoilerEnergyLossesPanel.Controls.Add(this.ZoneEnvelopeLossLabel);
            this.BoilerEnergyLossesPanel.Location = new System.Drawing.Point(1440, 790);
            this.BoilerEnergyLossesPanel.Name = "BoilerEnergyLossesPanel";
            this.BoilerEnergyLossesPanel.Size = new System.Drawing.Size(260, 200);
            this.BoilerEnergyLossesPanel.TabIndex = 12;
            // 
            // UnreleasedChemicalEnergyLabel
            // 
            this.UnreleasedChemicalEnergyLabel.AutoSize = true;
            this.UnreleasedChemicalEnergyLabel.Location = new System.Drawing.Point(150, 172);
            this.UnreleasedChemicalEnergyLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.UnreleasedChemicalEnergyLabel.Name = "UnreleasedChemicalEnergyLabel";
            this.UnreleasedChemicalEnergyLabel.Size = new System.Drawing.Size(33, SimIntervalMs);
            this.UnreleasedChemicalEnergyLabel.TabIndex = 12;
            this.UnreleasedChemicalEnergyLabel.Text = "----";
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(6, 172);
            this.label13.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(138, SimIntervalMs);
            this.label13.TabIndex = 11;
            this.label13.Text = "Unrel. chem. ener.:";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LossesUnitCheckBox
            // 
            this.LossesUnitCheckBox.AutoSize = true;
            this.LossesUnitCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.LossesUnitCheckBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LossesUnitCheckBox.Location = new System.Drawing.Point(207, -1);
            this.LossesUnitCheckBox.Name = "LossesUnitCheckBox";
            this.LossesUnitCheckBox.Size = new System.Drawing.Size(53, 24);
            this.LossesUnitCheckBox.TabIndex = 13;
            this.LossesUnitCheckBox.Text = "[%]";
            this.LossesUnitCheckBox.UseVisualStyleBackColor = false;
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(6, 114);
            this.label17.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(138, SimIntervalMs);
            this.label17.TabIndex = 7;
            this.label17.Text = "Stack and exhaust:";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // StackExhaustLossLabel
            // 
            this.StackExhaustLossLabel.AutoSize = true;
            this.StackExhaustLossLabel.Location = new System.Drawing.Point(150, 114);
        }
    }
}
