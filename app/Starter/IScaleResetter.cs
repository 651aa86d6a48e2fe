/*
 * Contract for a single call that resets the attached scale.
 */
namespace MITEVEX.PaintScale.Starter
{
    public interface IScaleResetter
    {
        void ResetScale();
    }
}
