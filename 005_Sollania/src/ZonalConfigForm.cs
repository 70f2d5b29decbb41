/*
 * Shows a plant configuration as a grid with one row per field of an editor document, and turns
 * the edited cell text back into a candidate configuration that can be checked or submitted
 * through delegates supplied by the host. LoadConfiguration builds the document, stores the
 * revision and lifecycle, fills the header labels, and then rebuilds the grid and the Save
 * availability. PopulateGrid rebuilds and reapplies the section filter. Validate and Save both
 * collect the Value cells, keyed by each row's field path, ask the document to build a
 * configuration, and pass it with the current revision to the matching delegate through
 * RunOperationAsync, which locks the controls while the call is pending. One cancellation source,
 * shared by both operations, is cancelled when the form closes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Zonal;

namespace Sollania;

public class ZonalConfigForm : Form
{
    /// <summary>
    /// First entry of the section filter; selecting it shows every row. It is also the fallback
    /// when the previous selection no longer exists.
    /// </summary>
    private const string AllSectionsFilter = "All sections";
    /// <summary>
    /// Its token goes to every validate and apply delegate call; OnFormClosed cancels and disposes
    /// it.
    /// </summary>
    private readonly CancellationTokenSource _operationCancellation = new();
    /// <summary>
    /// Null until LoadConfiguration runs; while it is null, BuildCandidate returns an error instead
    /// of a configuration.
    /// </summary>
    private ZonalConfigurationEditorDocument? _document;
    /// <summary>
    /// Sent with every candidate; it is replaced only when an apply result reports that the
    /// configuration was applied.
    /// </summary>
    private long _configurationRevision;
    private EngineLifecycleState _lifecycle;
    /// <summary>
    /// Cleared by the parameterless constructor, which the other constructor chains to.
    /// </summary>
    private bool _allowChanges = true;
    private IContainer? components = null;

    private Panel HeaderPanel;
    private ComboBox SectionFilterComboBox;
    private Label SectionFilterLabel;
    private Label RevisionLabel;
    private Label RevisionValueLabel;
    private Label LifecycleLabel;
    private Label LifecycleValueLabel;
    private Label CalibrationLabel;
    private Label CalibrationValueLabel;
    private DataGridView ConfigurationGrid;
    private DataGridViewTextBoxColumn SectionColumn;
    private DataGridViewTextBoxColumn ParameterColumn;
    private DataGridViewTextBoxColumn ValueColumn;
    private DataGridViewTextBoxColumn UnitColumn;
    private DataGridViewTextBoxColumn MutabilityColumn;
    private DataGridViewTextBoxColumn ExpectedRangeColumn;
    private DataGridViewTextBoxColumn DescriptionColumn;
    private Panel FooterPanel;
    private Label ApplyRuleLabel;
    private TextBox StatusTextBox;
    private Button ValidateButton;
    private Button ApplyButton;
    private Button CloseButton;

    /// <summary>Supplies candidate validation.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<ZonalPlantConfiguration, long, CancellationToken, Task<ZonalConfigurationEditorOperationResult>>? ValidateCandidateAsync { get; set; }

    /// <summary>Supplies configuration replacement.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<ZonalPlantConfiguration, long, CancellationToken, Task<ZonalConfigurationEditorOperationResult>>? ApplyCandidateAsync { get; set; }

    public ZonalConfigForm()
    {
        InitializeComponent();
        _allowChanges = false; // Demo users cannot change configuration parameters
        ConfigurationGrid.ReadOnly = true; // Demo users cannot change configuration parameters
        ApplyButton.Enabled = false; // Demo users cannot change configuration parameters
    }

    /// <summary>Loads the authoritative snapshot supplied by the engine host.</summary>
    public ZonalConfigForm(ZonalPlantConfiguration configuration, long configurationRevision, EngineLifecycleState lifecycle, bool allowChanges = true) : this()
    {
        LoadConfiguration(configuration, configurationRevision, lifecycle);
    }

    /// <summary>Loads a configuration and its authoritative metadata.</summary>
    public void LoadConfiguration(ZonalPlantConfiguration configuration, long configurationRevision, EngineLifecycleState lifecycle)
    {
        // The document is rebuilt from the supplied configuration, so any unsaved grid edits are
        // lost when PopulateGrid clears the rows.
        _document = ZonalConfigurationEditorDocument.Create(configuration);
        _configurationRevision = configurationRevision;
        _lifecycle = lifecycle;
        RevisionValueLabel.Text = configurationRevision.ToString(CultureInfo.CurrentCulture);
        LifecycleValueLabel.Text = lifecycle.ToString();
        CalibrationValueLabel.Text = $"{configuration.Calibration.Status} — {configuration.Calibration.ProfileId}";
        // Assumed calibration shows in orange; every other status shows in green.
        CalibrationValueLabel.ForeColor = configuration.Calibration.Status == ZonalCalibrationStatus.Assumed ? Color.DarkOrange : Color.DarkGreen;
        ConfigurationGrid.ReadOnly = !_allowChanges; // Demo users cannot change configuration parameters
        // Runs after _lifecycle is set, because PopulateGrid uses the lifecycle to lock cells that
        // need a reset.
        PopulateGrid();
        UpdateApplyAvailability();
    }

    private void PopulateGrid()
    {
        // Rows are cleared before the null check, so a form with nothing loaded shows an empty
        // grid and an empty filter list.
        ConfigurationGrid.Rows.Clear();
        if (_document is null)
        {
            SectionFilterComboBox.Items.Clear();
            return;
        }

        foreach (var field in _document!.Fields)
        {
            int rowIndex = ConfigurationGrid.Rows.Add(field.Section, field.Name, field.ValueText, field.UnitText, field.MutabilityText, field.ExpectedRangeText, field.Description);
            var row = ConfigurationGrid.Rows[rowIndex];
            // The field path stored in the tag is the key that BuildCandidate uses; rows without a
            // string tag are skipped there.
            row.Tag = field.Path;
            // Bool and enum fields get a drop-down instead of a text cell, listing False/True or
            // the enum member names, so the edited value stays a name string.
            if (field.ValueType == typeof(bool) || field.ValueType.IsEnum)
            {
                string[] values = field.ValueType == typeof(bool) ? 
                    [bool.FalseString, bool.TrueString] : 
                    Enum.GetNames(field.ValueType);
                row.Cells[ValueColumn.Index] = new DataGridViewComboBoxCell
                {
                    DataSource = values,
                    Value = field.ValueText,
                    DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton
                };
            }

            // For this type, the cell set above is replaced whatever it was; ValueMember stores
            // the member name while DisplayMember shows the readable label.
            if (field.ValueType == typeof(AttemperatorWaterSupplySource))
            {
                row.Cells[ValueColumn.Index] = new DataGridViewComboBoxCell
                {
                    DataSource = new[]
                    {
                        new { Value = nameof(AttemperatorWaterSupplySource.FeedwaterPumpDischarge), Label = "Feedwater pump discharge" },
                        new { Value = nameof(AttemperatorWaterSupplySource.DrumSteamCondenser), Label = "Drum steam condenser" }
                    },
                    ValueMember = "Value",
                    DisplayMember = "Label",
                    Value = field.ValueText,
                    DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton
                };
            }

            // Only rows whose mutability text is exactly "Reset required" are tinted, and their
            // Value cell is locked while the engine is Running or Paused.
            if (field.MutabilityText == "Reset required")
            {
                row.DefaultCellStyle.BackColor = Color.FromArgb(255, 250, 224);
                row.Cells[ValueColumn.Index].ReadOnly = _lifecycle is EngineLifecycleState.Running or EngineLifecycleState.Paused;
            }

        }

        // The filter list is rebuilt from the new rows and then applied, so a previous selection
        // survives a reload if its section still exists.
        PopulateSectionFilters();
        ApplySectionFilter();
    }

    private void PopulateSectionFilters()
    {
        // Read before the items are cleared, because clearing drops the selection; a null
        // selection falls back to All sections.
        string selectedFilter = Convert.ToString(SectionFilterComboBox.SelectedItem, CultureInfo.CurrentCulture) ?? AllSectionsFilter;
        // Entries are the last dot-separated part of each section, deduplicated ordinally and
        // sorted ignoring case, so sections that share a suffix share one entry.
        var filters = _document!.Fields
            .Select(field => GetSectionSuffix(field.Section))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(filter => filter, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();

        SectionFilterComboBox.BeginUpdate();
        try
        {
            SectionFilterComboBox.Items.Clear();
            SectionFilterComboBox.Items.Add(AllSectionsFilter);
            SectionFilterComboBox.Items.AddRange(filters);
            SectionFilterComboBox.SelectedItem = SectionFilterComboBox.Items.Contains(selectedFilter)
                ? selectedFilter
                : AllSectionsFilter;
        }
        finally
        {
            SectionFilterComboBox.EndUpdate();
        }
    }

    private void ApplySectionFilter()
    {
        string selectedFilter = Convert.ToString(SectionFilterComboBox.SelectedItem, CultureInfo.CurrentCulture) ?? AllSectionsFilter;
        bool showAll = string.Equals(selectedFilter, AllSectionsFilter, StringComparison.Ordinal);

        // The pending edit is committed and the current cell and selection are cleared before rows
        // change visibility, so no hidden row keeps an open editor.
        ConfigurationGrid.EndEdit();
        ConfigurationGrid.CurrentCell = null;
        ConfigurationGrid.ClearSelection();
        foreach (DataGridViewRow row in ConfigurationGrid.Rows)
        {
            string section = Convert.ToString(row.Cells[SectionColumn.Index].Value, CultureInfo.CurrentCulture) ?? string.Empty;
            row.Visible = showAll || string.Equals(GetSectionSuffix(section), selectedFilter, StringComparison.Ordinal);
        }
    }

    private static string GetSectionSuffix(string section)
    {
        // With no dot, LastIndexOf gives -1 and the whole string is returned: "Plant.Furnace"
        // gives "Furnace", and "Furnace" gives itself.
        int separatorIndex = section.LastIndexOf('.');
        return section[(separatorIndex + 1)..];
    }

    private void SectionFilterComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        ApplySectionFilter();
    }

    private async void ValidateButton_Click(object sender, EventArgs e)
    {
        var candidate = BuildCandidate();
        if (!candidate.IsSuccess) { ShowErrors(candidate.Errors); return; }

        // Without a host validator, a successful local build is reported as valid.
        if (ValidateCandidateAsync is null)
        {
            SetStatus("Configuration is locally valid.", false);
            return;
        }

        // updateRevision is false, so validation never changes the stored revision.
        await RunOperationAsync(() => ValidateCandidateAsync(candidate.Configuration!, _configurationRevision, _operationCancellation.Token), false).ConfigureAwait(true);
    }

    private async void ApplyButton_Click(object sender, EventArgs e)
    {
        if (!_allowChanges) // Demo users cannot change configuration parameters
        {
            SetStatus("The demo version uses the default boiler configuration and does not allow changes to be applied or saved.", true);
            return;
        }
            
        var candidate = BuildCandidate();
        if (!candidate.IsSuccess) {
            { ShowErrors(candidate.Errors); 
                return; 
            }
        }
        // Unlike Validate, Save needs a host delegate and reports an error without one.
        if (ApplyCandidateAsync is null) { SetStatus("No command pipe is connected to the editor.", true); return; }

        var result = await RunOperationAsync(() => ApplyCandidateAsync(candidate.Configuration!, _configurationRevision, _operationCancellation.Token), true).ConfigureAwait(true);
        // A null result (exception or cancellation) or a result that was not applied leaves the
        // grid as edited.
        if (result?.ConfigurationWasApplied == true)
        {
            // The baseline is rebuilt from the submitted candidate, not from a reloaded snapshot,
            // so the edited values become the new document.
            _document = ZonalConfigurationEditorDocument.Create(candidate.Configuration!);
            PopulateGrid();
        }
    }

    private ZonalConfigurationEditResult BuildCandidate()
    {
        if (_document is null) return new ZonalConfigurationEditResult { Configuration = null, Errors = ["No configuration is loaded."] };
        // EndEdit commits the value in an open cell editor; otherwise the last typed value would
        // not be read.
        ConfigurationGrid.EndEdit();
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (DataGridViewRow row in ConfigurationGrid.Rows)
        {
            if (row.Tag is not string path) {
                continue;
            }
            // Every tagged row is read, hidden ones included, so filtering never drops fields from
            // the candidate; a null cell becomes empty text.
            values[path] = Convert.ToString(row.Cells[ValueColumn.Index].Value, CultureInfo.CurrentCulture) ?? string.Empty;
        }
        return _document.BuildConfiguration(values);
    }

    private async Task<ZonalConfigurationEditorOperationResult?> RunOperationAsync(Func<Task<ZonalConfigurationEditorOperationResult>> operation, bool updateRevision)
    {
        // Controls stay locked for the whole call and are unlocked in finally, even when the call
        // fails.
        SetBusy(true);
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the following control updates
            // need.
            var result = await operation().ConfigureAwait(true);
            SetStatus(result.Message, !result.Success);
            // Only an apply that the host reports as applied takes the returned revision: if
            // revision 4 is sent and the host returns 5, the label shows 5 and the next submission
            // sends 5.
            if (updateRevision && result.ConfigurationWasApplied)
            {
                _configurationRevision = result.ConfigurationRevision;
                RevisionValueLabel.Text = _configurationRevision.ToString(CultureInfo.CurrentCulture);
            }
            return result;
        }
        catch (OperationCanceledException) when (_operationCancellation.IsCancellationRequested)
        {
            // Form shutdown cancels a pending configuration request; no result is reported.
            return null;
        }
        catch (Exception exception)
        {
            // Any other exception becomes an error status and a null result, so the click handlers
            // treat it as not applied.
            SetStatus(exception.Message, true);
            return null;
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void SetBusy(bool busy)
    {
        ValidateButton.Enabled = !busy;
        // Save becomes enabled again only when changes are allowed and the lifecycle is not
        // Faulted, the same rule UpdateApplyAvailability uses.
        ApplyButton.Enabled = !busy && _allowChanges && CanApply(_lifecycle); // Demo users cannot change configuration parameters
        ConfigurationGrid.Enabled = !busy;
        SectionFilterComboBox.Enabled = !busy;
        UseWaitCursor = busy;
    }

    /// <summary>
    /// Demo users cannot change configuration parameters
    /// </summary>
    private void UpdateApplyAvailability()
    {
        if (!_allowChanges) // Demo users cannot change configuration parameters
        {
            ApplyButton.Enabled = false;
            ApplyRuleLabel.Text = "Demo version: read-only default boiler configuration.";
            ApplyRuleLabel.ForeColor = Color.DarkOrange;
        }
        else
        {
            var applyEnabled = CanApply(_lifecycle);
            ApplyButton.Enabled = applyEnabled;
            // Running and Paused share one rule text. Every other state, Faulted included, shows
            // the persistence text, although Faulted keeps Save disabled.
            ApplyRuleLabel.Text = _lifecycle switch
            {
                EngineLifecycleState.Running or EngineLifecycleState.Paused => "While running, only hot-mutable fields can be edited; the physical state is not reset.",
                _ => $"Changes are applied and persisted to {SupportClass.ConfigurationFileName}."
            };
            ApplyRuleLabel.ForeColor = Color.DarkGreen;
        }
    }

    /// <summary>
    /// Faulted is the only state that blocks Save.
    /// </summary>
    private static bool CanApply(EngineLifecycleState lifecycle) => lifecycle != EngineLifecycleState.Faulted;

    /// <summary>
    /// Shows at most the first eight errors, one per line.
    /// </summary>
    private void ShowErrors(IReadOnlyList<string> errors) => SetStatus(string.Join(Environment.NewLine, errors.Take(8)), true);

    private void SetStatus(string message, bool error)
    {
        StatusTextBox.ForeColor = error ? Color.DarkRed : Color.DarkGreen;
        StatusTextBox.Text = message;
    }

    private void CloseButton_Click(object sender, EventArgs e) => Close();

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Cancelling signals any pending delegate call; RunOperationAsync then returns null for it
        // without writing a status.
        _operationCancellation.Cancel();
        _operationCancellation.Dispose();
        base.OnFormClosed(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a header with the filter and status labels, a grid that fills the middle, and a
    /// footer with the status box and buttons, and connects the filter and button event handlers.
    /// </summary>
    private void InitializeComponent()
    {
        DataGridViewCellStyle sectionCellStyle = new DataGridViewCellStyle();
        HeaderPanel = new Panel();
        CalibrationValueLabel = new Label();
        CalibrationLabel = new Label();
        LifecycleValueLabel = new Label();
        LifecycleLabel = new Label();
        RevisionValueLabel = new Label();
        RevisionLabel = new Label();
        SectionFilterComboBox = new ComboBox();
        SectionFilterLabel = new Label();
        ConfigurationGrid = new DataGridView();
        SectionColumn = new DataGridViewTextBoxColumn();
        ParameterColumn = new DataGridViewTextBoxColumn();
        ValueColumn = new DataGridViewTextBoxColumn();
        UnitColumn = new DataGridViewTextBoxColumn();
        MutabilityColumn = new DataGridViewTextBoxColumn();
        ExpectedRangeColumn = new DataGridViewTextBoxColumn();
        DescriptionColumn = new DataGridViewTextBoxColumn();
        FooterPanel = new Panel();
        StatusTextBox = new TextBox();
        ApplyRuleLabel = new Label();
        CloseButton = new Button();
        ApplyButton = new Button();
        ValidateButton = new Button();
        HeaderPanel.SuspendLayout();
        ((ISupportInitialize)ConfigurationGrid).BeginInit();
        FooterPanel.SuspendLayout();
        SuspendLayout();
        // 
        // HeaderPanel
        // 
        HeaderPanel.Controls.Add(CalibrationValueLabel);
        HeaderPanel.Controls.Add(CalibrationLabel);
        HeaderPanel.Controls.Add(LifecycleValueLabel);
        HeaderPanel.Controls.Add(LifecycleLabel);
        HeaderPanel.Controls.Add(RevisionValueLabel);
        HeaderPanel.Controls.Add(RevisionLabel);
        HeaderPanel.Controls.Add(SectionFilterComboBox);
        HeaderPanel.Controls.Add(SectionFilterLabel);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Location = new Point(0, 0);
        HeaderPanel.Margin = new Padding(3, 4, 3, 4);
        HeaderPanel.Name = "HeaderPanel";
        HeaderPanel.Padding = new Padding(14, 16, 14, 16);
        HeaderPanel.Size = new Size(1353, 68);
        HeaderPanel.TabIndex = 0;
        // 
        // CalibrationValueLabel
        // 
        CalibrationValueLabel.AutoSize = true;
        CalibrationValueLabel.Location = new Point(962, 28);
        CalibrationValueLabel.Name = "CalibrationValueLabel";
        CalibrationValueLabel.Size = new Size(15, 20);
        CalibrationValueLabel.TabIndex = 6;
        CalibrationValueLabel.Text = "-";
        // 
        // CalibrationLabel
        // 
        CalibrationLabel.AutoSize = true;
        CalibrationLabel.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        CalibrationLabel.Location = new Point(866, 28);
        CalibrationLabel.Name = "CalibrationLabel";
        CalibrationLabel.Size = new Size(90, 20);
        CalibrationLabel.TabIndex = 5;
        CalibrationLabel.Text = "Calibration:";
        // 
        // LifecycleValueLabel
        // 
        LifecycleValueLabel.AutoSize = true;
        LifecycleValueLabel.Location = new Point(754, 28);
        LifecycleValueLabel.Name = "LifecycleValueLabel";
        LifecycleValueLabel.Size = new Size(15, 20);
        LifecycleValueLabel.TabIndex = 4;
        LifecycleValueLabel.Text = "-";
        // 
        // LifecycleLabel
        // 
        LifecycleLabel.AutoSize = true;
        LifecycleLabel.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        LifecycleLabel.Location = new Point(675, 28);
        LifecycleLabel.Name = "LifecycleLabel";
        LifecycleLabel.Size = new Size(73, 20);
        LifecycleLabel.TabIndex = 3;
        LifecycleLabel.Text = "Lifecycle:";
        // 
        // RevisionValueLabel
        // 
        RevisionValueLabel.AutoSize = true;
        RevisionValueLabel.Location = new Point(590, 28);
        RevisionValueLabel.Name = "RevisionValueLabel";
        RevisionValueLabel.Size = new Size(15, 20);
        RevisionValueLabel.TabIndex = 2;
        RevisionValueLabel.Text = "-";
        // 
        // RevisionLabel
        // 
        RevisionLabel.AutoSize = true;
        RevisionLabel.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        RevisionLabel.Location = new Point(512, 28);
        RevisionLabel.Name = "RevisionLabel";
        RevisionLabel.Size = new Size(72, 20);
        RevisionLabel.TabIndex = 1;
        RevisionLabel.Text = "Revision:";
        // 
        // SectionFilterComboBox
        // 
        SectionFilterComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        SectionFilterComboBox.FormattingEnabled = true;
        SectionFilterComboBox.Location = new Point(135, 20);
        SectionFilterComboBox.Name = "SectionFilterComboBox";
        SectionFilterComboBox.Size = new Size(340, 28);
        SectionFilterComboBox.TabIndex = 0;
        SectionFilterComboBox.SelectedIndexChanged += SectionFilterComboBox_SelectedIndexChanged;
        // 
        // SectionFilterLabel
        // 
        SectionFilterLabel.AutoSize = true;
        SectionFilterLabel.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        SectionFilterLabel.Location = new Point(14, 24);
        SectionFilterLabel.Name = "SectionFilterLabel";
        SectionFilterLabel.Size = new Size(115, 20);
        SectionFilterLabel.TabIndex = 7;
        SectionFilterLabel.Text = "Filter section:";
        // 
        // ConfigurationGrid
        // 
        ConfigurationGrid.AllowUserToAddRows = false;
        ConfigurationGrid.AllowUserToDeleteRows = false;
        ConfigurationGrid.AllowUserToOrderColumns = true;
        ConfigurationGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        ConfigurationGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        ConfigurationGrid.Columns.AddRange(new DataGridViewColumn[] { SectionColumn, ParameterColumn, ValueColumn, UnitColumn, MutabilityColumn, ExpectedRangeColumn, DescriptionColumn });
        ConfigurationGrid.Dock = DockStyle.Fill;
        ConfigurationGrid.EditMode = DataGridViewEditMode.EditOnEnter;
        ConfigurationGrid.Location = new Point(0, 68);
        ConfigurationGrid.Margin = new Padding(3, 4, 3, 4);
        ConfigurationGrid.MultiSelect = false;
        ConfigurationGrid.Name = "ConfigurationGrid";
        ConfigurationGrid.RowHeadersVisible = false;
        ConfigurationGrid.RowHeadersWidth = 51;
        ConfigurationGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
        ConfigurationGrid.Size = new Size(1353, 759);
        ConfigurationGrid.TabIndex = 1;
        // 
        // SectionColumn
        // 
        sectionCellStyle.WrapMode = DataGridViewTriState.True;
        SectionColumn.DefaultCellStyle = sectionCellStyle;
        SectionColumn.HeaderText = "Section";
        SectionColumn.MinimumWidth = 6;
        SectionColumn.Name = "SectionColumn";
        SectionColumn.ReadOnly = true;
        SectionColumn.Width = 240;
        // 
        // ParameterColumn
        // 
        ParameterColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        ParameterColumn.FillWeight = 150f;
        ParameterColumn.HeaderText = "Parameter";
        ParameterColumn.MinimumWidth = 6;
        ParameterColumn.Name = "ParameterColumn";
        ParameterColumn.ReadOnly = true;
        // 
        // ValueColumn
        // 
        ValueColumn.HeaderText = "Value";
        ValueColumn.MinimumWidth = 6;
        ValueColumn.Name = "ValueColumn";
        ValueColumn.Width = 130;
        // 
        // UnitColumn
        // 
        UnitColumn.HeaderText = "UI Unit";
        UnitColumn.MinimumWidth = 6;
        UnitColumn.Name = "UnitColumn";
        UnitColumn.ReadOnly = true;
        UnitColumn.Width = 85;
        // 
        // MutabilityColumn
        // 
        MutabilityColumn.HeaderText = "Mutability";
        MutabilityColumn.MinimumWidth = 6;
        MutabilityColumn.Name = "MutabilityColumn";
        MutabilityColumn.ReadOnly = true;
        MutabilityColumn.Width = 105;
        // 
        // ExpectedRangeColumn
        // 
        ExpectedRangeColumn.HeaderText = "Educational Range";
        ExpectedRangeColumn.MinimumWidth = 6;
        ExpectedRangeColumn.Name = "ExpectedRangeColumn";
        ExpectedRangeColumn.ReadOnly = true;
        ExpectedRangeColumn.Width = 145;
        // 
        // DescriptionColumn
        // 
        DescriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        DescriptionColumn.HeaderText = "Description";
        DescriptionColumn.MinimumWidth = 6;
        DescriptionColumn.Name = "DescriptionColumn";
        DescriptionColumn.ReadOnly = true;
        // 
        // FooterPanel
        // 
        FooterPanel.Controls.Add(StatusTextBox);
        FooterPanel.Controls.Add(ApplyRuleLabel);
        FooterPanel.Controls.Add(CloseButton);
        FooterPanel.Controls.Add(ApplyButton);
        FooterPanel.Controls.Add(ValidateButton);
        FooterPanel.Dock = DockStyle.Bottom;
        FooterPanel.Location = new Point(0, 827);
        FooterPanel.Margin = new Padding(3, 4, 3, 4);
        FooterPanel.Name = "FooterPanel";
        FooterPanel.Padding = new Padding(14, 16, 14, 16);
        FooterPanel.Size = new Size(1353, 121);
        FooterPanel.TabIndex = 2;
        // 
        // StatusTextBox
        // 
        StatusTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        StatusTextBox.BackColor = SystemColors.Window;
        StatusTextBox.Location = new Point(11, 8);
        StatusTextBox.Margin = new Padding(3, 4, 3, 4);
        StatusTextBox.Multiline = true;
        StatusTextBox.Name = "StatusTextBox";
        StatusTextBox.ReadOnly = true;
        StatusTextBox.ScrollBars = ScrollBars.Vertical;
        StatusTextBox.Size = new Size(1037, 79);
        StatusTextBox.TabIndex = 0;
        StatusTextBox.TabStop = false;
        // 
        // ApplyRuleLabel
        // 
        ApplyRuleLabel.AutoSize = true;
        ApplyRuleLabel.Location = new Point(17, 91);
        ApplyRuleLabel.Name = "ApplyRuleLabel";
        ApplyRuleLabel.Size = new Size(15, 20);
        ApplyRuleLabel.TabIndex = 4;
        ApplyRuleLabel.Text = "-";
        // 
        // CloseButton
        // 
        CloseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        CloseButton.Location = new Point(1246, 8);
        CloseButton.Margin = new Padding(3, 4, 3, 4);
        CloseButton.Name = "CloseButton";
        CloseButton.Size = new Size(90, 40);
        CloseButton.TabIndex = 3;
        CloseButton.Text = "Close";
        CloseButton.UseVisualStyleBackColor = true;
        CloseButton.Click += CloseButton_Click;
        // 
        // ApplyButton
        // 
        ApplyButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        ApplyButton.Location = new Point(1150, 8);
        ApplyButton.Margin = new Padding(3, 4, 3, 4);
        ApplyButton.Name = "ApplyButton";
        ApplyButton.Size = new Size(90, 40);
        ApplyButton.TabIndex = 2;
        ApplyButton.Text = "Save";
        ApplyButton.UseVisualStyleBackColor = true;
        ApplyButton.Click += ApplyButton_Click;
        // 
        // ValidateButton
        // 
        ValidateButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        ValidateButton.Location = new Point(1054, 8);
        ValidateButton.Margin = new Padding(3, 4, 3, 4);
        ValidateButton.Name = "ValidateButton";
        ValidateButton.Size = new Size(90, 40);
        ValidateButton.TabIndex = 1;
        ValidateButton.Text = "Validate";
        ValidateButton.UseVisualStyleBackColor = true;
        ValidateButton.Click += ValidateButton_Click;
        // 
        // ZonalConfigForm
        // 
        AutoScaleDimensions = new SizeF(8f, 20f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1353, 948);
        Controls.Add(ConfigurationGrid);
        Controls.Add(FooterPanel);
        Controls.Add(HeaderPanel);
        Margin = new Padding(3, 4, 3, 4);
        MinimumSize = new Size(1095, 784);
        Name = "ZonalConfigForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Sollania — Unified Configuration";
        HeaderPanel.ResumeLayout(false);
        HeaderPanel.PerformLayout();
        ((ISupportInitialize)ConfigurationGrid).EndInit();
        FooterPanel.ResumeLayout(false);
        FooterPanel.PerformLayout();
        ResumeLayout(false);
    }
}
