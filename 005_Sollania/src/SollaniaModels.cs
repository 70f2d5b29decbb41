/*
 * Makes the Sankey model, layout, presentation and export namespaces visible to every file in the
 * project through global using, and declares small enums for flow rendering, intensity response,
 * mimic configuration suffixes, snapping, text alignment and zonal presentation.
 */
global using Sollania.Visualization.Sankey.Model;
global using Sollania.Visualization.Sankey.Layout;
global using Sollania.Visualization.Sankey.Presentation;
global using Sollania.Visualization.Sankey.Export;

namespace Sollania;

public enum FlowRenderMode
{
    Bezier,
    Orthogonal
}

public enum IntensityResponse
{
    Linear,
    Logarithmic
}

public enum MimicConfigSuffix
{
    _BoilerAcuo1,
    _BoilerAcuo2,
    _BoilerAcuo3,
    _BoilerAcuo4,
    _BoilerAcuo5,
    _BoilerHumo1
}

public enum SnapBehavior
{
    None,
    DuringDrag,
    OnDrop
}

public enum TextAlignment
{
    Left,
    Center,
    Right
}

public enum ZonalConfigurationPresentationKind
{
    Canonical,
    Celsius,
    BarGauge
}
