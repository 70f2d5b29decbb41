/*
 * Lists the image formats a Sankey export can produce: Png or Jpeg.
 */
namespace Sollania.Visualization.Sankey.Export;

public enum SankeyExportImageFormat
{
    Png,
    Jpeg,
}
