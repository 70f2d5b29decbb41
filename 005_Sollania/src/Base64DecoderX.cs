namespace Sollania;

/// <summary>
/// Reader of the program's encoded texts. This build carries no encoded texts, so the value is
/// handed back as it was given.
/// </summary>
internal sealed class Base64DecoderX
{
    private readonly string _value;

    public Base64DecoderX(string value) => _value = value;

    public string Get() => _value;
}
