using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sollania;

public sealed class MovablePanelOptions
{
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares the same DragCursor instance.
    /// </summary>
    public MovablePanelOptions Clone() => (MovablePanelOptions)MemberwiseClone();

    /// <summary>
    /// Enable or disable dragging of the panel.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Keep the panel within parent's client area while dragging.
    /// </summary>
    public bool KeepWithinParent { get; set; } = true;

    /// <summary>
    /// Extra margins that the panel must keep away from parent's edges.
    /// </summary>
    public Padding MovementMargins { get; set; } = Padding.Empty;

    /// <summary>
    /// Draw a dashed indicator around the panel while dragging.
    /// </summary>
    public bool ShowDragIndicator { get; set; } = true;

    /// <summary>
    /// Size difference used for the drag indicator around the panel.
    /// </summary>
    public int DragIndicatorPadding { get; set; } = 1;

    /// <summary>
    /// Snap behavior (None, DuringDrag, OnDrop).
    /// </summary>
    public SnapBehavior Snap { get; set; } = SnapBehavior.None;

    /// <summary>
    /// Snap grid size.
    /// </summary>
    public Size GridSize { get; set; } = new Size(8, 8);

    /// <summary>
    /// Snap grid origin (defaults to {0,0}).
    /// </summary>
    public Point GridOrigin { get; set; } = Point.Empty;

    /// <summary>
    /// Snap tolerance in pixels.
    /// </summary>
    public int SnapTolerance { get; set; } = 0;

    /// <summary>
    /// Bring panel to front on mouse down.
    /// </summary>
    public bool BringToFrontOnMouseDown { get; set; } = true;

    /// <summary>
    /// Send panel to back on mouse release.
    /// </summary>
    public bool SendToBackOnRelease { get; set; } = false;

    /// <summary>
    /// The mouse cursor to use while panel is being dragged.
    /// </summary>
    public Cursor DragCursor { get; set; } = Cursors.SizeAll;

    /// <summary>
    /// Convenience preset: "snappy" 8px grid during drag.
    /// </summary>
    public static MovablePanelOptions Snappy8() => new()
    {
        Snap = SnapBehavior.DuringDrag,
        GridSize = new Size(8, 8)
    };
}

public sealed class MovablePanelClass : IDisposable
{
    /// <summary>
    /// This reads and writes the shared options object, so a change here also affects anything else
    /// holding the same options.
    /// </summary>
    public bool Enabled { get => _opt.Enabled; set => _opt.Enabled = value; }

    private readonly Control _handle;
    private readonly Control _panel;
    private readonly MovablePanelOptions _opt;

    private bool _dragging;
    private Point _offsetScreen;
    private bool _indicatorVisible;
    private Rectangle _lastIndicatorRect;

    public MovablePanelClass(Control handle, Control panel, MovablePanelOptions options)
    {
        _handle = handle ?? throw new ArgumentNullException(nameof(handle));
        _panel = panel ?? throw new ArgumentNullException(nameof(panel));
        _opt = options ?? throw new ArgumentNullException(nameof(options));

        _handle.MouseDown += OnHandleMouseDown;
        _handle.MouseMove += OnHandleMouseMove;
        _handle.MouseUp += OnHandleMouseUp;
        _handle.MouseCaptureChanged += OnHandleCaptureChanged;

        // also bring to front when clicked anywhere on panel
        _panel.MouseDown += OnPanelMouseDown;
    }

    private void OnPanelMouseDown(object? sender, MouseEventArgs e)
    {
        if (_opt.BringToFrontOnMouseDown)
            _panel.BringToFront();
    }

    private void OnHandleMouseDown(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;

        // The panel comes to the front even when dragging is disabled. Only the drag itself
        // depends on Enabled.
        if (_opt.BringToFrontOnMouseDown)
            _panel.BringToFront();

        if (!_opt.Enabled) return;

        _dragging = true;

        var clickPoint = sender is Control c ?
            c.PointToScreen(e.Location) :
            // fallback
            _handle.PointToScreen(e.Location);

        var panelScreen = _panel.PointToScreen(Point.Empty);
        // The grab point is stored relative to the panel's top-left corner. Every move subtracts
        // it, so the panel keeps its place under the cursor. For example, a click 10,5 inside the
        // panel keeps the cursor 10,5 inside it.
        _offsetScreen = new Point(clickPoint.X - panelScreen.X, clickPoint.Y - panelScreen.Y);

        _handle.Capture = true;

        // Visual feedback
        _handle.Cursor = _opt.DragCursor;
        _panel.Cursor = _opt.DragCursor;
        if (_opt.ShowDragIndicator)
        {
            _lastIndicatorRect = BuildIndicatorRectFromLocation(_panel.Location);
            DrawIndicator(_lastIndicatorRect);
            _indicatorVisible = true;
        }
    }

