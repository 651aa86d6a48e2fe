/*
 * Directory access: a path's parent and its subdirectories that match a search pattern.
 */
using System.IO;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IDirectoryManager
    {
        DirectoryInfo GetParent(string path);

        DirectoryInfo[] GetDirectories(string path, string searchPattern);
    }
}
