/*
 * Stand-in for the Squirrel.Windows update framework's installer-event handling: runs the callback
 * that matches the installer's arguments (--squirrel-install, --squirrel-updated,
 * --squirrel-obsolete or --squirrel-uninstall with a version, or --squirrel-firstrun), and ends the
 * process after the install, update, obsolete and uninstall ones.
 */
using System;
using NuGet;

namespace Squirrel
{
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(
            Action<SemanticVersion> onInitialInstall = null,
            Action<SemanticVersion> onAppUpdate = null,
            Action<SemanticVersion> onAppObsoleted = null,
            Action<SemanticVersion> onAppUninstall = null,
            Action onFirstRun = null)
        {
            var arguments = Environment.GetCommandLineArgs();
            for (var i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == "--squirrel-firstrun")
                {
                    onFirstRun?.Invoke();
                    return;
                }

                var version = i + 1 < arguments.Length ? SemanticVersion.TryParse(arguments[i + 1]) : null;
                Action<SemanticVersion> callback;
                switch (arguments[i])
                {
                    case "--squirrel-install": callback = onInitialInstall; break;
                    case "--squirrel-updated": callback = onAppUpdate; break;
                    case "--squirrel-obsolete": callback = onAppObsoleted; break;
                    case "--squirrel-uninstall": callback = onAppUninstall; break;
                    default: continue;
                }

                callback?.Invoke(version);
                Environment.Exit(0);
            }
        }
    }
}
