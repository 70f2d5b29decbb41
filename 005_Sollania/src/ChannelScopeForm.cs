/*
 * Shows a live plot of one variable's samples in a window with an editable Y range. AddSample can
 * be called from any thread: it moves each value onto the UI thread and passes it to the
 * WavePlotControl. If the constructor does not get both Y bounds, the range is set from the data
 * once, after enough samples have arrived. The user can type limits, which apply on Enter or when
 * focus leaves the box. The Auto button rescales from the current data, and Clear empties the
 * plot.
 */
using System.Globalization;

namespace Sollania;

internal sealed class ChannelScopeForm : Form
{
    private readonly string _variableName;
    private readonly string _units;
    private int _sampleCount;
    private readonly int _targetSamplesPerSecond;
    private bool _autoRangePending;
    private TableLayoutPanel _layout;
    private FlowLayoutPanel _topPanel;
    private Label _lblYMin;
    private Label _lblYMax;
    private Button _btnAuto;
    private Button _btnClear;
    private TextBox _txtYMin;
    private TextBox _txtYMax;
    private WavePlotControl _plot;
    private System.ComponentModel.IContainer? components = null;

    public ChannelScopeForm(string variableName, string units, double? yMin = null, double? yMax = null, int samplesPerSecond = 1, string numberFormat = "F3", double? markerValue = null)
    {
        _variableName = variableName;
        _units = units;
        // Clamped to at least 1 because it sets the sample threshold for the one-time auto-range
        // in AddSample.
        _targetSamplesPerSecond = Math.Max(1, samplesPerSecond);

        AutoScaleMode = AutoScaleMode.Dpi;
        Font = SystemFonts.MessageBoxFont;

        InitializeComponent();
        Text = $"{_variableName} [{_units}]";
        _plot.NumberFormat = numberFormat;
        _plot.SetMarkerValue(markerValue);

        // If only one bound is given, it is ignored and auto-ranging is used instead.
        _autoRangePending = !yMin.HasValue || !yMax.HasValue;

        if (yMin.HasValue && yMax.HasValue)
        {
            _txtYMin.Text = yMin.Value.ToString("F3", CultureInfo.CurrentCulture);
            _txtYMax.Text = yMax.Value.ToString("F3", CultureInfo.CurrentCulture);
            ApplyYRange(yMin.Value, yMax.Value);
        }
        else
        {
            _txtYMin.Text = "";
            _txtYMax.Text = "";
        }

        ActiveControl = _btnAuto;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
    }

    public void SetMarkerValue(double? value) => _plot.SetMarkerValue(value);

    public void AddSample(double value)
    {
        // On a non-UI thread, the call is queued with BeginInvoke and returns at once without
        // waiting.
        if (InvokeRequired)
        {
            BeginInvoke(new Action<double>(AddSample), value);
            return;
        }
        _plot.AddSample(value);
        _sampleCount++;
        // The threshold is max(5, 2 × rate). At 10 samples/s it fires on the 20th sample, and at
        // 1/s on the 5th. The flag is cleared so this happens only once.
        if (_autoRangePending && _sampleCount >= Math.Max(5, _targetSamplesPerSecond * 2))
        {
            _autoRangePending = false;
            AutoScaleFromData();
        }
    }

    /// <summary>
    /// Non-finite bounds are ignored. An inverted or equal pair is repaired by setting ymax to ymin
    /// + 1, so (5, 3) becomes (5, 6).
    /// </summary>
    private void ApplyYRange(double ymin, double ymax)
    {
        if (double.IsNaN(ymin) || double.IsInfinity(ymin))
            return;
        if (double.IsNaN(ymax) || double.IsInfinity(ymax))
            return;
        if (ymax <= ymin)
            ymax = ymin + 1.0;
        _plot.YMax = ymax;
        _plot.YMin = ymin;
    }

    private void ApplyYRangeFromUi()
    {
        if (!TryParseTextBoxes(out var ymin, out var ymax))
            return;
        ApplyYRange(ymin, ymax);
    }

    private bool TryParseTextBoxes(out double ymin, out double ymax)
    {
        // The out parameter must be set before the early return when ymin fails to parse.
        ymax = 0.0;
        if (!TryParseDouble(_txtYMin.Text, out ymin))
            return false;
        if (!TryParseDouble(_txtYMax.Text, out ymax))
            return false;
        if (ymax <= ymin)
            ymax = ymin + 1.0;
        return true;
    }

