/*
 * Stand-in for the Squirrel.Windows update framework's UpdateManager, doing the work for real on
 * this machine. The program runs from <root>/app-<version>; releases come from the update path (a
 * folder or file:// URL) holding a RELEASES list that names ScaleClient-<version>-full.nupkg zip
 * packages. Applying a release unpacks its package into a new <root>/app-<version> folder, and
 * RestartApp starts the program from the newest such folder and ends this process. Shortcuts and
 * the uninstaller entry are desktop entry files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NuGet;

namespace Squirrel
{
    public interface IUpdateManager : IDisposable
    {
        Task<UpdateInfo> CheckForUpdate();
        Task<ReleaseEntry> UpdateApp();
    }

    public class UpdateManager : IUpdateManager
    {
        private static readonly Regex AppFolder = new Regex(@"^app-(.+)$");
        private readonly string _updatePath;
        private readonly string _applicationName;
        private readonly SemanticVersion _installedVersion;

        public UpdateManager(string urlOrPath, string applicationName, string rootDirectory = null)
        {
            _updatePath = urlOrPath != null && urlOrPath.StartsWith("file://") ? new Uri(urlOrPath).LocalPath : urlOrPath;
            _applicationName = applicationName;
            var appDirectory = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            RootAppDirectory = rootDirectory ?? appDirectory.Parent?.FullName ?? appDirectory.FullName;
            _installedVersion = rootDirectory == null ? AppFolderVersion(appDirectory.Name) : NewestAppFolder(rootDirectory)?.Version;
        }

        public string RootAppDirectory { get; }

        /// <summary>
        /// The version of the app-version folder the program runs from (null outside one); with a
        /// root directory given, that of the newest app-version folder in it.
        /// </summary>
        public SemanticVersion CurrentlyInstalledVersion() => _installedVersion;

        /// <summary>
        /// Only the update path as a local folder is read here. Squirrel's own UpdateManager also
        /// downloads the RELEASES list from an http or https URL, whereas an http update path here
        /// ends in the FileNotFoundException below.
        /// </summary>
        public Task<UpdateInfo> CheckForUpdate()
        {
            var current = CurrentlyInstalledVersion();
            var releasesFile = Path.Combine(_updatePath, "RELEASES");
            if (!File.Exists(releasesFile))
            {
                throw new FileNotFoundException("No RELEASES list in the update path", releasesFile);
            }

            var pattern = new Regex("^" + Regex.Escape(_applicationName) + @"-(.+)-full\.nupkg$");
            var releases = File.ReadAllLines(releasesFile)
                .SelectMany(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(name => pattern.Match(name))
                .Where(match => match.Success)
                .Select(match => new ReleaseEntry(match.Value, SemanticVersion.TryParse(match.Groups[1].Value)))
                .Where(release => release.Version != null)
                .ToList();

            return Task.FromResult(new UpdateInfo
            {
                CurrentlyInstalledVersion = current == null ? null : new ReleaseEntry(null, current),
                ReleasesToApply = releases.Where(release => current == null || release.Version > current).ToList()
            });
        }

        /// <summary>Unpacks the newest release into its app-version folder; null when none is newer.</summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            var newest = (await CheckForUpdate()).ReleasesToApply.OrderByDescending(release => release.Version).FirstOrDefault();
            if (newest == null)
            {
                return null;
            }

            var target = Path.Combine(RootAppDirectory, "app-" + newest.Version);
            var unpacking = target + ".partial";
            if (Directory.Exists(unpacking)) Directory.Delete(unpacking, true);
            // Squirrel checks each downloaded package against the SHA1 hash on its RELEASES line.
            // This stub unpacks the full package as a plain zip with no such check.
            ZipFile.ExtractToDirectory(Path.Combine(_updatePath, newest.Filename), unpacking);
            if (Directory.Exists(target)) Directory.Delete(target, true);
            Directory.Move(unpacking, target);
            return newest;
        }

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly)
        {
            var exe = Path.Combine(AppContext.BaseDirectory, exeName);
            foreach (var folder in ShortcutFolders(locations))
            {
                if (updateOnly && !File.Exists(ShortcutFile(folder, exeName))) continue;
                Directory.CreateDirectory(folder);
                // Squirrel creates Windows .lnk shortcuts, while this stub writes a desktop entry
                // file in each chosen folder.
                File.WriteAllText(ShortcutFile(folder, exeName),
                    $"[Desktop Entry]\nType=Application\nName={Path.GetFileNameWithoutExtension(exeName)}\nExec=\"{exe}\"\n");
            }
        }

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations)
        {
            foreach (var folder in ShortcutFolders(locations))
            {
                File.Delete(ShortcutFile(folder, exeName));
            }
        }

        public void CreateUninstallerRegistryEntry()
        {
            var folder = ShortcutFolders(ShortcutLocation.StartMenu).Single();
            Directory.CreateDirectory(folder);
            // Squirrel records the uninstaller under the current user's Uninstall key in the
            // Windows registry. Here it is a desktop entry file that reruns the program with
            // --squirrel-uninstall and the installed version.
            File.WriteAllText(UninstallerEntry(),
                $"[Desktop Entry]\nType=Application\nName=Uninstall {_applicationName}\n" +
                $"Exec=\"{Environment.ProcessPath}\" --squirrel-uninstall {CurrentlyInstalledVersion()}\n");
        }

        public void RemoveUninstallerRegistryEntry()
        {
            File.Delete(UninstallerEntry());
        }

        /// <summary>
        /// Starts the program from the newest app-version folder, with the same arguments but the
        /// installer event's (--squirrel-firstrun, or --squirrel-&lt;event&gt; and its version), and ends this process.
        /// </summary>
        public static void RestartApp()
        {
            // Squirrel restarts the program through its Update.exe launcher in the root directory,
            // while this stub starts the executable directly from the newest app folder.
            var current = Environment.ProcessPath;
            var appDirectory = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var newest = (appDirectory.Parent == null ? null : NewestAppFolder(appDirectory.Parent.FullName)?.Path) ?? appDirectory.FullName;

            var startInfo = new ProcessStartInfo(Path.Combine(newest, Path.GetFileName(current))) { UseShellExecute = false };
            var arguments = Environment.GetCommandLineArgs();
            for (var i = 1; i < arguments.Length; i++)
            {
                if (arguments[i].StartsWith("--squirrel-"))
                {
                    if (arguments[i] != "--squirrel-firstrun") i++;
                    continue;
                }
                startInfo.ArgumentList.Add(arguments[i]);
            }
            if (Path.GetFileNameWithoutExtension(current) == "dotnet")
            {
                startInfo.FileName = current;
                startInfo.ArgumentList.Insert(0, Path.Combine(newest, Path.GetFileName(Environment.GetCommandLineArgs()[0])));
            }
            Process.Start(startInfo);
            Environment.Exit(0);
        }

        private static SemanticVersion AppFolderVersion(string folderName)
        {
            var match = AppFolder.Match(folderName);
            return match.Success ? SemanticVersion.TryParse(match.Groups[1].Value) : null;
        }

        private static (string Path, SemanticVersion Version)? NewestAppFolder(string rootDirectory) =>
            Directory.Exists(rootDirectory)
                ? new DirectoryInfo(rootDirectory).GetDirectories("app-*")
                    .Select(folder => (folder.FullName, AppFolderVersion(folder.Name)))
                    .Where(app => app.Item2 != null)
                    .OrderByDescending(app => app.Item2)
                    .Select(app => ((string, SemanticVersion)?)app)
                    .FirstOrDefault()
                : null;

        private static IEnumerable<string> ShortcutFolders(ShortcutLocation locations)
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (locations.HasFlag(ShortcutLocation.StartMenu)) yield return Path.Combine(home, ".local", "share", "applications");
            if (locations.HasFlag(ShortcutLocation.Desktop)) yield return Path.Combine(home, "Desktop");
            if (locations.HasFlag(ShortcutLocation.AppRoot)) yield return new DirectoryInfo(AppContext.BaseDirectory).Parent?.FullName;
        }

        private static string ShortcutFile(string folder, string exeName) =>
            Path.Combine(folder, Path.GetFileNameWithoutExtension(exeName) + ".desktop");

        private string UninstallerEntry() =>
            Path.Combine(ShortcutFolders(ShortcutLocation.StartMenu).Single(), _applicationName + "-uninstall.desktop");

        public void Dispose()
        {
        }
    }

    public static class EasyModeMixin
    {
        public static void RemoveShortcutForThisExe(this UpdateManager manager)
        {
            manager.RemoveShortcutsForExecutable(Path.GetFileName(Environment.ProcessPath),
                ShortcutLocation.StartMenu | ShortcutLocation.Desktop);
        }
    }
}
