/*
 * Keeps a set of named panels on a WinForms form draggable by their header labels, and saves and
 * restores their visibility, position and stacking order, plus the window bounds and two option
 * flags, in a JSON file. The constructor copies the name-to-panel map and hooks visibility events.
 * InitializeMovablePanels then creates drag handlers for panels that have a header label.
 * LoadLayout applies the file and pulls back any panel left fully outside the client area, while
 * SaveLayout runs after every visibility change made through the menu, a header double-click or
 * SetPanelVisibility. Revealed panels get a one-second orange header highlight, tracked per label
 * with its own timer.
 */
using System.Text.Json;
using System.Windows.Forms;

namespace Sollania;

public sealed class PanelManagerClass : IDisposable
{
    /// <summary>
    /// Used when no config path is given; it is combined with the current working directory at
    /// construction, not the executable's folder.
    /// </summary>
    public const string DefaultPanelsFileName = "Panels.json";

    private readonly Form _form;
    /// <summary>
    /// Snapshot of the caller's map. Keys are the names written to JSON and stored in menu item
    /// tags, and the same control may appear under two keys, which is why the event hooks use
    /// Distinct.
    /// </summary>
    private readonly Dictionary<string, Control> _panels;
    private readonly ContextMenuStrip _visibilityMenu;
    private readonly string _configPath;
    /// <summary>
    /// Key into _panels of the panel kept below all others; null or a name not in the map turns
    /// that handling off.
    /// </summary>
    private readonly string? _backgroundPanelName;
    /// <summary>
    /// Filled only by InitializeMovablePanels, and only for panels whose header label is found.
    /// </summary>
    private readonly Dictionary<string, MovablePanelClass> _movablePanels = new();
    /// <summary>
    /// A key's presence means that header is highlighted; the tuple holds the colour to restore and
    /// the timer that ends the highlight.
    /// </summary>
    private readonly Dictionary<Label, (Color OriginalColor, System.Windows.Forms.Timer Timer)> _headerHighlights = new();
    /// <summary>
    /// Assigned by InitializeMovablePanels; null until then.
    /// </summary>
    private MovablePanelOptions _defaultOptions = null!;
    private bool _lockMovement;
    /// <summary>
    /// Both flags change only through LoadLayout and are written back by SaveLayout.
    /// </summary>
    private bool _showLogo = true;
    private bool _allowUpdates = true;
    private bool _disposed;

    public bool IsMovementLocked
    {
        get => _lockMovement;
        // Before InitializeMovablePanels the dictionary is empty, so only the flag changes; it is
        // read later as Enabled = !IsMovementLocked in the default options.
        set
        {
            if (_lockMovement == value) return;
            _lockMovement = value;
            foreach (var panel in _movablePanels.Values)
            {
                panel.Enabled = !_lockMovement;
            }
        }
    }

    public bool ShowLogo => _showLogo;
    public bool AllowUpdates => _allowUpdates;

    public PanelManagerClass(
        Form form,
        IDictionary<string, Control> panels,
        ContextMenuStrip visibilityMenu,
        string? configFilePath = null,
        string? backgroundPanelName = null,
        bool lockMovementByDefault = true)
    {
        _form = form ?? throw new ArgumentNullException(nameof(form));
        _visibilityMenu = visibilityMenu ?? throw new ArgumentNullException(nameof(visibilityMenu));
        _backgroundPanelName = backgroundPanelName;
        _lockMovement = lockMovementByDefault;

        ArgumentNullException.ThrowIfNull(panels);
        // ToDictionary builds a new dictionary with the default comparer, so names match
        // case-sensitively and later edits to the caller's dictionary are not seen.
        _panels = panels.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        _configPath = string.IsNullOrWhiteSpace(configFilePath)
            ? Path.Combine(Environment.CurrentDirectory, DefaultPanelsFileName)
            : configFilePath!;

        // Both this and the per-panel subscriptions are removed in Dispose.
        _form.VisibleChanged += OnManagedControlVisibleChanged;
        foreach (var panel in _panels.Values.Distinct())
            panel.VisibleChanged += OnManagedControlVisibleChanged;
    }

