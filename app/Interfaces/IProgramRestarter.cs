/*
 * Restarts the running program.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IProgramRestarter
    {
        void Restart();
    }
}
