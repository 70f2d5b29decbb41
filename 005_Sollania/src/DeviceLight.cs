/*
 * Draws the control's Text as a word that is lit or unlit and can blink, over a transparent, solid
 * or image background. A WinForms timer flips _blinkVisible on each tick and invalidates. OnPaint
 * then picks OffColor or OnColor from IsOn, BlinkEnabled, whether the timer runs and that phase.
 * UpdateBlinking is the one place that starts or stops the timer; IsOn, BlinkEnabled, Text,
 * visibility, parent changes and handle creation all call it. The text centre is stored as
 * fractions of an anchor rectangle (the image destination when a background image exists, else the
 * client area), so the word keeps its relative spot when sizes change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Simple LED-like device with blinking text/"word".
/// </summary>
[DefaultProperty(nameof(Text))]
[DefaultEvent("Click")]
[DesignerCategory("Code")]
public class DeviceLight : Control
{
    // Blink timer and state
    private readonly System.Windows.Forms.Timer _blinkTimer;
    private bool _blinkVisible = true;
    private bool _isOn = false;
    private bool _blinkEnabled = true;
    private int _blinkInterval = 500; // ms
    /// <summary>
    /// Fractions of the anchor rectangle's width and height, where 0,0 is its top-left corner and
    /// 0.5,0.5 its centre. With the defaults of 0, the word is centred on the anchor's top-left
    /// corner.
    /// </summary>
    private float _textRelX = 0f, _textRelY = 0f;

    // Appearance colors
    private Color _onColor = Color.Lime;
    private Color _offColor = Color.FromArgb(64, 64, 64);

    public DeviceLight()
    {
        SetStyle(
            ControlStyles.UserPaint |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.ResizeRedraw |
            ControlStyles.SupportsTransparentBackColor, // helps when parent is glass or transparent-based
            true
        );

        Size = new Size(64, 64);
        BackColor = Color.Transparent;
        Font = new Font("Segoe UI", 12f, FontStyle.Bold);
        ForeColor = Color.White;

        // Created stopped; UpdateBlinking starts it only after a window handle exists.
        _blinkTimer = new System.Windows.Forms.Timer { Interval = _blinkInterval };
        _blinkTimer.Tick += BlinkTimerOnTick;
    }

    #region Public Properties

    [Category("Behavior")]
    [Description("Indicates whether the word is lit.")]
    [DefaultValue(false)]
    public bool IsOn
    {
        get => _isOn;
        set
        {
            if (_isOn == value) return;
            _isOn = value;
            UpdateBlinking();
            Invalidate();
        }
    }

    [Category("Behavior")]
    [Description("When true, the word blinks while IsOn is true.")]
    [DefaultValue(true)]
    public bool BlinkEnabled
    {
        get => _blinkEnabled;
        set
        {
            if (_blinkEnabled == value) return;
            _blinkEnabled = value;
            UpdateBlinking();
            Invalidate();
        }
    }

    [Category("Behavior")]
    [Description("Blink interval in milliseconds (minimum 50 ms).")]
    [DefaultValue(500)]
    public int BlinkInterval
    {
        get => _blinkInterval;
        set
        {
            // Values below 50 are raised to 50, so 20 becomes 50. Comparing after clamping means
            // 20 and 50 count as the same setting.
            int clamped = value < 50 ? 50 : value;
            if (_blinkInterval == clamped) return;

            _blinkInterval = clamped;
            _blinkTimer.Interval = _blinkInterval; // safe even if the timer is disabled
        }
    }

    [Category("Appearance")]
    [Description("X position of the text center, in pixels, relative to the upper-left corner.")]
    [DefaultValue(0)]
    public int TextPositionX
    {
        get
        {
            // Turns the stored fraction back into pixels. For an anchor of 0,0,64,64 and a
            // fraction of 0.5, this returns 32.
            Rectangle anchor = GetTextAnchorRect();
            if (anchor.Width <= 0) return 0;
            return (int)Math.Round(anchor.X + _textRelX * anchor.Width);
        }
        set
        {
            Rectangle anchor = GetTextAnchorRect();
            // Stores a fraction rather than pixels. With anchor X=8, width 80 and value 48, the
            // fraction is (48-8)/80 = 0.5. After a resize, reading the property back gives a
            // different pixel value.
            _textRelX = anchor.Width <= 0 ? 0f : (float)(value - anchor.X) / anchor.Width;
            Invalidate();
        }
    }

    [Category("Appearance")]
    [Description("Y position of the text center, in pixels, relative to the upper-left corner.")]
    [DefaultValue(0)]
    public int TextPositionY
    {
        get
        {
            Rectangle anchor = GetTextAnchorRect();
            if (anchor.Height <= 0) return 0;
            return (int)Math.Round(anchor.Y + _textRelY * anchor.Height);
        }
        set
        {
            Rectangle anchor = GetTextAnchorRect();
            _textRelY = anchor.Height <= 0 ? 0f : (float)(value - anchor.Y) / anchor.Height;
            Invalidate();
        }
    }

    [Category("Appearance")]
    [Description("Color when the word is lit.")]
    [DefaultValue(typeof(Color), "Lime")]
    public Color OnColor
    {
        get => _onColor;
        set
        {
            if (_onColor == value) return;
            _onColor = value;
            Invalidate();
        }
    }

    [Category("Appearance")]
    [Description("Color when the word is unlit.")]
    [DefaultValue(typeof(Color), "64, 64, 64")]
    public Color OffColor
    {
        get => _offColor;
        set
        {
            if (_offColor == value) return;
            _offColor = value;
            Invalidate();
        }
    }

    [Category("Appearance")]
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public override string Text
    {
        get => base.Text;
        [param: AllowNull]
        set
        {
            if (base.Text == value) return;
            base.Text = value;
            // Text takes part in the blink decision, because an empty string stops the timer.
            UpdateBlinking();
            Invalidate();
        }
    }

    [Category("Appearance")]
    public override Font Font
    {
        get => base.Font;
        [param: AllowNull]
        set
        {
            if (Equals(base.Font, value)) return;
            base.Font = value;
            Invalidate();
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Event raised when the device is clicked.
    /// </summary>
    [Category("Action")]
    [Description("Raised when the device is clicked.")]
    public event EventHandler? DeviceClick;

    protected virtual void OnDeviceClick(EventArgs e)
    {
        // OnClick raises the base Click event first, so Click handlers run before DeviceClick
        // handlers.
        DeviceClick?.Invoke(this, e);
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        OnDeviceClick(e);
    }
    #endregion

    #region Painting & Rendering

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams cp = base.CreateParams;
            cp.ExStyle |= 0x20; // WS_EX_TRANSPARENT for true "ignore DC" transparency.
            return cp;
        }
    }

    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
        // Handles Parent.BackgroundImage, parent gradients, flat colors, etc.
        if (BackColor.A == 0 || BackColor == Color.Transparent)
        {
            // Used for any colour whose alpha is 0, not only Color.Transparent.
            PaintTransparentBackground(pevent.Graphics);
        }
        else
        {
            using SolidBrush brush = new(BackColor);
            pevent.Graphics.FillRectangle(brush, ClientRectangle);
        }
    }

    private void PaintTransparentBackground(Graphics g)
    {
        // With no parent there is nothing to copy from, so no background is painted.
        if (Parent == null)
            return;

        // Save current graphics state
        GraphicsState state = g.Save();

        try
        {
            // Translate coordinate system: (0,0) becomes this control's top-left.
            g.TranslateTransform(-Left, -Top);
            // Moves the origin so that the parent's pixel under this control's top-left corner
            // draws at 0,0. The clip given to the parent covers its whole client area.
            PaintEventArgs pe = new PaintEventArgs(g, Parent.ClientRectangle);

            // Background first, then the parent's own paint, so parent images and gradients show
            // through. Sibling controls under this one are not drawn in this pass.
            InvokePaintBackground(Parent, pe);
            InvokePaint(Parent, pe);
        }
        finally
        {
            // Restored in finally so the translation cannot leak into OnPaint, even if the
            // parent's painting throws.
            g.Restore(state);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;

        // Keep smoothing settings reasonable for perf & quality
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.PixelOffsetMode = PixelOffsetMode.Half;

        // Draw optional background image first
        if (BackgroundImage != null)
        {
            DrawBackgroundImage(g);
        }

        // Draw the word/text on top
        if (!string.IsNullOrEmpty(Text))
        {
            // When IsOn is true, OffColor is used only during the hidden phase while the timer
            // runs. In the designer, or before a handle exists, the timer is stopped, so a lit
            // word shows solid OnColor.
            Color drawColor = !IsOn
                ? OffColor
                : (BlinkEnabled && _blinkTimer.Enabled && !_blinkVisible)
                    ? OffColor // phase off
                    : OnColor; // phase on

            // Center text around relative X/Y
            Point textCenter = GetTextCenterPoint();

            // Size.Empty gives no bounds. The flags match the DrawText call so the centring uses
            // the same metrics that are drawn.
            var textSize = TextRenderer.MeasureText(g, Text, Font, Size.Empty, // <-- no bounds
                TextFormatFlags.NoPadding);

            // For a centre of (32,32) and text measuring 40x22, drawing starts at (12,21).
            int textX = textCenter.X - (textSize.Width / 2);
            int textY = textCenter.Y - (textSize.Height / 2);

            TextRenderer.DrawText(
                g,
                Text,
                Font,
                new Point(textX, textY),
                drawColor,
                TextFormatFlags.NoPadding
            );
        }
    }

    /// <summary>
    /// Returns the absolute center point for the text, given the relative position.
    /// </summary>
    private Point GetTextCenterPoint()
    {
        Rectangle anchor = GetTextAnchorRect();
        // Falls back when the anchor collapses, for example a zoomed image rounded to zero width.
        if (anchor.Width <= 0 || anchor.Height <= 0)
            anchor = ClientRectangle; // fallback

        float x = anchor.X + _textRelX * anchor.Width;
        float y = anchor.Y + _textRelY * anchor.Height;
        return new Point((int)Math.Round(x), (int)Math.Round(y));
    }

    private Rectangle GetTextAnchorRect()
    {
        // With no image, the fractions are relative to the whole client area.
        if (BackgroundImage == null)
            return ClientRectangle;

        return ComputeImageDestRect();
    }

    /// <summary>
    /// Draws BackgroundImage using the current BackgroundImageLayout.
    /// Uses the same mapping ComputeImageDestRect() uses (so relative positions stay stable).
    /// </summary>
    private void DrawBackgroundImage(Graphics g)
    {
        var bmp = BackgroundImage;
        if (bmp == null) return;

        var client = ClientRectangle;

        if (BackgroundImageLayout == ImageLayout.Tile)
        {
            // The brush is shifted to the client origin so the tile grid starts at the control's
            // top-left corner.
            using var brush = new TextureBrush(bmp);
            brush.TranslateTransform(client.X, client.Y);
            g.FillRectangle(brush, client);
            return;
        }

        // This is the same rectangle GetTextAnchorRect returns, so the text fractions line up with
        // the drawn image.
        var dest = ComputeImageDestRect();
        g.DrawImage(bmp, dest);
    }

    /// <summary>
    /// Computes the destination rectangle for the BackgroundImage based on BackgroundImageLayout.
    /// ImageLayout behavior matches the Control class.
    /// </summary>
    private Rectangle ComputeImageDestRect()
    {
        Image? bmp = BackgroundImage;
        if (bmp == null)
            return ClientRectangle;

        Rectangle client = ClientRectangle;
        if (client.Width <= 0 || client.Height <= 0)
            return client;

        switch (BackgroundImageLayout)
        {
            case ImageLayout.Stretch:
                return client;

            case ImageLayout.Center:
                // Offsets go negative when the image is larger than the client area. For a
                // 64-pixel client and a 100-pixel image, x = -18, which crops both sides evenly.
                return new Rectangle(
                    client.X + (client.Width - bmp.Width) / 2,
                    client.Y + (client.Height - bmp.Height) / 2,
                    bmp.Width,
                    bmp.Height);

            case ImageLayout.None:
                return new Rectangle(client.Location, bmp.Size);

            case ImageLayout.Zoom:
                // "Zoom" in WinForms is effectively aspect-correct fit inside client with possible centering.
                float scale = Math.Min((float)client.Width / bmp.Width, (float)client.Height / bmp.Height);
                int w = (int)Math.Round(bmp.Width * scale);
                int h = (int)Math.Round(bmp.Height * scale);
                return new Rectangle(
                    client.X + (client.Width - w) / 2,
                    client.Y + (client.Height - h) / 2,
                    w,
                    h);

            // Tiles cover the whole client, so the text anchor is the client area.
            case ImageLayout.Tile:
                // Handled separately with TextureBrush
                return client;
        }

        // Any other layout value falls back to the client area.
        return client;
    }

    #endregion

    #region Blinking

    private void BlinkTimerOnTick(object? sender, EventArgs e)
    {
        // Only the phase is flipped here; OnPaint turns it into a colour.
        _blinkVisible = !_blinkVisible;
        Invalidate(); // re-draw with toggled color
    }

    /// <summary>
    /// The timer runs only outside design mode, once a handle exists, and while BlinkEnabled, IsOn,
    /// Visible and non-empty Text all hold. Each path that stops it sets _blinkVisible to true, so
    /// the next start begins in the lit phase.
    /// </summary>
    private void UpdateBlinking()
    {
        // While in the designer, we do *not* start the timer, but we do keep state consistent.
        if (DesignMode || !IsHandleCreated)
        {
            // Just ensure state is consistent without spinning the timer.
            if (_blinkTimer.Enabled)
                _blinkTimer.Stop();
            _blinkVisible = true;
            return;
        }

        // At runtime, start/stop the timer as needed.
        if (BlinkEnabled && IsOn && Visible && !string.IsNullOrEmpty(Text))
        {
            // Reapplied on each call so the timer matches BlinkInterval before it starts.
            _blinkTimer.Interval = _blinkInterval; // safe; timers can be stopped
            if (!_blinkTimer.Enabled)
            {
                // Starting always resets the phase to visible, so the first tick turns the word
                // off.
                _blinkVisible = true;
                _blinkTimer.Start();
            }
        }
        else
        {
            if (_blinkTimer.Enabled)
                _blinkTimer.Stop();
            _blinkVisible = true; // show solid color when not blinking
        }
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        // Hiding the control stops the timer, and showing it again restarts the timer if the other
        // conditions hold.
        UpdateBlinking();
    }

    protected override void OnParentChanged(EventArgs e)
    {
        base.OnParentChanged(e);
        UpdateBlinking();
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // UpdateBlinking refuses to start before a handle exists. A light switched on during
        // construction therefore begins blinking here.
        UpdateBlinking();
    }

    protected override void Dispose(bool disposing)
    {
        // The timer is created in the constructor and is never null, so it is disposed only when
        // disposing is true.
        if (disposing)
            _blinkTimer.Dispose();
        base.Dispose(disposing);
    }
    #endregion
}
