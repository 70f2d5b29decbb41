/*
 * The about dialog fills its labels when it loads, lets the borderless window be dragged by its
 * header, paints the header and footer, and opens a web link or license files. The drag handlers
 * share the dragging flag and the two saved points: a left press stores where the cursor and the
 * form were, each move shifts the form by the cursor's travel since then, and a release ends the
 * drag. The three license links share one handler that chooses a file by the sender's control
 * name. FormatSupportDetails turns a JSON license payload into readable text, or returns its input
 * when that fails.
 */
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Text.Json;
using System.Windows.Forms;
using LicenseManager.Crypto;
using LicenseManager.Models;

namespace Sollania {
    public partial class AboutForm : Form {
        public AboutForm() {
            // InitializeComponent sets AutoScaleMode to Font after this line, so Font is the mode
            // in effect once construction finishes.
            this.AutoScaleMode = AutoScaleMode.Dpi;
            Font = SystemFonts.MessageBoxFont!;

            InitializeComponent();
            panelHeader.MouseDown += PanelHeader_MouseDown!;
            panelHeader.MouseMove += PanelHeader_MouseMove!;
            panelHeader.MouseUp += PanelHeader_MouseUp!;

            // The logo sits inside the header panel and takes its own mouse events, so it gets the
            // same handlers; pressing on it then drags the window too.
            pictureLogo2.MouseDown += PanelHeader_MouseDown!;
            pictureLogo2.MouseMove += PanelHeader_MouseMove!;
            pictureLogo2.MouseUp += PanelHeader_MouseUp!;

            // The button is hidden whatever the designer sets.
            RequestRegBt.Visible = false;
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Runs after base.OnLoad, and so after the Load event, where the labels get their
            // text.
            PerformAutoScale();

            // Only the usage and third-party links stay visible.
            OrderLabel.Visible = false;
        }
        private void AboutForm_Load(object? sender, EventArgs e) {
            SNameLabel.Text = new Base64DecoderX(SupportClass.xSName).Get();
            LNameLabel.Text = new Base64DecoderX(SupportClass.xLName).Get();
            VersionLabel.Text = $"version: {UpdaterClass.GetLocalFileVersion()}";
            CopyLabel.Text = new Base64DecoderX(SupportClass.xCopy).Get();
            WebLabel.Text = new Base64DecoderX(SupportClass.xWeb).Get();
            Crea1Label.Text = new Base64DecoderX(SupportClass.xCrea1).Get();
            Crea2Label.Text = new Base64DecoderX(SupportClass.xCrea2).Get();
        }

        private void LinkLabel_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start(new ProcessStartInfo { FileName = "https://" + new Base64DecoderX(SupportClass.xWeb).Get(), UseShellExecute = true });
        }

        private void PanelHeader_MouseDown(object? sender, MouseEventArgs e) {
            if(e.Button == MouseButtons.Left) {
                dragging = true;
                dragCursorPoint = Cursor.Position;
                dragFormPoint = this.Location;
            }
        }

        private void PanelHeader_MouseMove(object? sender, MouseEventArgs e) {
            if(dragging) {
                // Cursor pressed at (500,300) with the form at (100,50), then moved to (520,310):
                // dif is (20,10), so the form moves to (120,60).
                Point dif = Point.Subtract(Cursor.Position, new Size(dragCursorPoint));
                this.Location = Point.Add(dragFormPoint, new Size(dif));
            }
        }

        private void PanelHeader_MouseUp(object? sender, MouseEventArgs e) {
            // A release of any button ends the drag, even though only a left press starts one.
            dragging = false;
        }

        private void PanelHeader_Paint(object? sender, PaintEventArgs e) {
            if(panelHeader == null) return;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The gradient fades from lighter blue on the left to darker blue on the right; the
            // using block disposes the brush.
            using(LinearGradientBrush brush = new LinearGradientBrush(panelHeader.ClientRectangle, Color.FromArgb(30, 60, 120), Color.FromArgb(10, 30, 60), LinearGradientMode.Horizontal)) {
                g.FillRectangle(brush, panelHeader.ClientRectangle);
            }

            g.FillEllipse(new SolidBrush(Color.FromArgb(40, 80, 160)), 20, 30, 60, 60);
            // Horizontal position follows the width; at 709 pixels it starts at x = 354.
            g.FillEllipse(new SolidBrush(Color.FromArgb(50, 80, 170)), panelHeader.Width / 2, 20, 50, 50);
            g.FillEllipse(new SolidBrush(Color.FromArgb(40, 80, 160)), panelHeader.Width - 180, 75, 30, 30);
        }

        private void PanelFooter_Paint(object? sender, PaintEventArgs e) {
            if(panelFooter == null) return;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            g.FillRectangle(new SolidBrush(Color.FromArgb(20, 40, 80)), panelFooter.ClientRectangle);
            g.DrawLine(new Pen(Color.FromArgb(40, 80, 160), 2), 0, 0, panelFooter.Width, 0);
            g.FillEllipse(new SolidBrush(Color.FromArgb(40, 80, 160)), 75, 35, 30, 30);
        }

        private void BtnClose_Click(object? sender, EventArgs e) {
            Close();
        }
        private void LicenseLabel_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e) {
            if(sender is not LinkLabel linkLabel) return;

            // Names other than the three links give an empty string, and a null from LicensesClass
            // is also stopped by the check below.
            string? licenseFileName = linkLabel.Name switch {
                nameof(UsageLabel) => LicensesClass.UsageLicenseFileName,
                nameof(OrderLabel) => LicensesClass.OrderLicenseFileName,
                nameof(ThirdLabel) => LicensesClass.ThirdLicenseFileName,
                _ => string.Empty,
            };

            if(string.IsNullOrEmpty(licenseFileName)) return;

            // The file is looked up next to the application's own files, not in the working
            // directory.
            string licenseFilePath = Path.Combine(AppContext.BaseDirectory, licenseFileName);

            if(File.Exists(licenseFilePath)) {
                // Shell execution opens the file in whatever program is associated with it.
                Process.Start(new ProcessStartInfo { FileName = licenseFilePath, UseShellExecute = true });
            }
            else {
                MessageBox.Show(this, "Warning: This software must be accompanied by the MIT and EULA license files. If these files are missing, the use, distribution, or modification of the software may be restricted or not permitted. Please ensure that the appropriate license files are included.", "License file not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void RequestRegBt_Click(object? sender, EventArgs e) {
        }
        private static string FormatSupportDetails(string supportDetails) {
            if(string.IsNullOrWhiteSpace(supportDetails)) return string.Empty;

            try {
                // If the JSON is the literal null, the result is null and the raw input is
                // returned.
                LicensePayload? payload = JsonSerializer.Deserialize<LicensePayload>(supportDetails, CanonicalJson.Minified);

                if(payload is null) return supportDetails;

                System.Text.StringBuilder sb = new();

                // The "u" format with the invariant culture gives the same sortable timestamp text
                // on every locale.
                sb.AppendLine($"License ID: {payload.LicenseId}, Issued at (UTC): {payload.IssuedAt.ToString("u", System.Globalization.CultureInfo.InvariantCulture)}");
                sb.AppendLine($"Customer information:\r\n{payload.Customer}");
                // TrimEnd removes the line break left by the last AppendLine.
                return sb.ToString().TrimEnd();
            }
            catch {
                // Any parse or formatting error falls back to the unchanged input text.
                return supportDetails;
            }
        }
    }
}
