/// <summary>
/// Colour transform from ReadCXFORMWITHALPHA: four multiply terms, then four add terms.
/// </summary>
public struct swfCXFORMWITHALPHA
{
    public short rm;
    public short gm;
    public short bm;
    public short am;
    public short ra;
    public short ga;
    public short ba;
    public short aa;
}