    private void OnHandleMouseMove(object? sender, MouseEventArgs e)
    {
        if (!_dragging) return;
        if (!_opt.Enabled) return;

        // Use global mouse position to avoid event propogation issues
        var screen = Control.MousePosition;

        Control? parent = _panel.Parent ?? _panel.FindForm();
        if (parent is null) return;

        // Convert screen to the parent's client coordinates
        var clientInParent = parent.PointToClient(screen);

        // Apply the grab offset so the panel doesn't jump to the cursor
        var target = new Point(clientInParent.X - _offsetScreen.X, clientInParent.Y - _offsetScreen.Y);

        // Clamp within parent's client area
        if (_opt.KeepWithinParent)
        {
            // Clamping runs before snapping. It runs again after snapping, because rounding to the
            // grid can push the panel past a margin.
            target = ClampToParent(target, parent, _panel.Size, _opt.MovementMargins);
        }

        // Optional live snapping
        if (_opt.Snap == SnapBehavior.DuringDrag)
        {
            target = ApplySnap(target, _opt.GridOrigin, _opt.GridSize, _opt.SnapTolerance);
            // After snapping, re-check bounds
            if (_opt.KeepWithinParent)
                target = ClampToParent(target, parent, _panel.Size, _opt.MovementMargins);
        }

        // Show drag idicator around the panel
        if (_opt.ShowDragIndicator)
        {
            var newRect = BuildIndicatorRectFromLocation(target);
            if (newRect != _lastIndicatorRect)
            {
                // Erase old, draw new
                if (_indicatorVisible)
                {
                    // DrawReversibleFrame inverts screen pixels, so drawing the same rectangle a
                    // second time removes it; the old frame has to be erased before the new one is
                    // drawn.
                    DrawIndicator(_lastIndicatorRect); // erase
                }

                DrawIndicator(newRect);               // draw
                _lastIndicatorRect = newRect;
                _indicatorVisible = true;
            }
        }

        // Location is assigned only when it changes, which avoids layout and repaint on moves that
        // change nothing.
        if (_panel.Location != target)
            _panel.Location = target;
    }

    private void EndDrag()
    {
        // EndDrag can be reached from both MouseUp and MouseCaptureChanged. Clearing the flag
        // first makes a repeated call do nothing.
        if (!_dragging) return;
        _dragging = false;

        if (_indicatorVisible)
        {
            try
            {
                // Drawing the last rectangle again erases it. The finally block clears the state
                // even if drawing throws, so a later Dispose does not invert the frame back onto
                // the screen.
                DrawIndicator(_lastIndicatorRect); // erase
            }
            finally
            {
                _indicatorVisible = false;
                _lastIndicatorRect = Rectangle.Empty;
            }
        }

        // Final snap on drop if requested
        if (_opt.Snap == SnapBehavior.OnDrop)
        {
            Control? parent = _panel.Parent ?? _panel.FindForm();
            if (parent is not null)
            {
                var p = _panel.Location;
                p = ApplySnap(p, _opt.GridOrigin, _opt.GridSize, _opt.SnapTolerance);
                if (_opt.KeepWithinParent)
                    p = ClampToParent(p, parent, _panel.Size, _opt.MovementMargins);
                // The on-drop snap uses the final location. The snapped point is clamped again
                // when bounds are kept.
                if (_panel.Location != p) _panel.Location = p;
            }
        }

        if (_opt.SendToBackOnRelease)
            _panel.SendToBack();

        // Return back cursor
        _handle.Capture = false;
        _handle.Cursor = Cursors.Default;
        _panel.Cursor = Cursors.Default;

        // Refresh
        if (_opt.Enabled)
        {
            var parent = _panel.Parent ?? _panel.FindForm();
            if (parent is null) return;
            // The parent is repainted to clear any trace left by the inverted frame and the move.
            parent.Refresh();
        }
    }

