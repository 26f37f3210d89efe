/// <summary>
/// Red, green and blue bytes, in the order ReadRGB reads them.
/// </summary>
public struct swfRGB
{
    public byte red;
    public byte green;
    public byte blue;
}
