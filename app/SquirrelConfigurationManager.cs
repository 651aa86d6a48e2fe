/*
 * Handles the Squirrel installer lifecycle for the scale client and registers the scale-ui-client
 * URL protocol. SquirrelAwareApp.HandleEvents reads the Squirrel command-line arguments and runs
 * the matching install, update, uninstall or first-run callback. Install creates shortcuts, the
 * protocol key and the uninstaller entry. Update stops other instances, points the protocol key at
 * the new version, and runs the version probe unless a boot configuration file sits beside the
 * install root, then restarts. Uninstall undoes the registry and shortcut work and starts a batch
 * file for cleanup.
 */
using System;
using System.IO;
using Microsoft.Win32;
using NuGet;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Properties;
using Squirrel;

namespace MITEVEX.PaintScale
{
    public class SquirrelConfigurationManager : ISquirrelConfigurationManager
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Name of the file looked for in the parent of the install root during updates, read from
        /// the BootConfigFile app setting.
        /// </summary>
        private readonly string _fileName = System.Configuration.ConfigurationManager.AppSettings["BootConfigFile"];

        private readonly MettlerHeadlessVersion _mettlerVersion =
            new MettlerHeadlessVersion(new DirectoryManager(), new FileManager());

        public SquirrelConfigurationManager(ILogger logger)
        {
            _logger = logger;
        }

