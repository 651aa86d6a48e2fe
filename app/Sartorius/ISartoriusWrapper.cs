/*
 * Port access the device uses, backed by the library or simulated.
 */
namespace MITEVEX.PaintScale.Sartorius
{
    public interface ISartoriusWrapper
    {
        int Open(string comPort);
        int Close(int handle);
        string Write(int handle, string command);
    }
}
