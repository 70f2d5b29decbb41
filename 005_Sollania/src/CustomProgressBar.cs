using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sollania
{
    public class CustomProgressBar : Control
    {
        // Cached background (borders, background color, division lines)
        private Bitmap? backgroundCanvas;

        // Minimum allowed progress value
        private int minimum = 0;

        // Maximum allowed progress value
        private int maximum = 100;

        // Current progress value
        private int currentValue = 0;

        // Indicates whether the progress bar is vertical
        private bool isVertical = false;

        // Color of the progress bar
        private Color barColor = Color.Blue;

        // Border color
        private Color borderColor = Color.Gray;

        // Background color
        private Color backgroundColor = Color.WhiteSmoke;

        // Color of the division lines
        private Color divisionColor = Color.LightGray;

        // Number of divisions across the bar (if 0, no divisions are drawn)
        private int divisions = 10;

        // Width (in pixels) of the progress bar tip line (0 = disabled)
        private int tipLineWidth = 0;

        // If true, the progress bar displays deflection from the center (0), drawn in both directions
        private bool centerOrigin = false;

        /// <summary>
        /// Optional gradient fill for the progress bar.
        /// </summary>
        [Category("Performance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool UseGradient { get; set; } = false;

        /// <summary>
        /// If UseGradient is true, choose triangular or linear gradient.
        /// </summary>
        [Category("Performance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool UseTriangularGradient { get; set; } = false;

        /// <summary>
        /// Switch between high-speed rendering or slower "high quality" options.
        /// </summary>
        [Category("Performance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool HighSpeedRendering { get; set; } = true;

        /// <summary>
        /// Delta-invalidate threshold (pixels): if the bar's computed width/height
        /// changes less than this much, we skip repainting to reduce flicker.
        /// </summary>
        [Category("Performance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int PixelChangeThreshold { get; set; } = 1;

        /// <summary>
        /// Max invalidation frequency in Hz. 0 or negative to disable.
        /// Controls how often we actually call Invalidate when progress changes.
        /// </summary>
        private int _maxInvalidateRateHz = 60;
        [Category("Performance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int MaxInvalidateRateHz
        {
            get => _maxInvalidateRateHz;
            set
            {
                // Negative rates are stored as 0, which turns throttling off.
                _maxInvalidateRateHz = Math.Max(0, value);
                RecalcMinInterval();
            }
        }

        /// <summary>
        /// If a single update moves more than this fraction of total extent, do a full invalidate
        /// instead of partial (helps avoid half-drawn weirdness for big jumps).
        /// </summary>
        [Category("Performance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double BigJumpFullRedrawFraction { get; set; } = 0.25;

        // Internal caches
        private Rectangle _lastPaintedRect = Rectangle.Empty;
        /// <summary>
        /// Both values are set only in OnPaint and cleared by ResetDeltaCache. Setters that change
        /// the geometry must reset them, or the delta check would compare against stale pixels.
        /// </summary>
        private int _lastPaintedExtentPx = 0;
        private int _minInvalidateIntervalMs = 0;
        /// <summary>
        /// Milliseconds from Environment.TickCount64, compared only as differences against
        /// _minInvalidateIntervalMs.
        /// </summary>
        private long _lastInvalidateTick = 0L; // Environment.TickCount64
        private System.Windows.Forms.Timer? _deferredInvalidateTimer;

        public CustomProgressBar()
        {
            // High-performance double-buffered settings
            this.SetStyle(
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw,
                true);

            // The control paints its whole surface, so the background is not erased
            this.SetStyle(ControlStyles.Opaque, true);

            // The property setter is bypassed while the field holds its initial 60. This call is
            // needed so the throttle interval starts at 16 ms instead of 0.
            RecalcMinInterval();
            // Width and Height are nonzero here, so a bitmap is built before the first resize.
            UpdateBackgroundCanvas();
        }

        /// <summary>
        /// Minimum and Maximum are not checked against each other, and the current value is not
        /// re-clamped when they change. Clamping happens on the next Value set and inside
        /// ComputeBarRect.
        /// </summary>
        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Minimum
        {
            get => minimum;
            set
            {
                minimum = value;
                UpdateBackgroundCanvas();
                ResetDeltaCache();
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Maximum
        {
            get => maximum;
            set
            {
                maximum = value;
                UpdateBackgroundCanvas();
                ResetDeltaCache();
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Value
        {
            get => currentValue;
            set
            {
                // Clamp to range
                int newVal = Math.Max(minimum, Math.Min(maximum, value));
                // Returning here keeps repeated writes of the same value from resetting the
                // throttle clock or causing repaints.
                if (newVal == currentValue) return;
                currentValue = newVal;

                // Do nothing fancy if not handle/size yet
                if (!IsHandleCreated || Width <= 2 || Height <= 2)
                {
                    Invalidate();
                    return;
                }

                // Throttle if requested: skip extremely frequent invalidation attempts
                if (MaxInvalidateRateHz > 0)
                {
                    long now = Environment.TickCount64;
                    // Updates inside the interval are deferred. The stored value changes and a
                    // single full repaint is scheduled for the end of the interval. At 60 Hz the
                    // interval is 16 ms.
                    if (now - _lastInvalidateTick < _minInvalidateIntervalMs)
                    {
                        ScheduleDeferredInvalidate((int)(_minInvalidateIntervalMs - (now - _lastInvalidateTick)));
                        return;
                    }
                    _lastInvalidateTick = now;
                }

                // Calculate new bar rect
                Rectangle newBarRect = ComputeBarRect(currentValue);
                int newExtentPx = BarExtentPx(newBarRect);

                // If change is tiny in px, ignore repaint to reduce flicker
                int threshold = Math.Max(1, PixelChangeThreshold);
                // This compares against the extent recorded in OnPaint, not the previous Value.
                // Many small steps can add up without a repaint until their total reaches the
                // threshold. Example: a threshold of 3 with 1 px steps repaints every third step.
                if (Math.Abs(newExtentPx - _lastPaintedExtentPx) < threshold)
                    return;

                // Subregion invalidation:
                // Repaint union of old & new rect, inflated a little to handle tip/anti-alias
                Rectangle unionRect = Rectangle.Union(_lastPaintedRect, newBarRect);

                // If for some reason unionRect is empty or the jump is too big, do a full refresh
                // (keeps correctness and avoids mid-draw artifacts)
                Rectangle innerBounds = GetInnerBounds();
                double totalPx = IsVertical ? innerBounds.Height : innerBounds.Width;
                // Fraction of the inner extent moved since the last paint. A zero-size extent
                // counts as a full jump, so it always takes the full-redraw path. Example: moving
                // 40 px on a 200 px bar gives 0.2.
                double jumpFrac = totalPx <= 0 ? 1.0 : Math.Abs(newExtentPx - _lastPaintedExtentPx) / totalPx;
                // The threshold never goes below 0.05, whatever BigJumpFullRedrawFraction is set
                // to. With the default 0.25, the 0.2 jump above is still a partial redraw.
                bool tooBigJump = jumpFrac >= Math.Max(0.05, BigJumpFullRedrawFraction);

                if (!unionRect.IsEmpty && !tooBigJump)
                {
                    // The padding covers the tip line, which is centered on the bar edge and can
                    // stick out past the bar by up to half its width. Example: TipLineWidth 4
                    // gives a pad of 5 px.
                    int pad = Math.Max(2, TipLineWidth + 1);
                    if (IsVertical) unionRect.Inflate(0, pad);
                    else unionRect.Inflate(pad, 0);

                    Invalidate(unionRect);
                }
                else
                {
                    Invalidate();
                }
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsVertical
        {
            get => isVertical;
            set
            {
                isVertical = value;
                UpdateBackgroundCanvas();
                ResetDeltaCache();
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color BarColor
        {
            get => barColor;
            set
            {
                barColor = value;
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color BorderColor
        {
            get => borderColor;
            set
            {
                borderColor = value;
                UpdateBackgroundCanvas();
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                backgroundColor = value;
                UpdateBackgroundCanvas();
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color DivisionColor
        {
            get => divisionColor;
            set
            {
                divisionColor = value;
                UpdateBackgroundCanvas();
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Divisions
        {
            get => divisions;
            set
            {
                divisions = value;
                UpdateBackgroundCanvas();
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int TipLineWidth
        {
            get => tipLineWidth;
            set
            {
                tipLineWidth = Math.Max(0, value);
                Invalidate();
            }
        }

        [Category("Custom")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool CenterOrigin
        {
            get => centerOrigin;
            set
            {
                centerOrigin = value;
                ResetDeltaCache();
                Invalidate();
            }
        }

        /// <summary>
        /// Leaving this empty depends on OnPaint drawing the full background bitmap every time.
        /// Along with the Opaque style, it leaves nothing to erase the surface.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Do NOT call base to avoid flicker. We handle everything in OnPaint.
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // -------- Fast graphics path -----------
            if (HighSpeedRendering)
            {
                // DrawImageUnscaled covers the whole client area, so later bar drawing always
                // lands on a freshly drawn background.
                e.Graphics.CompositingMode = CompositingMode.SourceOver; // or SourceCopy if opaque
                e.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
                e.Graphics.SmoothingMode = SmoothingMode.None;
                e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                e.Graphics.PixelOffsetMode = PixelOffsetMode.None;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            }

            // Draw cached static background
            if (backgroundCanvas != null)
                e.Graphics.DrawImageUnscaled(backgroundCanvas, 0, 0);

            // Prepare inner area
            Rectangle innerBounds = GetInnerBounds();
            // Nothing is recorded in the delta cache when returning here.
            if (innerBounds.Width <= 0 || innerBounds.Height <= 0)
                return;

            // Bar rect
            Rectangle barRect = ComputeBarRect(currentValue);
            if (barRect.Width > 0 && barRect.Height > 0)
            {
                // Draw deflection/regular bar
                if (UseGradient)
                {
                    // The gradient angle is perpendicular to the fill direction, 90° for
                    // horizontal. It shades across the bar's thickness, from transparent to
                    // BarColor.
                    using (LinearGradientBrush grad = new LinearGradientBrush(
                        barRect,
                        Color.Transparent,
                        barColor,
                        isVertical ? 0f : 90f))
                    {
                        if (UseTriangularGradient)
                            grad.SetBlendTriangularShape(0.5f, 1.0f);

                        e.Graphics.FillRectangle(grad, barRect);
                    }
                }
                else
                {
                    using (SolidBrush sb = new SolidBrush(barColor))
                    {
                        e.Graphics.FillRectangle(sb, barRect);
                    }
                }
            }

            // Draw center line if centerOrigin == true
            if (centerOrigin)
            {
                using (Pen centerPen = new Pen(Color.Black, 1))
                {
                    if (!isVertical)
                    {
                        int centerX = innerBounds.Left + innerBounds.Width / 2;
                        e.Graphics.DrawLine(centerPen, centerX, innerBounds.Top, centerX, innerBounds.Bottom - 1);
                    }
                    else
                    {
                        int centerY = innerBounds.Top + innerBounds.Height / 2;
                        e.Graphics.DrawLine(centerPen, innerBounds.Left, centerY, innerBounds.Right - 1, centerY);
                    }
                }
            }

            // Draw the "tip" line if TipLineWidth > 0
            if (tipLineWidth > 0 && barRect.Width > 0 && barRect.Height > 0)
            {
                using (SolidBrush tipBrush = new SolidBrush(barColor))
                {
                    if (!isVertical)
                    {
                        // The tip is centered on the leading edge and clipped to the inner bounds.
                        // Example: Right 120 with width 4 covers x 118 to 122.
                        int tipLineX = barRect.Right - tipLineWidth / 2;
                        Rectangle tipRect = Rectangle.FromLTRB(
                            Math.Max(innerBounds.Left, tipLineX),
                            innerBounds.Top,
                            Math.Min(innerBounds.Right, tipLineX + tipLineWidth),
                            innerBounds.Bottom
                        );
                        if (tipRect.Width > 0)
                            e.Graphics.FillRectangle(tipBrush, tipRect);
                    }
                    else
                    {
                        int midY = innerBounds.Top + innerBounds.Height / 2;
                        // If the bar extends below mid in vertical+center mode, tip is at barRect.Bottom; otherwise at Top
                        int tipLineY = (centerOrigin && barRect.Top >= midY) ? barRect.Bottom : barRect.Top;
                        int tipY = tipLineY - tipLineWidth / 2;
                        Rectangle tipRect = Rectangle.FromLTRB(
                            innerBounds.Left,
                            Math.Max(innerBounds.Top, tipY),
                            innerBounds.Right,
                            Math.Min(innerBounds.Bottom, tipY + tipLineWidth)
                        );
                        if (tipRect.Height > 0)
                            e.Graphics.FillRectangle(tipBrush, tipRect);
                    }
                }
            }

            // Record the last painted geometry so next Invalidate can union + skip tiny moves
            _lastPaintedRect = barRect;
            // Recording here, not in the Value setter, means the delta check always measures
            // against what was actually drawn.
            _lastPaintedExtentPx = BarExtentPx(barRect);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateBackgroundCanvas();
            ResetDeltaCache();
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                backgroundCanvas?.Dispose();
                backgroundCanvas = null;
                _deferredInvalidateTimer?.Dispose();
                _deferredInvalidateTimer = null;
            }
            base.Dispose(disposing);
        }

        // ----------------- Helpers -----------------

        private void RecalcMinInterval()
        {
            if (MaxInvalidateRateHz <= 0)
                _minInvalidateIntervalMs = 0; // no throttle
            else
                _minInvalidateIntervalMs = Math.Max(1, 1000 / MaxInvalidateRateHz);
        }

        private void ScheduleDeferredInvalidate(int delayMs)
        {
            if (_deferredInvalidateTimer == null)
            {
                _deferredInvalidateTimer = new System.Windows.Forms.Timer();
                _deferredInvalidateTimer.Tick += (s, e) =>
                {
                    _deferredInvalidateTimer?.Stop();
                    _lastInvalidateTick = Environment.TickCount64;
                    Invalidate();
                };
            }
            if (!_deferredInvalidateTimer.Enabled)
            {
                _deferredInvalidateTimer.Interval = Math.Max(1, delayMs);
                _deferredInvalidateTimer.Start();
            }
        }

        private void ResetDeltaCache()
        {
            _lastPaintedRect = Rectangle.Empty;
            _lastPaintedExtentPx = 0;
        }

        /// <summary>
        /// Returns the inner bounds of the control, accounting for the 1px border.
        /// </summary>
        private Rectangle GetInnerBounds()
        {
            int left = 1;
            int top = 1;
            // The 1 px border is left out on every side. Controls smaller than 3 px produce a zero
            // or negative size, which callers treat as nothing to draw.
            int right = Math.Max(1, this.Width - 1);
            int bottom = Math.Max(1, this.Height - 1);
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Extent (in pixels) used for delta checks (width for horizontal, height for vertical).
        /// </summary>
        private int BarExtentPx(Rectangle barRect) => isVertical ? barRect.Height : barRect.Width;

        /// <summary>
        /// Computes the rectangle for the bar based on the current value
        /// (normal or deflection/centerOrigin).
        /// </summary>
        private Rectangle ComputeBarRect(int val)
        {
            Rectangle innerBounds = GetInnerBounds();
            if (innerBounds.Width <= 0 || innerBounds.Height <= 0)
                return Rectangle.Empty;

            // This is still needed because Minimum and Maximum can change without re-clamping
            // currentValue.
            int clampedVal = Math.Max(minimum, Math.Min(maximum, val));

            if (!centerOrigin)
            {
                // Normal fill from minimum
                int innerSize = isVertical ? innerBounds.Height : innerBounds.Width;
                // This guards against dividing by zero when Minimum equals Maximum.
                if (innerSize <= 0 || maximum == minimum)
                    return Rectangle.Empty;

                double fraction = (double)(clampedVal - minimum) / (maximum - minimum);
                fraction = Math.Max(0.0, Math.Min(1.0, fraction));
                // Truncated, not rounded. Example: value 33 of 0 to 100 on a 198 px bar gives 65
                // px.
                int barSize = (int)(fraction * innerSize);

                if (barSize <= 0)
                    return Rectangle.Empty;

                if (!isVertical)
                {
                    return new Rectangle(
                        innerBounds.Left,
                        innerBounds.Top,
                        Math.Min(barSize, innerBounds.Width),
                        innerBounds.Height
                    );
                }
                else
                {
                    return new Rectangle(
                        innerBounds.Left,
                        innerBounds.Bottom - barSize,
                        innerBounds.Width,
                        barSize
                    );
                }
            }
            else
            {
                // centerOrigin == true, deflection from middle
                if (!isVertical)
                {
                    int centerX = innerBounds.Left + innerBounds.Width / 2;
                    // With odd widths the halves differ by 1 px. The positive side starts at the
                    // center pixel.
                    int halfW = innerBounds.Right - centerX;
                    int halfNegW = centerX - innerBounds.Left;

                    // The positive side scales by value divided by Maximum and the negative side
                    // by Minimum, each on its own half. A range like −50 to 100 fills both halves
                    // fully at its ends. A zero value, or one whose sign side has no room in the
                    // range, gives no bar.
                    if (clampedVal > 0 && maximum > 0 && halfW > 0)
                    {
                        int barW = (int)(Math.Min(1.0, clampedVal / (double)maximum) * halfW);
                        if (barW > 0)
                            return new Rectangle(centerX, innerBounds.Top, barW, innerBounds.Height);
                    }
                    else if (clampedVal < 0 && minimum < 0 && halfNegW > 0)
                    {
                        int negMax = Math.Abs(minimum);
                        int barW = (int)(Math.Min(1.0, Math.Abs(clampedVal) / (double)negMax) * halfNegW);
                        if (barW > 0)
                            return new Rectangle(centerX - barW, innerBounds.Top, barW, innerBounds.Height);
                    }
                }
                else
                {
                    int centerY = innerBounds.Top + innerBounds.Height / 2;
                    // In vertical mode positive values grow upward from the center, so the upper
                    // half is used.
                    int halfH = centerY - innerBounds.Top;
                    int halfNegH = innerBounds.Bottom - centerY;

                    if (clampedVal > 0 && maximum > 0 && halfH > 0)
                    {
                        int barH = (int)(Math.Min(1.0, clampedVal / (double)maximum) * halfH);
                        if (barH > 0)
                            return new Rectangle(innerBounds.Left, centerY - barH, innerBounds.Width, barH);
                    }
                    else if (clampedVal < 0 && minimum < 0 && halfNegH > 0)
                    {
                        int barH = (int)(Math.Min(1.0, Math.Abs(clampedVal) / (double)Math.Abs(minimum)) * halfNegH);
                        if (barH > 0)
                            return new Rectangle(innerBounds.Left, centerY, innerBounds.Width, barH);
                    }
                }
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Renders background to a bitmap (borders, background color, division lines) for cheap blits in OnPaint.
        /// </summary>
        private void UpdateBackgroundCanvas()
        {
            // The old bitmap is kept when the size is zero. OnPaint then blits nothing new until
            // the next resize.
            if (Width <= 0 || Height <= 0) return;

            backgroundCanvas?.Dispose();
            backgroundCanvas = new Bitmap(Width, Height);

            using (Graphics g = Graphics.FromImage(backgroundCanvas))
            {
                using (SolidBrush b = new SolidBrush(backgroundColor))
                {
                    // The Width−1/Height−1 fill leaves the last row and column to the border drawn
                    // below.
                    g.FillRectangle(b, 0, 0, Width - 1, Height - 1);
                }

                // A value of 1 or less draws no lines. Lines are spaced across the full control
                // width, not the inner bounds, so they may not line up with bar pixels. Example:
                // Width 100 with 10 divisions puts lines at x = 10, 20, … 90.
                if (divisions > 1)
                {
                    using (Pen pen = new Pen(divisionColor))
                    {
                        if (isVertical)
                        {
                            for (int i = 1; i < divisions; i++)
                            {
                                int yPos = Height * i / divisions;
                                // Vertical lines are measured from the bottom, to match the bar
                                // growing upward.
                                g.DrawLine(pen, 0, Height - yPos, Width, Height - yPos);
                            }
                        }
                        else
                        {
                            for (int i = 1; i < divisions; i++)
                            {
                                int xPos = Width * i / divisions;
                                g.DrawLine(pen, xPos, 0, xPos, Height);
                            }
                        }
                    }
                }

                using (Pen borderPen = new Pen(borderColor))
                {
                    g.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
                }
            }
        }

        // Recalc throttle when handle is ready
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // This recomputes from the current rate in case it was set before the handle existed.
            RecalcMinInterval();
        }
    }
}
