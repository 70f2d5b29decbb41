/*
 * Declares the enums used by Sankey layout: label placement, issue severity ordered from
 * Information up to Critical, port sides, drawing layers and scale mode.
 */
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Layout;

public enum SankeyLabelPlacement
{
    Node,
    Internal,
    Callout,
}

public enum SankeyLayoutIssueSeverity
{
    Information,
    Warning,
    Critical,
}

public enum SankeyPortSide
{
    Left,
    Top,
    Right,
    Bottom,
}

public enum SankeyPrimitiveLayer
{
    ProcessGuide,
    LargeBand,
    SmallBand,
    Node,
    Contour,
    Label,
    Diagnostic,
}

public enum SankeyScaleMode
{
    AutomaticStable,
    Locked,
}
