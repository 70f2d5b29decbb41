namespace Sollania;

/// <summary>
/// Wrapper around the label array; the required modifier forces every initializer to set Labels.
/// </summary>
public class LabelCollection
{
    public required LabelSpec[] Labels { get; set; }
}
