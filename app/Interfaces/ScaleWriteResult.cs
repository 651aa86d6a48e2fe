/*
 * Abstract result of a scale write: a success flag plus the scale's response.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public abstract class ScaleWriteResult
    {
        public bool Success { get; set; }
    
      public ScaleResponse Response { get; set; }
    }
}