    private static bool TryParseDouble(string? s, out double v)
    {
        v = 0.0;
        if (string.IsNullOrWhiteSpace(s))
            return false;
        s = s.Trim();
        // Current culture is tried first, then invariant, so "1.5" still parses in cultures that
        // use a comma as the decimal separator.
        if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v))
            return true;
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    private void OnYRangeEdited(object? sender, EventArgs e)
    {
        // Skips applying while the edited box is still the form's active control.
        if (ActiveControl == sender)
            return;

        ApplyYRangeFromUi();
    }

    private void OnYRangeKeyDown(object? sender, System.Windows.Forms.KeyEventArgs e)
    {
        if (e.KeyCode == System.Windows.Forms.Keys.Enter)
        {
            ApplyYRangeFromUi();
            e.Handled = true;
            // Keeps the Enter key from going on to the text box.
            e.SuppressKeyPress = true;
        }
    }

    private void OnAutoClick(object? sender, EventArgs e) => AutoScaleFromData();

    private void AutoScaleFromData()
    {
        if (!_plot.TryGetDataMinMax(out var ymin, out var ymax))
            return;

        var span = ymax - ymin;
        // Flat data is padded by max(1, 10% of |ymax|), so a constant 50 gives 45..55. Otherwise
        // 10% of the span is added on each side, so 2..4 becomes 1.8..4.2.
        if (span < 1e-9)
        {
            var pad = Math.Max(1.0, Math.Abs(ymax) * 0.1);
            ymin -= pad;
            ymax += pad;
        }
        else
        {
            ymin -= span * 0.1;
            ymax += span * 0.1;
        }

        _txtYMin.Text = ymin.ToString("F3", CultureInfo.CurrentCulture);
        _txtYMax.Text = ymax.ToString("F3", CultureInfo.CurrentCulture);
        ApplyYRange(ymin, ymax);
    }

    /// <summary>
    /// Only empties the plot; the sample count and Y limits stay as they are.
    /// </summary>
    private void OnClearClick(object? sender, EventArgs e) => _plot.Clear();

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a one-column table with an auto-sized top row of range controls and the plot filling
    /// the remaining height.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(ChannelScopeForm));
        _layout = new TableLayoutPanel();
        _topPanel = new FlowLayoutPanel();
        _lblYMin = new Label();
        _txtYMin = new TextBox();
        _lblYMax = new Label();
        _txtYMax = new TextBox();
        _btnAuto = new Button();
        _btnClear = new Button();
        _plot = new WavePlotControl();
        _layout.SuspendLayout();
        _topPanel.SuspendLayout();
        SuspendLayout();

        _layout.ColumnCount = 1;
        _layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        _layout.Controls.Add(_topPanel, 0, 0);
        _layout.Controls.Add(_plot, 0, 1);
        _layout.Dock = DockStyle.Fill;
        _layout.Location = new Point(0, 0);
        _layout.Name = "_layout";
        _layout.RowCount = 2;
        _layout.RowStyles.Add(new RowStyle());
        _layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        _layout.Size = new Size(782, 520);
        _layout.TabIndex = 0;

        _topPanel.AutoSize = true;
        _topPanel.Controls.Add(_lblYMin);
        _topPanel.Controls.Add(_txtYMin);
        _topPanel.Controls.Add(_lblYMax);
        _topPanel.Controls.Add(_txtYMax);
        _topPanel.Controls.Add(_btnAuto);
        _topPanel.Controls.Add(_btnClear);
        _topPanel.Dock = DockStyle.Fill;
        _topPanel.Location = new Point(3, 3);
        _topPanel.Name = "_topPanel";
        _topPanel.Padding = new Padding(8, 8, 8, 6);
        _topPanel.Size = new Size(776, 47);
        _topPanel.TabIndex = 1;
        _topPanel.WrapContents = false;

        _lblYMin.AutoSize = true;
        _lblYMin.Location = new Point(8, 14);
        _lblYMin.Margin = new Padding(0, 6, 6, 0);
        _lblYMin.Name = "_lblYMin";
        _lblYMin.Size = new Size(49, 20);
        _lblYMin.TabIndex = 0;
        _lblYMin.Text = "Y min:";

        _txtYMin.Location = new Point(66, 11);
        _txtYMin.Name = "_txtYMin";
        _txtYMin.Size = new Size(80, 27);
        _txtYMin.TabIndex = 1;
        _txtYMin.TextAlign = HorizontalAlignment.Right;
        _txtYMin.KeyDown += OnYRangeKeyDown;
        _txtYMin.Leave += OnYRangeEdited;

        _lblYMax.AutoSize = true;
        _lblYMax.Location = new Point(159, 14);
        _lblYMax.Margin = new Padding(10, 6, 6, 0);
        _lblYMax.Name = "_lblYMax";
        _lblYMax.Size = new Size(52, 20);
        _lblYMax.TabIndex = 2;
        _lblYMax.Text = "Y max:";

        _txtYMax.Location = new Point(220, 11);
        _txtYMax.Name = "_txtYMax";
        _txtYMax.Size = new Size(80, 27);
        _txtYMax.TabIndex = 3;
        _txtYMax.TextAlign = HorizontalAlignment.Right;
        _txtYMax.KeyDown += OnYRangeKeyDown;
        _txtYMax.Leave += OnYRangeEdited;

        _btnAuto.AutoSize = true;
        _btnAuto.Location = new Point(313, 11);
        _btnAuto.Margin = new Padding(10, 3, 0, 0);
        _btnAuto.Name = "_btnAuto";
        _btnAuto.Size = new Size(75, 30);
        _btnAuto.TabIndex = 4;
        _btnAuto.Text = "Auto";
        _btnAuto.Click += OnAutoClick;

        _btnClear.AutoSize = true;
        _btnClear.Location = new Point(396, 11);
        _btnClear.Margin = new Padding(8, 3, 0, 0);
        _btnClear.Name = "_btnClear";
        _btnClear.Size = new Size(75, 30);
        _btnClear.TabIndex = 5;
        _btnClear.Text = "Clear";
        _btnClear.Click += OnClearClick;

        _plot.BackColor = SystemColors.Window;
        _plot.Dock = DockStyle.Fill;
        _plot.ForeColor = SystemColors.WindowText;
        _plot.Location = new Point(8, 53);
        _plot.Margin = new Padding(8, 0, 8, 8);
        _plot.Name = "_plot";
        _plot.Size = new Size(766, 459);
        _plot.TabIndex = 0;
        _plot.TabStop = false;

        AutoScaleDimensions = new SizeF(8F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(782, 520);
        Controls.Add(_layout);
        DoubleBuffered = true;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MinimumSize = new Size(800, 420);
        Name = "ChannelScopeForm";
        StartPosition = FormStartPosition.CenterParent;
        _layout.ResumeLayout(performLayout: false);
        _layout.PerformLayout();
        _topPanel.ResumeLayout(performLayout: false);
        _topPanel.PerformLayout();
        ResumeLayout(performLayout: false);
    }
}
