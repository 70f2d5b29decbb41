/*
 * Dialog that gathers the format, pixel dimensions, JPEG quality and transparency for a Sankey
 * image export. Choosing a resolution preset fills and locks the width and height boxes, and a
 * label shows the resulting pixel count against a 24,000,000 limit. When the dialog closes with
 * OK, it builds and validates the settings. A validation failure cancels the close and shows the
 * error. Callers read the chosen values through CreateSettings after the dialog returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sollania.Visualization.Sankey.Export;

namespace Sollania;

/// <summary>
/// Collects export options for a Sankey diagram image.
/// </summary>
public class SankeyExportOptionsForm : Form
{
    /// <summary>
    /// Clamped to the same ranges as the width and height boxes (960–8192 and 540–8192), so
    /// assigning it to them cannot go out of range; for example, 800×400 becomes 960×540.
    /// </summary>
    private readonly Size _currentViewSize;

    private System.Windows.Forms.Label FormatLabel;
    private System.Windows.Forms.ComboBox FormatComboBox;
    private System.Windows.Forms.Label ResolutionLabel;
    private System.Windows.Forms.ComboBox ResolutionComboBox;
    private System.Windows.Forms.Label WidthLabel;
    private System.Windows.Forms.NumericUpDown WidthNumericUpDown;
    private System.Windows.Forms.Label DimensionSeparatorLabel;
    private System.Windows.Forms.NumericUpDown HeightNumericUpDown;
    private System.Windows.Forms.Label JpegQualityLabel;
    private System.Windows.Forms.NumericUpDown JpegQualityNumericUpDown;
    private System.Windows.Forms.CheckBox TransparentBackgroundCheckBox;
    private System.Windows.Forms.Label PixelLimitLabel;
    private System.Windows.Forms.Label FooterInformationLabel;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.Button CancelDialogButton;
    private System.Windows.Forms.ErrorProvider ValidationErrorProvider;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Initializes the form using the current diagram dimensions as the default resolution.
    /// </summary>
    /// <param name="currentWidthPixels">Current diagram width.</param>
    /// <param name="currentHeightPixels">Current diagram height.</param>
    public SankeyExportOptionsForm(int currentWidthPixels, int currentHeightPixels)
    {
        _currentViewSize = new Size(
            Math.Clamp(currentWidthPixels, 960, 8192),
            Math.Clamp(currentHeightPixels, 540, 8192));

        // Must run before the combo box is filled and indices are set, because it creates the
        // controls.
        InitializeComponent();

        // The item order defines the indices used by the switch in UpdateResolutionControls: 0 is
        // the current view, 1 and 2 are the presets, and 3 is custom.
        ResolutionComboBox.Items.AddRange(
        [
            $"Current view ({_currentViewSize.Width} × {_currentViewSize.Height})",
            "Full HD (1920 × 1080)",
            "QHD (2560 × 1440)",
            "Custom"
        ]);

        FormatComboBox.SelectedIndex = 0;
        ResolutionComboBox.SelectedIndex = 0;

        // The explicit calls make the enabled states and the label consistent whether or not
        // setting the indices raised change events.
        UpdateFormatControls();
        UpdateResolutionControls();
    }

    /// <summary>
    /// Creates the validated export settings selected by the user.
    /// </summary>
    public SankeyExportSettings CreateSettings()
    {
        // Index 1 is the JPEG entry; any other index produces PNG.
        SankeyExportSettings settings = new SankeyExportSettings
        {
            Format = FormatComboBox.SelectedIndex == 1
                ? SankeyExportImageFormat.Jpeg
                : SankeyExportImageFormat.Png,
            WidthPixels = decimal.ToInt32(WidthNumericUpDown.Value),
            HeightPixels = decimal.ToInt32(HeightNumericUpDown.Value),
            JpegQuality = decimal.ToInt32(JpegQualityNumericUpDown.Value),
            TransparentBackground = TransparentBackgroundCheckBox.Checked
        };

        settings.Validate();
        return settings;
    }

    private void FormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateFormatControls();
    }

    private void ResolutionComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateResolutionControls();
    }

    private void DimensionsNumericUpDown_ValueChanged(object sender, EventArgs e)
    {
        UpdatePixelCountPresentation();
    }

    private void SankeyExportOptionsForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Only an OK close is validated, so Cancel or the window close button always closes.
        if (DialogResult != DialogResult.OK)
            return;

        try
        {
            _ = CreateSettings();
            ValidationErrorProvider.Clear();
        }
        catch (Exception exception) when (exception is ArgumentException or OverflowException)
        {
            e.Cancel = true;
            // The error icon is always placed on the height box, whichever setting failed.
            ValidationErrorProvider.SetError(HeightNumericUpDown, exception.Message);
            PixelLimitLabel.ForeColor = Color.DarkRed;
        }
    }

    private void UpdateFormatControls()
    {
        bool isJpeg = FormatComboBox.SelectedIndex == 1;
        JpegQualityNumericUpDown.Enabled = isJpeg;
        JpegQualityLabel.Enabled = isJpeg;
        TransparentBackgroundCheckBox.Enabled = !isJpeg;

        // Clearing the check keeps CreateSettings from reporting a transparent JPEG while the
        // check box is disabled.
        if (isJpeg)
            TransparentBackgroundCheckBox.Checked = false;
    }

    private void UpdateResolutionControls()
    {
        // The custom case keeps whatever the boxes hold, so choosing QHD and then Custom leaves
        // 2560×1440 ready to edit.
        Size resolution = ResolutionComboBox.SelectedIndex switch
        {
            1 => new Size(1920, 1080),
            2 => new Size(2560, 1440),
            3 => new Size(
                decimal.ToInt32(WidthNumericUpDown.Value),
                decimal.ToInt32(HeightNumericUpDown.Value)),
            _ => _currentViewSize
        };

        bool custom = ResolutionComboBox.SelectedIndex == 3;
        WidthNumericUpDown.Enabled = custom;
        HeightNumericUpDown.Enabled = custom;

        if (!custom)
        {
            // Setting these values can raise ValueChanged and refresh the label early; the call
            // below refreshes it once both values are set.
            WidthNumericUpDown.Value = resolution.Width;
            HeightNumericUpDown.Value = resolution.Height;
        }

        UpdatePixelCountPresentation();
    }

    private void UpdatePixelCountPresentation()
    {
        // Both values are at most 8192, so the product is at most 67,108,864 and fits easily in a
        // long.
        long pixelCount = checked(
            decimal.ToInt64(WidthNumericUpDown.Value) *
            decimal.ToInt64(HeightNumericUpDown.Value));

        PixelLimitLabel.Text =
            $"{pixelCount:N0} pixels · maximum {24_000_000L:N0} · 96 DPI";
        // For example, 2560×1440 = 3,686,400 is shown in gray, while 8192×4096 = 33,554,432 turns
        // the label red.
        PixelLimitLabel.ForeColor = pixelCount <= 24_000_000L
            ? Color.DimGray
            : Color.DarkRed;
        // Any change to the dimensions removes an error left by a failed close.
        ValidationErrorProvider.Clear();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();

        FormatLabel = new System.Windows.Forms.Label();
        FormatComboBox = new System.Windows.Forms.ComboBox();
        ResolutionLabel = new System.Windows.Forms.Label();
        ResolutionComboBox = new System.Windows.Forms.ComboBox();
        WidthLabel = new System.Windows.Forms.Label();
        WidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
        DimensionSeparatorLabel = new System.Windows.Forms.Label();
        HeightNumericUpDown = new System.Windows.Forms.NumericUpDown();
        JpegQualityLabel = new System.Windows.Forms.Label();
        JpegQualityNumericUpDown = new System.Windows.Forms.NumericUpDown();
        TransparentBackgroundCheckBox = new System.Windows.Forms.CheckBox();
        PixelLimitLabel = new System.Windows.Forms.Label();
        FooterInformationLabel = new System.Windows.Forms.Label();
        OkButton = new System.Windows.Forms.Button();
        CancelDialogButton = new System.Windows.Forms.Button();
        ValidationErrorProvider = new System.Windows.Forms.ErrorProvider(components);

        ((System.ComponentModel.ISupportInitialize)WidthNumericUpDown).BeginInit();
        ((System.ComponentModel.ISupportInitialize)HeightNumericUpDown).BeginInit();
        ((System.ComponentModel.ISupportInitialize)JpegQualityNumericUpDown).BeginInit();
        ((System.ComponentModel.ISupportInitialize)ValidationErrorProvider).BeginInit();
        SuspendLayout();

        // FormatLabel
        FormatLabel.AutoSize = true;
        FormatLabel.Location = new System.Drawing.Point(30, 32);
        FormatLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        FormatLabel.Name = "FormatLabel";
        FormatLabel.Size = new System.Drawing.Size(68, 20);
        FormatLabel.TabIndex = 0;
        FormatLabel.Text = "Format:";

        // FormatComboBox
        FormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        FormatComboBox.FormattingEnabled = true;
        FormatComboBox.Items.AddRange(["PNG (lossless)", "JPG (configurable quality)"]);
        FormatComboBox.Location = new System.Drawing.Point(152, 28);
        FormatComboBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        FormatComboBox.Name = "FormatComboBox";
        FormatComboBox.Size = new System.Drawing.Size(396, 28);
        FormatComboBox.TabIndex = 1;
        FormatComboBox.SelectedIndexChanged += new System.EventHandler(FormatComboBox_SelectedIndexChanged);

        // ResolutionLabel
        ResolutionLabel.AutoSize = true;
        ResolutionLabel.Location = new System.Drawing.Point(30, 90);
        ResolutionLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        ResolutionLabel.Name = "ResolutionLabel";
        ResolutionLabel.Size = new System.Drawing.Size(84, 20);
        ResolutionLabel.TabIndex = 2;
        ResolutionLabel.Text = "Resolution:";

        // ResolutionComboBox
        ResolutionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        ResolutionComboBox.FormattingEnabled = true;
        ResolutionComboBox.Location = new System.Drawing.Point(152, 85);
        ResolutionComboBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        ResolutionComboBox.Name = "ResolutionComboBox";
        ResolutionComboBox.Size = new System.Drawing.Size(396, 28);
        ResolutionComboBox.TabIndex = 3;
        ResolutionComboBox.SelectedIndexChanged += new System.EventHandler(ResolutionComboBox_SelectedIndexChanged);

        // WidthLabel
        WidthLabel.AutoSize = true;
        WidthLabel.Location = new System.Drawing.Point(30, 148);
        WidthLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        WidthLabel.Name = "WidthLabel";
        WidthLabel.Size = new System.Drawing.Size(97, 20);
        WidthLabel.TabIndex = 4;
        WidthLabel.Text = "Dimensions:";

        // WidthNumericUpDown
        WidthNumericUpDown.Location = new System.Drawing.Point(152, 143);
        WidthNumericUpDown.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        WidthNumericUpDown.Maximum = new decimal([8192, 0, 0, 0]);
        WidthNumericUpDown.Minimum = new decimal([960, 0, 0, 0]);
        WidthNumericUpDown.Name = "WidthNumericUpDown";
        WidthNumericUpDown.Size = new System.Drawing.Size(158, 27);
        WidthNumericUpDown.TabIndex = 5;
        WidthNumericUpDown.ThousandsSeparator = true;
        WidthNumericUpDown.Value = new decimal([1920, 0, 0, 0]);
        WidthNumericUpDown.ValueChanged += new System.EventHandler(DimensionsNumericUpDown_ValueChanged);

        // DimensionSeparatorLabel
        DimensionSeparatorLabel.AutoSize = true;
        DimensionSeparatorLabel.Location = new System.Drawing.Point(321, 148);
        DimensionSeparatorLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        DimensionSeparatorLabel.Name = "DimensionSeparatorLabel";
        DimensionSeparatorLabel.Size = new System.Drawing.Size(19, 20);
        DimensionSeparatorLabel.TabIndex = 6;
        DimensionSeparatorLabel.Text = "×";

        // HeightNumericUpDown
        HeightNumericUpDown.Location = new System.Drawing.Point(354, 143);
        HeightNumericUpDown.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        HeightNumericUpDown.Maximum = new decimal([8192, 0, 0, 0]);
        HeightNumericUpDown.Minimum = new decimal([540, 0, 0, 0]);
        HeightNumericUpDown.Name = "HeightNumericUpDown";
        HeightNumericUpDown.Size = new System.Drawing.Size(158, 27);
        HeightNumericUpDown.TabIndex = 7;
        HeightNumericUpDown.ThousandsSeparator = true;
        HeightNumericUpDown.Value = new decimal([1080, 0, 0, 0]);
        HeightNumericUpDown.ValueChanged += new System.EventHandler(DimensionsNumericUpDown_ValueChanged);

        // JpegQualityLabel
        JpegQualityLabel.AutoSize = true;
        JpegQualityLabel.Location = new System.Drawing.Point(30, 205);
        JpegQualityLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        JpegQualityLabel.Name = "JpegQualityLabel";
        JpegQualityLabel.Size = new System.Drawing.Size(90, 20);
        JpegQualityLabel.TabIndex = 8;
        JpegQualityLabel.Text = "JPG Quality:";

        // JpegQualityNumericUpDown
        JpegQualityNumericUpDown.Location = new System.Drawing.Point(152, 200);
        JpegQualityNumericUpDown.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        JpegQualityNumericUpDown.Minimum = new decimal([1, 0, 0, 0]);
        JpegQualityNumericUpDown.Name = "JpegQualityNumericUpDown";
        JpegQualityNumericUpDown.Size = new System.Drawing.Size(158, 27);
        JpegQualityNumericUpDown.TabIndex = 9;
        JpegQualityNumericUpDown.Value = new decimal([90, 0, 0, 0]);

        // TransparentBackgroundCheckBox
        TransparentBackgroundCheckBox.AutoSize = true;
        TransparentBackgroundCheckBox.Location = new System.Drawing.Point(152, 255);
        TransparentBackgroundCheckBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        TransparentBackgroundCheckBox.Name = "TransparentBackgroundCheckBox";
        TransparentBackgroundCheckBox.Size = new System.Drawing.Size(235, 24);
        TransparentBackgroundCheckBox.TabIndex = 10;
        TransparentBackgroundCheckBox.Text = "Transparent background (PNG only)";
        TransparentBackgroundCheckBox.UseVisualStyleBackColor = true;

        // PixelLimitLabel
        PixelLimitLabel.AutoSize = true;
        PixelLimitLabel.ForeColor = System.Drawing.Color.DimGray;
        PixelLimitLabel.Location = new System.Drawing.Point(30, 308);
        PixelLimitLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        PixelLimitLabel.Name = "PixelLimitLabel";
        PixelLimitLabel.Size = new System.Drawing.Size(185, 20);
        PixelLimitLabel.TabIndex = 11;
        PixelLimitLabel.Text = "Output pixel limit";

        // FooterInformationLabel
        FooterInformationLabel.ForeColor = System.Drawing.Color.DimGray;
        FooterInformationLabel.Location = new System.Drawing.Point(30, 348);
        FooterInformationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        FooterInformationLabel.Name = "FooterInformationLabel";
        FooterInformationLabel.Size = new System.Drawing.Size(518, 55);
        FooterInformationLabel.TabIndex = 12;
        FooterInformationLabel.Text =
            "The image will include the UTC date, sequence, simulated time, boundary, unit, scale, and balance status.";

        // OkButton
        OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        OkButton.Location = new System.Drawing.Point(293, 418);
        OkButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        OkButton.Name = "OkButton";
        OkButton.Size = new System.Drawing.Size(120, 38);
        OkButton.TabIndex = 13;
        OkButton.Text = "Continue";
        OkButton.UseVisualStyleBackColor = true;

        // CancelDialogButton
        CancelDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        CancelDialogButton.Location = new System.Drawing.Point(423, 418);
        CancelDialogButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        CancelDialogButton.Name = "CancelDialogButton";
        CancelDialogButton.Size = new System.Drawing.Size(120, 38);
        CancelDialogButton.TabIndex = 14;
        CancelDialogButton.Text = "Cancel";
        CancelDialogButton.UseVisualStyleBackColor = true;

        // ValidationErrorProvider
        ValidationErrorProvider.ContainerControl = this;

        // SankeyExportOptionsForm
        AcceptButton = OkButton;
        AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = CancelDialogButton;
        ClientSize = new System.Drawing.Size(582, 478);
        Controls.Add(CancelDialogButton);
        Controls.Add(OkButton);
        Controls.Add(FooterInformationLabel);
        Controls.Add(PixelLimitLabel);
        Controls.Add(TransparentBackgroundCheckBox);
        Controls.Add(JpegQualityNumericUpDown);
        Controls.Add(JpegQualityLabel);
        Controls.Add(HeightNumericUpDown);
        Controls.Add(DimensionSeparatorLabel);
        Controls.Add(WidthNumericUpDown);
        Controls.Add(WidthLabel);
        Controls.Add(ResolutionComboBox);
        Controls.Add(ResolutionLabel);
        Controls.Add(FormatComboBox);
        Controls.Add(FormatLabel);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SankeyExportOptionsForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Export Sankey Diagram";
        FormClosing += new System.Windows.Forms.FormClosingEventHandler(SankeyExportOptionsForm_FormClosing);

        ((System.ComponentModel.ISupportInitialize)WidthNumericUpDown).EndInit();
        ((System.ComponentModel.ISupportInitialize)HeightNumericUpDown).EndInit();
        ((System.ComponentModel.ISupportInitialize)JpegQualityNumericUpDown).EndInit();
        ((System.ComponentModel.ISupportInitialize)ValidationErrorProvider).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