    private void OnHandleMouseUp(object? sender, MouseEventArgs e) => EndDrag();
    /// <summary>
    /// Releasing capture, including the Capture = false inside EndDrag, raises this event. EndDrag
    /// therefore runs a second time, and the _dragging guard turns that call into a no-op. This
    /// handler also ends the drag when capture is lost to another window.
    /// </summary>
    private void OnHandleCaptureChanged(object? sender, EventArgs e) => EndDrag();

    // --- Helpers ---

    private static Point ApplySnap(Point pt, Point origin, Size grid, int tolerance = 0)
    {
        // The grid width and height are clamped to at least 2, which prevents division by zero for
        // a zero or negative grid size. For example, GridSize 0x0 behaves like 2x2.
        int gw = Math.Max(2, grid.Width);
        int gh = Math.Max(2, grid.Height);

        // Compute nearest grid line positions
        double fx = (pt.X - origin.X) / (double)gw;
        double fy = (pt.Y - origin.Y) / (double)gh;

        // Math.Round uses banker's rounding, so an exact halfway point goes to the even grid line.
        // With a grid of 8 and an offset of 4, the position snaps to 0, while an offset of 12
        // snaps to 16.
        int nx = (int)Math.Round(fx);
        int ny = (int)Math.Round(fy);

        int snappedX = origin.X + nx * gw;
        int snappedY = origin.Y + ny * gh;

        // Apply tolerance: only snap if within ±tolerance of the grid line
        if (tolerance > 0)
        {
            int dx = Math.Abs(snappedX - pt.X);
            int dy = Math.Abs(snappedY - pt.Y);
            // Snapping happens only when both axes are within tolerance; otherwise the point is
            // returned unchanged. With tolerance 3 on an 8 grid, x=10 and y=17 snap to 8,16, but
            // x=12 stays where it is.
            if (dx <= tolerance && dy <= tolerance)
                return new Point(snappedX, snappedY);
            return pt; // not close enough for this grid line
        }

        return new Point(snappedX, snappedY);
    }

    private static Point ClampToParent(Point target, Control parent, Size panelSize, Padding margins)
    {
        int minX = margins.Left;
        int minY = margins.Top;

        // If the panel plus margins is larger than the parent, max is held at min. The panel then
        // pins to the left or top margin instead of getting an inverted range.
        int maxX = Math.Max(minX, parent.ClientSize.Width - panelSize.Width - margins.Right);
        int maxY = Math.Max(minY, parent.ClientSize.Height - panelSize.Height - margins.Bottom);

        int x = Math.Min(Math.Max(target.X, minX), maxX);
        int y = Math.Min(Math.Max(target.Y, minY), maxY);
        return new Point(x, y);
    }

    private Rectangle BuildIndicatorRectFromLocation(Point locationInParent)
    {
        // Convert the parent-client location to SCREEN coords (DrawReversibleFrame expects screen)
        var panelParent = _panel.Parent ?? _panel.FindForm();
        // If the panel has neither a parent nor a form, the indicator falls back to the panel's
        // current screen position.
        var topLeftScreen = panelParent?.PointToScreen(locationInParent) ?? _panel.PointToScreen(Point.Empty);

        // The frame grows by the padding on every side. With padding 1 and a 100x50 panel, the
        // frame is 102x52 and starts one pixel up and to the left.
        return new Rectangle(
            topLeftScreen.X - _opt.DragIndicatorPadding,
            topLeftScreen.Y - _opt.DragIndicatorPadding,
            _panel.Width + 2 * _opt.DragIndicatorPadding,
            _panel.Height + 2 * _opt.DragIndicatorPadding
        );
    }

    private static void DrawIndicator(Rectangle screenRect)
        => ControlPaint.DrawReversibleFrame(screenRect, Color.Black, FrameStyle.Dashed);

    public void Dispose()
    {
        // Erase any visible indicator so we don't leave a ghost on screen
        if (_indicatorVisible)
        {
            try
            {
                DrawIndicator(_lastIndicatorRect);
            }
            catch
            {
                // Ignore exceptions during dispose (e.g., control already destroyed)
            }
            finally
            {
                _indicatorVisible = false;
                _lastIndicatorRect = Rectangle.Empty;
            }
        }

        _handle.MouseDown -= OnHandleMouseDown;
        _handle.MouseMove -= OnHandleMouseMove;
        _handle.MouseUp -= OnHandleMouseUp;
        _handle.MouseCaptureChanged -= OnHandleCaptureChanged;
        _panel.MouseDown -= OnPanelMouseDown;
    }
}
