/*
 * Sends a command string to the scale.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleSerialAdapter
    {
        void Send(string command);
    }
}
