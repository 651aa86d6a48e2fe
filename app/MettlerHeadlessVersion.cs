/*
 * Looks for a release directory whose path holds the configured headless version and, when one is
 * found, creates an empty detection file in the parent of the searched directory. Directories and
 * files are reached only through the injected managers, so the search runs against whatever they
 * return. The version and the file name are read from app settings on every call.
 */
using System.Configuration;
using System.IO;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale {
    public class MettlerHeadlessVersion
    {
        private readonly IDirectoryManager _directoryManager;
        private readonly IFileManager _fileManager;

        public MettlerHeadlessVersion(IDirectoryManager directoryManager, IFileManager fileManager)
        {
            _directoryManager = directoryManager;
            _fileManager = fileManager;
        }

        public bool Probe(string path, ILogger logger)
        {
            var bootConfigFileName = ConfigurationManager.AppSettings["BootConfigFile"];
            var parentDirectory = _directoryManager.GetParent(path);
            const string directoryMask = "app*";
            var version = ConfigurationManager.AppSettings["MettlerHeadlessReleaseVersion"];
            // A missing or empty version setting ends the probe as false before any directory is
            // listed.
            if (string.IsNullOrEmpty(version)) { return false;}
            var dirs = _directoryManager.GetDirectories(path, directoryMask);

            logger.WriteLine("*** Looking for Mettler Headless version {0} in {1} ***", version, path);
            foreach (var dir in dirs)
            {
                logger.WriteLine("{0,-25} {1,25}", dir.FullName, dir.LastWriteTime);
                // This is a substring test on the full path, so version 2.1 also matches app-2.10.
                // The first hit in listing order wins.
                if (dir.FullName.Contains(version))
                {
                    logger.WriteLine("*** Mettler headless release version found.*** ");
                    if (parentDirectory != null)
                    {
                        logger.WriteLine("***  Creating a boot config detection file in {0}  ***", parentDirectory.FullName + "\\" + bootConfigFileName);
                        _fileManager.Create(Path.Combine(parentDirectory.FullName, bootConfigFileName));
                    }
                    else
                    {
                        logger.WriteLine("***  Failed creating a boot config detection file ***");
                    }
                    // Returns true once a match is seen, even when there is no parent and no file
                    // was created.
                    return true;
                }
            }

            logger.WriteLine("*** No Mettler headless release version found. ***");
            return false;
        }
    }
}