    public void InitializeMovablePanels()
    {
        _defaultOptions = new MovablePanelOptions
        {
            Enabled = !IsMovementLocked,
            KeepWithinParent = true,
            MovementMargins = new(0),
            ShowDragIndicator = true,
            DragIndicatorPadding = 2,
            Snap = SnapBehavior.DuringDrag,
            GridSize = new Size(10, 10),
            GridOrigin = new Point(0, 0),
            SnapTolerance = 0,
            BringToFrontOnMouseDown = true,
            DragCursor = Cursors.SizeAll
        };

        // Background panel: stays behind others; no bring-to-front on press; send behind on release.
        MovablePanelOptions? backgroundPanelOptions = null;
        if (!string.IsNullOrEmpty(_backgroundPanelName) && _panels.ContainsKey(_backgroundPanelName))
        {
            // Cloned so the background tweaks do not leak into _defaultOptions, which every other
            // panel shares as one instance.
            backgroundPanelOptions = _defaultOptions.Clone();
            backgroundPanelOptions.BringToFrontOnMouseDown = false;
            backgroundPanelOptions.SendToBackOnRelease = true;
        }

        foreach ((string name, Control control) in _panels)
        {
            // A panel is movable only if it has a direct child label named panel.Name + "Label";
            // otherwise it is skipped here but still saved and listed in the menu.
            Label? headerLabel = FindPanelHeaderLabel(control);
            if (headerLabel is null) continue;

            MovablePanelOptions options = backgroundPanelOptions is not null && string.Equals(name, _backgroundPanelName, StringComparison.Ordinal)
                ? backgroundPanelOptions
                : _defaultOptions;

            _movablePanels[name] = new MovablePanelClass(headerLabel, control, options);
        }
    }

    /// <summary>
    /// Writes synchronously and lets file errors propagate, unlike LoadLayout. It runs after every
    /// visibility change, so the file tracks the UI closely.
    /// </summary>
    public void SaveLayout()
    {
        EnsureNotDisposed();

        var config = new PanelsConfigRoot();

        // Panels in current z-order: first → top. This preserves dynamic z-order for movable panels
        // (BringToFront/SendToBack).
        var panelsInZOrder = _panels
            .Where(kvp => kvp.Value.Parent == _form)
            .OrderBy(kvp => _form.Controls.GetChildIndex(kvp.Value))
            .ToList();

        // GetChildIndex 0 is the topmost control, so the list runs top to bottom. Only direct
        // children of the form are ordered this way.
        foreach ((var name, var control) in panelsInZOrder)
        {
            config.Panels.Add(new PanelLayout
            {
                Name = name,
                IsVisible = control.Visible,
                X = control.Location.X,
                Y = control.Location.Y
            });
        }

        // Ensure we don't miss any managed panels that were not parented (defensive).
        foreach ((var name, var control) in _panels)
        {
            // Panels parented elsewhere are appended after the ordered ones; names compare with
            // ordinal ==.
            if (config.Panels.Any(p => p.Name == name)) continue;

            config.Panels.Add(new PanelLayout
            {
                Name = name,
                IsVisible = control.Visible,
                X = control.Location.X,
                Y = control.Location.Y
            });
        }

        if (_form.WindowState == FormWindowState.Maximized)
        {
            // RestoreBounds holds the normal-state bounds. Location is marked empty so the loader
            // leaves it alone and only the restore size is reapplied.
            var maximizedRestoreBounds = _form.RestoreBounds;
            config.FormBounds.IsMaximized = true;
            // When maximized, persist the last non-maximized window size.
            config.FormBounds.Location = new LocationDto { IsEmpty = true, X = 0, Y = 0 };
            config.FormBounds.Size = new SizeDto
            {
                IsEmpty = false,
                Width = maximizedRestoreBounds.Width,
                Height = maximizedRestoreBounds.Height
            };
        }
        else
        {
            config.FormBounds.IsMaximized = false;
            config.FormBounds.Location = new LocationDto { IsEmpty = false, X = _form.Location.X, Y = _form.Location.Y };
            config.FormBounds.Size = new SizeDto { IsEmpty = false, Width = _form.Size.Width, Height = _form.Size.Height };
        }

        config.ShowLogo = _showLogo;
        config.AllowUpdates = _allowUpdates;

        // A null naming policy keeps the C# property names as JSON keys; LoadLayout uses the same
        // setting so keys match.
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = null
        };