        public void Configure(string autoUpdateUrl)
        {
            using (var mgr = new UpdateManager(autoUpdateUrl, "ScaleClient"))
            {
                // The callbacks are, in order, initial install, update, obsoleted, uninstall and
                // first run; the obsoleted case is passed as null and not handled.
                SquirrelAwareApp.HandleEvents(
                    _ =>
                    {
                        _logger.WriteLine("Installing Headless Scale Client");
                        try
                        {
                            // The tray app gets Start menu and desktop shortcuts, and the bundled
                            // ScaleInterface.exe gets one in the app root.
                            mgr.CreateShortcutsForExecutable("MITEVEX.PaintScale.TrayApp.exe",
                                ShortcutLocation.StartMenu | ShortcutLocation.Desktop,
                                false);
                            mgr.CreateShortcutsForExecutable(Path.Combine("scaleui", "ScaleInterface.exe"),
                                ShortcutLocation.AppRoot, false);
                            ScaleUiRegistryProtocolSubKey.AddToClassesRegistry(_logger, mgr);
                            mgr.CreateUninstallerRegistryEntry();
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e);
                            _logger.WriteLine("Installation Failed. See Logs.");
                            // Rethrowing lets the failure leave HandleEvents rather than end
                            // quietly after logging.
                            throw;
                        }
                    },
                    _ =>
                    {
                        _logger.WriteLine("Stopping the other running Headless Scale Client processes");
                        var anyStopped = StopAllOtherProcesses();
                        _logger.WriteLine(anyStopped
                            ? "Stopped the other running Headless Scale Client processes"
                            : "No other running Headless Scale Client processes were found");
                        _logger.WriteLine(
                            $"Updated Headless Scale Client version that is currently running: {mgr.CurrentlyInstalledVersion().Version}");
                        _logger.WriteLine("Updating Registry Protocol Keys");
                        // The command key embeds the versioned app folder, so it is rewritten on
                        // every update to point at the new version.
                        ScaleUiRegistryProtocolSubKey.AddToClassesRegistry(_logger, mgr);
                        var rootDirectory = mgr.RootAppDirectory;
                        var parentDirectory = Directory.GetParent(rootDirectory);
                        // A boot configuration file beside the install root marks an existing
                        // headless install, which skips the version probe.
                        if (parentDirectory != null && File.Exists(Path.Combine(parentDirectory.FullName, _fileName)))
                        {
                            _logger.WriteLine("*** Existing Mettler headless user. ***");
                        }
                        else
                        {
                            _mettlerVersion.Probe(rootDirectory, _logger);
                        }

                        UpdateManager.RestartApp();
                    },
                    null,
                    _ =>
                    {
                        _logger.WriteLine("Uninstalling Scale Client");
                        mgr.RemoveUninstallerRegistryEntry();
                        EasyModeMixin.RemoveShortcutForThisExe(mgr);
                        ScaleUiRegistryProtocolSubKey.RemoveFromRegistry();
                        StopAllOtherProcesses();
                        CreateAndRunSquirrelCleanerBatFileOnMachine(mgr.RootAppDirectory);
                        Console.Write("Uninstall Complete");
                    },
                    () =>
                    {
                        // First run only re-registers the protocol key; the shortcuts and the
                        // uninstaller entry come from the install callback.
                        _logger.WriteLine("Setting up First Run Configuration");
                        _logger.WriteLine(
                            $"Currently installed TryApp version : {mgr.CurrentlyInstalledVersion().Version}");
                        ScaleUiRegistryProtocolSubKey.AddToClassesRegistry(_logger, mgr);
                        _logger.WriteLine("Completed First Run Configuration");
                    });
            }
        }

        /// <summary>
        /// Kills every process that shares this process's name, except this one, and returns
        /// whether any was found. Process.Kill throws if a process has already exited or cannot be
        /// killed.
        /// </summary>
        private static bool StopAllOtherProcesses()
        {
            var anyStopped = false;
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            foreach (var otherProcess in System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (otherProcess.Id == currentProcess.Id)
                {
                    continue;
                }

                otherProcess.Kill();
                anyStopped = true;
            }

            return anyStopped;
        }

        /// <summary>
        /// Writes the resource template to squirrel_cleaner.bat in the temp folder as ASCII, with
        /// {0} as this process id and {1} as the install root. It then starts the file without
        /// waiting for it.
        /// </summary>
        private static void CreateAndRunSquirrelCleanerBatFileOnMachine(string rootAppDirectory)
        {
            var processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            var batFileContent =
                string.Format(Resources.KillProcessBatchFileContent, processId, rootAppDirectory);
            var squirrelCleanerFileLocation = Path.GetTempPath();
            var squirrelCleanerName = Path.Combine(squirrelCleanerFileLocation, "squirrel_cleaner.bat");
            File.WriteAllText(squirrelCleanerName, batFileContent, System.Text.Encoding.ASCII);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                WorkingDirectory = squirrelCleanerFileLocation,
                FileName = squirrelCleanerName,
                CreateNoWindow = true
            });
        }

        /// <summary>
        /// Registers scale-ui-client as a URL scheme for the current user, so opening such a link
        /// starts the bundled ScaleInterface.exe with the link as its argument.
        /// </summary>
        public static class ScaleUiRegistryProtocolSubKey
        {
            private const string SubkeyName = "scale-ui-client";
            private const string LocationOfUriKey = "shell\\open\\command";
            private const string Name = "URL Protocol";
            private const string Value = "URL:scale-ui-client";

            private static string UriValueTemplate(string rootDirectory, SemanticVersion version)
            {
                // For root R and version 1.2.3 this gives "R\app-1.2.3\scaleui\ScaleInterface.exe"
                // "%1". The quotes keep paths with spaces whole, and %1 receives the link.
                string uriValue = Path.Combine(rootDirectory, $"app-{version}", "scaleui", "ScaleInterface.exe");
                return "\"" + uriValue + "\" \"%1\"";
            }

            /// <summary>
            /// Writes under HKCU\Software\Classes. Missing keys are logged, and any exception is
            /// logged rather than thrown, so install and update carry on.
            /// </summary>
            public static void AddToClassesRegistry(ILogger logger, UpdateManager mgr)
            {
                try
                {
                    using var classesKey = Registry.CurrentUser.OpenSubKey("Software", true)?.OpenSubKey("Classes", true);
                    if (classesKey == null)
                    {
                        logger.WriteLine("Failed to Create Protocol.");
                        return;
                    }

                    using var registryKey = classesKey.CreateSubKey(SubkeyName);
                    if (registryKey == null)
                    {
                        logger.WriteLine("Failed to Create Protocol.");
                        return;
                    }

                    // The empty "URL Protocol" value is what marks the key as a URL scheme.
                    registryKey.SetValue(Name, string.Empty);
                    registryKey.SetValue(string.Empty, Value);

                    using var locationKey = registryKey.CreateSubKey(LocationOfUriKey);
                    locationKey?.SetValue(string.Empty, UriValueTemplate(mgr.RootAppDirectory,
                        mgr.CurrentlyInstalledVersion()));
                }
                catch (Exception e)
                {
                    logger.LogError(e);
                }
            }

            public static void RemoveFromRegistry()
            {
                // Passing false means a missing key is not an error, so uninstall works even when
                // the protocol was never registered.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\scale-ui-client", false);
            }
        }
    }
}
