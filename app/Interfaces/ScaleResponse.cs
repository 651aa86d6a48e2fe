/*
 * Abstract base for scale responses; the constructor takes the raw scale string but stores none of
 * it.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public abstract class ScaleResponse
    {
        protected ScaleResponse(string scaleString)
        {
        }
        
    }
}