        string json = JsonSerializer.Serialize(config, options);
        File.WriteAllText(_configPath, json);
    }

    /// <summary>
    /// A missing file, a read failure or invalid JSON all return quietly, leaving panels, bounds
    /// and both flags unchanged.
    /// </summary>
    public void LoadLayout()
    {
        EnsureNotDisposed();

        if (!File.Exists(_configPath))
            return;

        PanelsConfigRoot? config;
        try
        {
            string json = File.ReadAllText(_configPath);
            config = JsonSerializer.Deserialize<PanelsConfigRoot>(json, new JsonSerializerOptions
            {
                PropertyNamingPolicy = null
            });
        }
        catch
        {
            return;
        }

        // The JSON literal null deserialises to null.
        if (config is null) return;

        // Restore panel visibility, position, and z-order (first = top, last = bottom).
        // The background panel is then sent behind all others.
        if (config.Panels is { Count: > 0 })
        {
            // Names not in the map are skipped, and managed panels absent from the file keep their
            // current state.
            foreach (PanelLayout layout in config.Panels)
            {
                if (!_panels.TryGetValue(layout.Name, out Control? control)) continue;
                control.Visible = layout.IsVisible;
                control.Location = new Point(layout.X, layout.Y);
            }

            // Bringing each panel to front from last to first leaves the first entry on top. For
            // [A, B, C]: C, then B, then A go to the front, giving A over B over C, which is the
            // order SaveLayout wrote.
            for (int i = config.Panels.Count - 1; i >= 0; i--)
            {
                PanelLayout layout = config.Panels[i];
                if (!_panels.TryGetValue(layout.Name, out Control? control)) continue;
                control.BringToFront();
            }

            // Runs after the reorder so the background panel ends at the bottom whatever its saved
            // position.
            if (!string.IsNullOrEmpty(_backgroundPanelName) && _panels.TryGetValue(_backgroundPanelName, out Control? bgPanel))
            {
                bgPanel.SendToBack();
            }
        }

        // Bounds go first so the clamp below measures the restored client size.
        ApplyFormBounds(config.FormBounds);

        EnsurePanelsWithinFormBounds();

        _showLogo = config.ShowLogo;
        _allowUpdates = config.AllowUpdates;
    }

    /// <summary>
    /// Touches only panels that do not intersect the client area at all. Each one walks toward the
    /// client centre in about 10 px steps until it lies fully inside with a 10 px inset. Example:
    /// client 800x600 and a 100x50 panel at (1000,100). The direction is about (-0.966, 0.26), so
    /// each step truncates to x-10, y+2, and after 31 steps it stops at (690,162), whose right edge
    /// is 790.
    /// </summary>
    private void EnsurePanelsWithinFormBounds()
    {
        var clientArea = _form.ClientRectangle;
        // Centre in client coordinates, the same space as Location for panels parented to the
        // form.
        var formCenter = new Point(clientArea.Width / 2, clientArea.Height / 2);
        
        foreach (var (controlName, control) in _panels)
        {
            var controlBounds = new Rectangle(control.Location, control.Size);
            
            // If control is completely outside form bounds, move it towards the form center
            if (!clientArea.IntersectsWith(controlBounds))
            {
                var controlCenter = new Point(
                    control.Location.X + control.Width / 2,
                    control.Location.Y + control.Height / 2
                );
                
                // Calculate direction from control to form center
                var dx = formCenter.X - controlCenter.X;
                var dy = formCenter.Y - controlCenter.Y;
                var distance = Math.Sqrt(dx * dx + dy * dy);
                
                // With zero distance there is no direction to move, so the panel stays where it
                // is.
                if (distance > 0)
                {
                    double stepX = dx / distance;
                    double stepY = dy / distance;
                    
                    var currentLocation = control.Location;
                    const int step = 10;
                    const int maxAttempts = 1000;
                    int attempts = 0;
                    
                    while (attempts < maxAttempts)
                    {
                        currentLocation = new Point(
                            (int)(currentLocation.X + stepX * step),
                            (int)(currentLocation.Y + stepY * step)
                        );

                        var newBounds = new Rectangle(currentLocation, control.Size);
                        
                        // A panel wider or taller than the client area minus 20 px can never pass
                        // this test, so its walk runs all maxAttempts steps.
                        bool isWithinFormBounds = newBounds.Left >= clientArea.Left + 10 &&
                                                  newBounds.Right <= clientArea.Right - 10 &&
                                                  newBounds.Top >= clientArea.Top + 10 &&
                                                  newBounds.Bottom <= clientArea.Bottom - 10;
                        
                        if (isWithinFormBounds)
                        {
                            control.Location = currentLocation;
                            break;
                        }
                        
                        attempts++;
                    }

                    // After 1000 steps without a fit, the panel is left wherever the walk ended,
                    // which can be past the centre.
                    if (attempts >= maxAttempts)
                    {
                        control.Location = currentLocation;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The menu is rebuilt on every open so its checkmarks match current visibility; it drops down
    /// from the anchor's bottom-left corner.
    /// </summary>
    public void ShowVisibilityMenu(Control anchorControl)
    {
        EnsureNotDisposed();
        ArgumentNullException.ThrowIfNull(anchorControl);

        RebuildVisibilityMenuItems();

        var location = new Point(0, anchorControl.Height);
        _visibilityMenu.Show(anchorControl, location);
    }

    /// <summary>
    /// Acts only when the label's direct parent is a managed panel. That panel is hidden, saved and
    /// the menu refreshed so its checkmark clears.
    /// </summary>
    public void HandlePanelHeaderDoubleClick(Label headerLabel)
    {
        EnsureNotDisposed();
        ArgumentNullException.ThrowIfNull(headerLabel);

        var owner = headerLabel.Parent;
        if (owner is null) return;
        if (!_panels.ContainsValue(owner)) return;

        owner.Visible = false;
        SaveLayout();
        RebuildVisibilityMenuItems();
    }

    /// <summary>
    /// For a maximized window the size is set in Normal state first, so it becomes the restore size
    /// before maximizing; the location is ignored then.
    /// </summary>
    private void ApplyFormBounds(FormBoundsConfig? bounds)
    {
        if (bounds is null) return;

        if (bounds.IsMaximized)
        {
            SizeDto? size = bounds.Size;
            if (size is not null && !size.IsEmpty)
            {
                _form.WindowState = FormWindowState.Normal;
                _form.Size = new Size(size.Width, size.Height);
            }

            _form.WindowState = FormWindowState.Maximized;
        }
        else
        {
            _form.WindowState = FormWindowState.Normal;

            SizeDto? size = bounds.Size;
            if (size is not null && !size.IsEmpty)
                _form.Size = new Size(size.Width, size.Height);

            LocationDto? loc = bounds.Location;
            if (loc is not null && !loc.IsEmpty)
                _form.Location = new Point(loc.X, loc.Y);
        }
    }

    /// <summary>
    /// Each menu item's text comes from the header label, falling back to the key, and its Tag
    /// carries the key back to the click handler.
    /// </summary>
    private void RebuildVisibilityMenuItems()
    {
        _visibilityMenu.Items.Clear();

        foreach ((string name, Control control) in _panels)
        {
            string displayText = GetPanelDisplayText(control) ?? name;
            var item = new ToolStripMenuItem(displayText)
            {
                Checked = control.Visible,
                CheckOnClick = true,
                Tag = name
            };

            item.Click += OnPanelVisibilityMenuItemClick;
            _visibilityMenu.Items.Add(item);
        }

        _visibilityMenu.Items.Add(new ToolStripSeparator());

        var lockMovItem = new ToolStripMenuItem("Lock movement of all panels")
        {
            CheckOnClick = true,
            Checked = IsMovementLocked
        };
        // Changes the lock only; the lock state is not saved to the file.
        lockMovItem.Click += (s, _) =>
        {
            IsMovementLocked = lockMovItem.Checked;
        };
        _visibilityMenu.Items.Add(lockMovItem);


        var showAllItem = new ToolStripMenuItem("Show all panels");
        showAllItem.Click += (s, _) =>
        {
            foreach ((string _, Control control) in _panels)
                control.Visible = true;
            // Making everything visible can leave the background panel above others, so it is
            // pushed back down.
            if (!string.IsNullOrEmpty(_backgroundPanelName) && _panels.TryGetValue(_backgroundPanelName, out Control? bgPanel))
            {
                bgPanel.SendToBack();
            }
            SaveLayout();
            RebuildVisibilityMenuItems();
        };
        _visibilityMenu.Items.Add(showAllItem);

        var hideAllItem = new ToolStripMenuItem("Hide all panels");
        hideAllItem.Click += (_, _) =>
        {
            foreach ((string _, Control control) in _panels)
                control.Visible = false;

            SaveLayout();
            RebuildVisibilityMenuItems();
        };
        _visibilityMenu.Items.Add(hideAllItem);
    }

    /// <summary>
    /// CheckOnClick flips Checked before Click is raised, so item.Checked is already the requested
    /// state.
    /// </summary>
    private void OnPanelVisibilityMenuItemClick(object? sender, EventArgs e)
    {
        if (sender is not ToolStripMenuItem item) return;
        if (item.Tag is not string panelName) return;

        SetPanelVisibility(panelName, item.Checked);
    }

    /// <summary>
    /// An unknown name returns without saving. Otherwise the layout is saved whether the panel was
    /// shown or hidden.
    /// </summary>
    public void SetPanelVisibility(string panelName, bool visible)
    {
        EnsureNotDisposed();

        if (!_panels.TryGetValue(panelName, out Control? control))
            return;

        control.Visible = visible;
        // Reads control.Visible instead of the argument; WinForms reports false while a parent is
        // hidden, and then no highlight or reordering happens.
        if (control.Visible)
        {
            Label? headerLabel = FindPanelHeaderLabel(control);
            if (headerLabel is not null)
                HighlightPanelHeader(headerLabel);

            if (!string.IsNullOrEmpty(_backgroundPanelName) && _panels.TryGetValue(_backgroundPanelName, out Control? bgPanel))
            {
                bgPanel.SendToBack();
                // Keep the background panel below all other managed panels regardless of the selected one.
                if (!ReferenceEquals(control, bgPanel))
                {
                    // The selected panel goes to the top, but the background panel itself is never
                    // raised.
                    control.BringToFront();
                }
            }
            else
            {
                control.BringToFront();
            }
        }
        SaveLayout();
    }

    /// <summary>
    /// The original colour is captured only on the first call. A repeat call while the header is
    /// highlighted just restarts the 1000 ms timer, so orange is never stored as the colour to
    /// restore.
    /// </summary>
    private void HighlightPanelHeader(Label headerLabel)
    {
        if (!_headerHighlights.TryGetValue(headerLabel, out (Color OriginalColor, System.Windows.Forms.Timer Timer) highlightState))
        {
            var timer = new System.Windows.Forms.Timer { Interval = 1000 };
            highlightState = (headerLabel.BackColor, timer);
            _headerHighlights.Add(headerLabel, highlightState);
            // The tick clears the highlight, which stops and disposes this timer, so it fires at
            // most once.
            timer.Tick += (_, _) => ClearPanelHeaderHighlight(headerLabel);
            headerLabel.VisibleChanged += OnHighlightedHeaderStateChanged;
            headerLabel.Disposed += OnHighlightedHeaderStateChanged;
        }

        highlightState.Timer.Stop();
        highlightState.Timer.Start();
        headerLabel.BackColor = Color.Orange;
    }

    /// <summary>
    /// Hiding the form or any managed panel sweeps every tracked header whose Visible now reads
    /// false and restores its colour.
    /// </summary>
    private void OnManagedControlVisibleChanged(object? sender, EventArgs e)
    {
        if (sender is Control control && !control.Visible)
        {
            foreach (Label header in _headerHighlights.Keys.Where(header => !header.Visible).ToArray())
                ClearPanelHeaderHighlight(header);
        }
    }

    private void OnHighlightedHeaderStateChanged(object? sender, EventArgs e)
    {
        // A live, undisposed, visible header keeps its highlight; any other state clears it.
        if (sender is Label { IsDisposed: false, Disposing: false, Visible: true })
            return;

        if (sender is Label headerLabel)
            ClearPanelHeaderHighlight(headerLabel);
    }

    /// <summary>
    /// Remove returns false if already cleared, so a later tick, hide or Dispose for the same label
    /// does nothing. Otherwise it unhooks the label, disposes its timer, and restores the colour
    /// only on a label that is still usable.
    /// </summary>
    private void ClearPanelHeaderHighlight(Label headerLabel)
    {
        if (!_headerHighlights.Remove(headerLabel, out (Color OriginalColor, System.Windows.Forms.Timer Timer) highlightState))
            return;

        headerLabel.VisibleChanged -= OnHighlightedHeaderStateChanged;
        headerLabel.Disposed -= OnHighlightedHeaderStateChanged;
        highlightState.Timer.Stop();
        highlightState.Timer.Dispose();

        if (!headerLabel.IsDisposed && !headerLabel.Disposing)
            headerLabel.BackColor = highlightState.OriginalColor;
    }

    /// <summary>
    /// Searches direct children only and takes the first label whose name matches exactly.
    /// </summary>
    private static Label? FindPanelHeaderLabel(Control panel)
    {
        string expectedLabelName = panel.Name + "Label";
        return panel.Controls.OfType<Label>().FirstOrDefault(lbl => lbl.Name == expectedLabelName);
    }

    /// <summary>
    /// Null or blank header text returns null so the caller falls back to the panel's key.
    /// </summary>
    private static string? GetPanelDisplayText(Control panel)
    {
        Label? headerLabel = FindPanelHeaderLabel(panel);
        if (headerLabel is null) return null;

        return string.IsNullOrWhiteSpace(headerLabel.Text) ? null : headerLabel.Text;
    }

    private void EnsureNotDisposed()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
    }

    /// <summary>
    /// Repeat calls return at once. It unhooks events, restores highlighted headers and disposes
    /// the drag handlers; the form, panels and menu passed in are not disposed here.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _form.VisibleChanged -= OnManagedControlVisibleChanged;
        foreach (var panel in _panels.Values.Distinct())
            panel.VisibleChanged -= OnManagedControlVisibleChanged;

        foreach (Label header in _headerHighlights.Keys.ToArray())
            ClearPanelHeaderHighlight(header);

        foreach (var panelManager in _movablePanels.Values)
        {
            panelManager.Dispose();
        }
        _movablePanels.Clear();

        _form?.Refresh();
    }
}

/// <summary>
/// One entry per managed panel; list order is stacking order, topmost first.
/// </summary>
internal sealed class PanelLayout
{
    public string Name { get; set; } = string.Empty;
    public bool IsVisible { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
}

/// <summary>
/// IsEmpty = true tells ApplyFormBounds to keep the current location, as written for maximized
/// windows.
/// </summary>
internal sealed class LocationDto
{
    public bool IsEmpty { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
}

/// <summary>
/// IsEmpty = true makes ApplyFormBounds skip resizing.
/// </summary>
internal sealed class SizeDto
{
    public bool IsEmpty { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}

/// <summary>
/// When IsMaximized is true, Size is the restore size and Location is not applied.
/// </summary>
internal sealed class FormBoundsConfig
{
    public bool IsMaximized { get; set; }
    public LocationDto Location { get; set; } = new();
    public SizeDto Size { get; set; } = new();
}

/// <summary>
/// ShowLogo and AllowUpdates default to true, so a file without those keys loads them as true.
/// </summary>
internal sealed class PanelsConfigRoot
{
    public List<PanelLayout> Panels { get; set; } = new();
    public FormBoundsConfig FormBounds { get; set; } = new();
    public bool ShowLogo { get; set; } = true;
    public bool AllowUpdates { get; set; } = true;
}
