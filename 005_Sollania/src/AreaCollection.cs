/*
 * Wraps an array of Area polygons so a view's areas travel together.
 */
namespace Sollania;

public class AreaCollection
{
    public required Area[] Areas { get; set; }
}
