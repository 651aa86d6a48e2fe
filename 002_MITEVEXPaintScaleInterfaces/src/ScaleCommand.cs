/*
 * Abstract scale command whose Command text has a private setter, so only this class itself can
 * assign it.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public abstract class ScaleCommand
    {
        public string Command { get; private set; }
    }
}
