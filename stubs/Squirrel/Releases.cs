/*
 * Stand-in for the Squirrel.Windows update framework: a release in the update folder, and what a
 * check for updates found.
 */
using System.Collections.Generic;
using NuGet;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public ReleaseEntry(string filename, SemanticVersion version)
        {
            Filename = filename;
            Version = version;
        }

        public string Filename { get; }
        public SemanticVersion Version { get; }
    }

    public class UpdateInfo
    {
        public ReleaseEntry CurrentlyInstalledVersion { get; set; }
        public List<ReleaseEntry> ReleasesToApply { get; set; } = new List<ReleaseEntry>();
    }

    [System.Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2,
        AppRoot = 4
    }
}
