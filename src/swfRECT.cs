/// <summary>
/// Bounds from ReadRECT, kept as the signed values read.
/// </summary>
public struct swfRECT
{
    public int Xmin;
    public int Xmax;
    public int Ymin;
    public int Ymax;
}
