/*
 * Contract for printing byte content under a given file name.
 */
namespace MITEVEX.PaintScale
{
    public interface IPrintWrapper
    {
        void Print(string fileName, byte[] content);
    }
}
