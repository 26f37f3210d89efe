/// <summary>
/// Transform from ReadMATRIX: scale, rotate/skew and translate pairs as raw integers.
/// </summary>
public struct swfMATRIX
{
    public int scaleX;
    public int scaleY;
    public int rotateSkew0;
    public int rotateSkew1;
    public int translateX;
    public int translateY;
}
