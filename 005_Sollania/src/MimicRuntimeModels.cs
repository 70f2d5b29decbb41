using System.Drawing;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Представляет специфицированное параметрами изображение на мимической схеме.
/// </summary>
public sealed class MimicImageSpec
{
    /// <summary>
    /// Cached bitmap and last drawn bounds are internal state for the renderer; they are not part
    /// of the layout definition.
    /// </summary>
    internal Bitmap? _cachedImage;
    internal Rectangle _lastBounds;

    public string Id { get; set; } = "";
    public Point Location { get; set; }
    public string? ResourceKey { get; set; }
    public Image? Image { get; set; }
    public bool Visible { get; set; } = true;
    public float Opacity { get; set; } = 1f;
    public int ZIndex { get; set; } = 0;
}

/// <summary>
/// Describes a background built from stacked image layers on a canvas of CanvasSize.
/// </summary>
public sealed class MimicBackgroundCompositionSpec
{
    public bool TransparentBase { get; set; } = true;
    public Color BaseColor { get; set; } = Color.Transparent;
    public Size CanvasSize { get; set; }
    /// <summary>
    /// Required, so every background composition must supply an image array, even if it is empty.
    /// </summary>
    public required MimicBackgroundImageSpec[] Images { get; set; }
}

public sealed class MimicBackgroundImageSpec
{
    public string Id { get; set; } = "";
    public Point Location { get; set; }
    public string? ResourceKey { get; set; }
    public Image? Image { get; set; }
    public bool Visible { get; set; } = true;
    public float Opacity { get; set; } = 1f;
    public int ZIndex { get; set; } = 0;
}

/// <summary>
/// Аргументы события нажатия на зону мимической схемы.
/// </summary>
public sealed class AreaClickedEventArgs : EventArgs
{
    /// <summary>
    /// Carries the clicked area's Id together with the original mouse event, so handlers can check
    /// the button and position.
    /// </summary>
    public AreaClickedEventArgs(string areaId, MouseEventArgs mouseEvent)
    {
        AreaId = areaId;
        MouseEvent = mouseEvent;
    }

    public string AreaId { get; }
    public MouseEventArgs MouseEvent { get; }
}

/// <summary>
/// Спецификация текстовой подписи для мимической схемы.
/// </summary>
public sealed class LabelSpec
{
    /// <summary>
    /// Cached bounds and measured text size for the renderer; _textSizeValid marks whether
    /// _lastTextSize can be reused.
    /// </summary>
    internal Rectangle _lastBounds;
    internal Size _lastTextSize;
    internal bool _textSizeValid;

    public string Id { get; set; } = "";
    public string Text { get; set; } = "";

    public Color ForeColor { get; set; } = Color.White;

    /// <summary>Если true, фон подписи прозрачен.</summary>
    public bool BackTransparent { get; set; } = true;

    /// <summary>Цвет фона подписи, если BackTransparent == false.</summary>
    public Color BackColor { get; set; } = Color.Empty;

    public bool Visible { get; set; } = true;

    /// <summary>Координаты левого верхнего угла подписи.</summary>
    public Point Location { get; set; }

    /// <summary>Выравнивание текста.</summary>
    public TextAlignment Alignment { get; set; } = TextAlignment.Left;

    /// <summary>Внутренний отступ (padding) текста относительно сторон блока подписи.</summary>
    public Padding Padding { get; set; } = new Padding(0);

    /// <summary>Включить мигание подписи.</summary>
    public bool Blink { get; set; }

    /// <summary>
    /// Необязательный шрифт для меток.
    /// </summary>
    public Font? Font { get; set; }

    /// <summary>Фиксированная ширина области подписи (0 = без ограничения).</summary>
    public int FixedWidth { get; set; } = 0;
}

/// <summary>
/// Спецификация отдельной стрелки движения тепловых потоков.
/// </summary>
public sealed class FlowArrowSpec
{
    /// <summary>
    /// RoutePoints defaults to an empty array rather than null, so callers can enumerate it without
    /// a null check.
    /// </summary>
    public string Id { get; set; } = "";
    public Point[] RoutePoints { get; set; } = [];
    public Point StartPoint { get; set; }
    public Point EndPoint { get; set; }
    public Color Color { get; set; } = Color.CornflowerBlue;
    public bool Visible { get; set; } = true;

    /// <summary>Боковое смещение линии относительно центральной оси для разделения параллельных линий (в пикселях).</summary>
    public int LaneOffset { get; set; }

    /// <summary>Значение расхода в тоннах в час (для расчёта динамической ширины).</summary>
    public double ValueTph { get; set; }

    /// <summary>Коэффициент масштабирования ширины линии в зависимости от величины расхода.</summary>
    public float WidthScale { get; set; } = 0.8f;

    /// <summary>Минимально допустимая толщина линии.</summary>
    public float MinThickness { get; set; } = 2.0f;

    /// <summary>Максимально допустимая толщина линии.</summary>
    public float MaxThickness { get; set; } = 12.0f;

    /// <summary>Текущая динамически рассчитанная толщина линии для отображения.</summary>
    public float GetCurrentThickness()
    {
        // Width grows with the square root of flow and never falls below MinThickness; negative
        // flow counts as zero. Example: 25 t/h with WidthScale 0.8 gives 2 + 5 × 0.8 = 6.
        double rawWidth = MinThickness + Math.Sqrt(Math.Max(0, ValueTph)) * WidthScale;
        // The clamp only bites at the top: with defaults, flow of 156.25 t/h or more gives the 12
        // px maximum.
        return (float)Math.Clamp(rawWidth, MinThickness, MaxThickness);
    }

    /// <summary>Текстовое обозначение потока для всплывающей подсказки (например "вода")</summary>
    public string Label { get; set; } = string.Empty;
}
