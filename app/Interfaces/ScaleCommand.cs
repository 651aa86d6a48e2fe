/*
 * Abstract scale command whose Command text has a protected setter, so the derived command that
 * builds the text assigns it.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public abstract class ScaleCommand
    {
        public string Command { get; protected set; }
    }
}
