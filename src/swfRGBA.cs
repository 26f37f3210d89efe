/// <summary>
/// Red, green, blue and alpha bytes, in ReadRGBA's read order.
/// </summary>
public struct swfRGBA
{
    public byte red;
    public byte green;
    public byte blue;
    public byte alpha;
}
