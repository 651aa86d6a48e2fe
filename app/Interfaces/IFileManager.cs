/*
 * File access: writing text, checking whether a path exists, and creating a file stream.
 */
using System.IO;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IFileManager
    {
        void WriteAllText(string filePath, string text);

        bool Exists(string fullPath);

        FileStream Create(string path);
    }
}
