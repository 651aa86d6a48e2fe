/*
 * The kinds of scale the station can drive; Unknown is the zero value.
 */
namespace MITEVEX.PaintScale.Domain
{
    public enum ScaleModel
    {
        Unknown,
        Panda,
        IND320,
        Mettler,
        Sartorius
    }
}
