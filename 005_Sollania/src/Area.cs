/*
 * Named polygon: an identifier plus a list of x, y coordinate pairs.
 */
namespace Sollania;

public class Area
{
    public required string Id { get; set; }
    public required float[][] Points { get; set; }
}
