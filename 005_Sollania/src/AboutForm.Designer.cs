namespace Sollania {
    partial class AboutForm {
        private bool dragging = false;
        private System.Drawing.Point dragCursorPoint;
        private System.Drawing.Point dragFormPoint;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.PictureBox pictureLogo;
        private System.Windows.Forms.Label SNameLabel;
        private System.Windows.Forms.Label LNameLabel;
        private System.Windows.Forms.Label CopyLabel;
        private System.Windows.Forms.Panel panelFooter;
        private System.Windows.Forms.Button BtnClose;
        private System.Windows.Forms.PictureBox pictureLogo2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label Crea1Label;
        private System.Windows.Forms.Label Crea2Label;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label VersionLabel;
        private System.Windows.Forms.LinkLabel WebLabel;
        private System.Windows.Forms.LinkLabel UsageLabel;
        private System.Windows.Forms.LinkLabel ThirdLabel;
        private System.Windows.Forms.LinkLabel OrderLabel;
        private System.Windows.Forms.Button RequestRegBt;
        private System.Windows.Forms.GroupBox RegistrationGroup;
        private System.Windows.Forms.Label RegistrationLabel;

        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components is not null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.panelHeader = new System.Windows.Forms.Panel();
            this.pictureLogo2 = new System.Windows.Forms.PictureBox();
            this.RequestRegBt = new System.Windows.Forms.Button();
            this.pictureLogo = new System.Windows.Forms.PictureBox();
            this.SNameLabel = new System.Windows.Forms.Label();
            this.LNameLabel = new System.Windows.Forms.Label();
            this.CopyLabel = new System.Windows.Forms.Label();
            this.panelFooter = new System.Windows.Forms.Panel();
            this.WebLabel = new System.Windows.Forms.LinkLabel();
            this.BtnClose = new System.Windows.Forms.Button();
            this.ThirdLabel = new System.Windows.Forms.LinkLabel();
            this.OrderLabel = new System.Windows.Forms.LinkLabel();
            this.UsageLabel = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.Crea1Label = new System.Windows.Forms.Label();
            this.Crea2Label = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.VersionLabel = new System.Windows.Forms.Label();
            this.RegistrationGroup = new System.Windows.Forms.GroupBox();
            this.RegistrationLabel = new System.Windows.Forms.Label();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLogo2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLogo)).BeginInit();
            this.panelFooter.SuspendLayout();
            this.RegistrationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.FromArgb(20, 38, 62);
            this.panelHeader.Controls.Add(this.pictureLogo2);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(709, 107);
            this.panelHeader.TabIndex = 0;
            this.panelHeader.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelHeader_Paint);
            // 
            // pictureLogo2
            // 
            this.pictureLogo2.BackColor = System.Drawing.Color.Transparent;
            this.pictureLogo2.Image = ((System.Drawing.Image)(resources.GetObject("pictureLogo2.Image")));
            this.pictureLogo2.Location = new System.Drawing.Point(613, 19);
            this.pictureLogo2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureLogo2.Name = "pictureLogo2";
            this.pictureLogo2.Size = new System.Drawing.Size(72, 72);
            this.pictureLogo2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureLogo2.TabIndex = 7;
            this.pictureLogo2.TabStop = false;
            // 
            // RequestRegBt
            // 
            this.RequestRegBt.BackColor = System.Drawing.Color.Crimson;
            this.RequestRegBt.FlatAppearance.BorderColor = System.Drawing.Color.LightSteelBlue;
            this.RequestRegBt.FlatAppearance.BorderSize = 0;
            this.RequestRegBt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RequestRegBt.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.RequestRegBt.ForeColor = System.Drawing.Color.White;
            this.RequestRegBt.Location = new System.Drawing.Point(175, 76);
            this.RequestRegBt.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.RequestRegBt.Name = "RequestRegBt";
            this.RequestRegBt.Size = new System.Drawing.Size(250, 35);
            this.RequestRegBt.TabIndex = 1;
            this.RequestRegBt.Text = "REQUEST REGISTRATION";
            this.RequestRegBt.UseVisualStyleBackColor = false;
            this.RequestRegBt.Click += new System.EventHandler(this.RequestRegBt_Click);
            // 
            // pictureLogo
            // 
            this.pictureLogo.BackColor = System.Drawing.Color.FromArgb(27, 55, 112);
            this.pictureLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureLogo.Image")));
            this.pictureLogo.Location = new System.Drawing.Point(38, 73);
            this.pictureLogo.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureLogo.Name = "pictureLogo";
            this.pictureLogo.Size = new System.Drawing.Size(128, 128);
            this.pictureLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureLogo.TabIndex = 1;
            this.pictureLogo.TabStop = false;
            // 
            // SNameLabel
            // 
            this.SNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.SNameLabel.Font = new System.Drawing.Font("Segoe UI", 24F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.SNameLabel.ForeColor = System.Drawing.Color.CornflowerBlue;
            this.SNameLabel.Location = new System.Drawing.Point(201, 115);
            this.SNameLabel.Name = "SNameLabel";
            this.SNameLabel.Size = new System.Drawing.Size(215, 55);
            this.SNameLabel.TabIndex = 1;
            this.SNameLabel.UseMnemonic = false;
            // 
            // LNameLabel
            // 
            this.LNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.LNameLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic);
            this.LNameLabel.ForeColor = System.Drawing.Color.LightBlue;
            this.LNameLabel.Location = new System.Drawing.Point(201, 176);
            this.LNameLabel.Name = "LNameLabel";
            this.LNameLabel.Size = new System.Drawing.Size(300, 28);
            this.LNameLabel.TabIndex = 3;
            this.LNameLabel.UseMnemonic = false;
            // 
            // CopyLabel
            // 
            this.CopyLabel.BackColor = System.Drawing.Color.Transparent;
            this.CopyLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular);
            this.CopyLabel.ForeColor = System.Drawing.Color.SteelBlue;
            this.CopyLabel.Location = new System.Drawing.Point(106, 9);
            this.CopyLabel.Name = "CopyLabel";
            this.CopyLabel.Size = new System.Drawing.Size(400, 20);
            this.CopyLabel.TabIndex = 0;
            this.CopyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.CopyLabel.UseMnemonic = false;
            // 
            // panelFooter
            // 
            this.panelFooter.BackColor = System.Drawing.Color.FromArgb(20, 38, 62);
            this.panelFooter.Controls.Add(this.WebLabel);
            this.panelFooter.Controls.Add(this.BtnClose);
            this.panelFooter.Controls.Add(this.CopyLabel);
            this.panelFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFooter.Location = new System.Drawing.Point(0, 570);
            this.panelFooter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new System.Drawing.Size(709, 60);
            this.panelFooter.TabIndex = 9;
            this.panelFooter.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelFooter_Paint);
            // 
            // WebLabel
            // 
            this.WebLabel.ActiveLinkColor = System.Drawing.Color.DeepSkyBlue;
            this.WebLabel.BackColor = System.Drawing.Color.Transparent;
            this.WebLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.WebLabel.LinkColor = System.Drawing.Color.SteelBlue;
            this.WebLabel.Location = new System.Drawing.Point(181, 32);
            this.WebLabel.Name = "WebLabel";
            this.WebLabel.Size = new System.Drawing.Size(250, 20);
            this.WebLabel.TabIndex = 1;
            this.WebLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.WebLabel.UseMnemonic = false;
            this.WebLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
            // 
            // BtnClose
            // 
            this.BtnClose.BackColor = System.Drawing.Color.DarkSlateBlue;
            this.BtnClose.FlatAppearance.BorderColor = System.Drawing.Color.LightSteelBlue;
            this.BtnClose.FlatAppearance.BorderSize = 0;
            this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnClose.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.BtnClose.ForeColor = System.Drawing.Color.White;
            this.BtnClose.Location = new System.Drawing.Point(605, 13);
            this.BtnClose.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(90, 35);
            this.BtnClose.TabIndex = 2;
            this.BtnClose.Text = "Close";
            this.BtnClose.UseVisualStyleBackColor = false;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // ThirdLabel
            // 
            this.ThirdLabel.ActiveLinkColor = System.Drawing.Color.DeepSkyBlue;
            this.ThirdLabel.BackColor = System.Drawing.Color.Transparent;
            this.ThirdLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ThirdLabel.LinkColor = System.Drawing.Color.SteelBlue;
            this.ThirdLabel.Location = new System.Drawing.Point(386, 170);
            this.ThirdLabel.Name = "ThirdLabel";
            this.ThirdLabel.Size = new System.Drawing.Size(160, 20);
            this.ThirdLabel.TabIndex = 4;
            this.ThirdLabel.TabStop = true;
            this.ThirdLabel.Text = "Third party license";
            this.ThirdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ThirdLabel.UseMnemonic = false;
            this.ThirdLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LicenseLabel_LinkClicked);
            // 
            // OrderLabel
            // 
            this.OrderLabel.ActiveLinkColor = System.Drawing.Color.DeepSkyBlue;
            this.OrderLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.OrderLabel.LinkColor = System.Drawing.Color.SteelBlue;
            this.OrderLabel.Location = new System.Drawing.Point(220, 170);
            this.OrderLabel.Name = "OrderLabel";
            this.OrderLabel.Size = new System.Drawing.Size(160, 20);
            this.OrderLabel.TabIndex = 3;
            this.OrderLabel.TabStop = true;
            this.OrderLabel.Text = "Order license";
            this.OrderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.OrderLabel.UseMnemonic = false;
            this.OrderLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LicenseLabel_LinkClicked);
            // 
            // UsageLabel
            // 
            this.UsageLabel.ActiveLinkColor = System.Drawing.Color.DeepSkyBlue;
            this.UsageLabel.BackColor = System.Drawing.Color.Transparent;
            this.UsageLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.UsageLabel.LinkColor = System.Drawing.Color.SteelBlue;
            this.UsageLabel.Location = new System.Drawing.Point(54, 170);
            this.UsageLabel.Name = "UsageLabel";
            this.UsageLabel.Size = new System.Drawing.Size(160, 20);
            this.UsageLabel.TabIndex = 2;
            this.UsageLabel.TabStop = true;
            this.UsageLabel.Text = "Usage license";
            this.UsageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.UsageLabel.UseMnemonic = false;
            this.UsageLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LicenseLabel_LinkClicked);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(71, 245);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(280, 25);
            this.label1.TabIndex = 4;
            this.label1.Text = "Creator";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.UseMnemonic = false;
            // 
            // Crea1Label
            // 
            this.Crea1Label.BackColor = System.Drawing.Color.Transparent;
            this.Crea1Label.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Crea1Label.ForeColor = System.Drawing.Color.White;
            this.Crea1Label.Location = new System.Drawing.Point(71, 287);
            this.Crea1Label.Name = "Crea1Label";
            this.Crea1Label.Size = new System.Drawing.Size(280, 25);
            this.Crea1Label.TabIndex = 5;
            this.Crea1Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.Crea1Label.UseMnemonic = false;
            // 
            // Crea2Label
            // 
            this.Crea2Label.BackColor = System.Drawing.Color.Transparent;
            this.Crea2Label.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Crea2Label.ForeColor = System.Drawing.Color.White;
            this.Crea2Label.Location = new System.Drawing.Point(357, 287);
            this.Crea2Label.Name = "Crea2Label";
            this.Crea2Label.Size = new System.Drawing.Size(280, 25);
            this.Crea2Label.TabIndex = 7;
            this.Crea2Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.Crea2Label.UseMnemonic = false;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(357, 245);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(280, 25);
            this.label4.TabIndex = 6;
            this.label4.Text = "Creator and Programmer";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label4.UseMnemonic = false;
            // 
            // VersionLabel
            // 
            this.VersionLabel.BackColor = System.Drawing.Color.Transparent;
            this.VersionLabel.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.VersionLabel.ForeColor = System.Drawing.Color.LightBlue;
            this.VersionLabel.Location = new System.Drawing.Point(442, 139);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(200, 23);
            this.VersionLabel.TabIndex = 2;
            this.VersionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.VersionLabel.UseMnemonic = false;
            // 
            // RegistrationGroup
            // 
            this.RegistrationGroup.Controls.Add(this.RequestRegBt);
            this.RegistrationGroup.Controls.Add(this.RegistrationLabel);
            this.RegistrationGroup.Controls.Add(this.ThirdLabel);
            this.RegistrationGroup.Controls.Add(this.OrderLabel);
            this.RegistrationGroup.Controls.Add(this.UsageLabel);
            this.RegistrationGroup.ForeColor = System.Drawing.Color.White;
            this.RegistrationGroup.Location = new System.Drawing.Point(53, 345);
            this.RegistrationGroup.Name = "RegistrationGroup";
            this.RegistrationGroup.Size = new System.Drawing.Size(600, 200);
            this.RegistrationGroup.TabIndex = 8;
            this.RegistrationGroup.TabStop = false;
            this.RegistrationGroup.Text = "Registration information";
            // 
            // RegistrationLabel
            // 
            this.RegistrationLabel.Location = new System.Drawing.Point(24, 25);
            this.RegistrationLabel.Name = "RegistrationLabel";
            this.RegistrationLabel.Size = new System.Drawing.Size(550, 130);
            this.RegistrationLabel.TabIndex = 0;
            this.RegistrationLabel.Text = "UNREGISTERED VERSION";
            this.RegistrationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.RegistrationLabel.UseMnemonic = false;
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(10, 30, 50);
            this.ClientSize = new System.Drawing.Size(709, 630);
            this.Controls.Add(this.RegistrationGroup);
            this.Controls.Add(this.pictureLogo);
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.Crea2Label);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.Crea1Label);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panelFooter);
            this.Controls.Add(this.LNameLabel);
            this.Controls.Add(this.SNameLabel);
            this.Controls.Add(this.panelHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About Sollania";
            this.Load += new System.EventHandler(this.AboutForm_Load);
            this.panelHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureLogo2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLogo)).EndInit();
            this.panelFooter.ResumeLayout(false);
            this.RegistrationGroup.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
