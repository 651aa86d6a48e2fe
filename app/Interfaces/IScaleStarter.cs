/*
 * Starts the scale.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleStarter
    {
        void Start();
    }
}
