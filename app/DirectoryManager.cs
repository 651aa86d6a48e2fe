/*
 * Wraps System.IO directory calls behind IDirectoryManager. GetDirectories lists only the
 * immediate subdirectories that match the pattern.
 */
using System.IO;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class DirectoryManager:IDirectoryManager
    {
        public DirectoryInfo GetParent(string path)
        {        
            // Directory.GetParent returns null for a root path.
            return Directory.GetParent(path);
        }

        public DirectoryInfo[] GetDirectories(string path, string searchPattern)
        {
            var directory = new DirectoryInfo(path);
            return directory.GetDirectories(searchPattern, SearchOption.TopDirectoryOnly);
        }
    }
}
