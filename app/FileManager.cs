/*
 * Passes calls straight through to System.IO.File behind IFileManager, so callers can be given
 * another file store. Create hands back the open stream, which the caller must dispose.
 */
using System.IO;
using MITEVEX.PaintScale.Interfaces;


namespace MITEVEX.PaintScale {
    public class FileManager : IFileManager {
        public void WriteAllText(string filePath, string text) {
            File.WriteAllText(filePath, text);
        }

        public bool Exists(string fullPath) {
            return File.Exists(fullPath);
        }

        public FileStream Create(string path) {
            return File.Create(path);
        }
    }
}
