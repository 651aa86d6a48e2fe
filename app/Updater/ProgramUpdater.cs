/*
 * Runs an update check whenever the scale timer raises Sleep, skipping localhost sources. The
 * restarter is asked to close the serial port and relaunch only when the update utility reports an
 * applied release.
 */
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Updater
{
    public class ProgramUpdater : IProgramUpdater
    {
        private readonly IApplicationCache _applicationCache;
        private readonly ILogger _logger;
        private readonly IProgramRestarter _programRestarter;
        private readonly IUpdateUtility _updateUtility;
        private const string PACKAGE_ID = "ScaleClient";

        public ProgramUpdater(
            IScaleSleepTimer scaleSleepTimer,
            IApplicationCache applicationCache,
            ILogger logger,
            IProgramRestarter programRestarter,
            IUpdateUtility updateUtility)
        {
            _applicationCache = applicationCache;
            _logger = logger;
            _programRestarter = programRestarter;
            _updateUtility = updateUtility;
            // Subscribes once per instance, so each Sleep event triggers a full update attempt.
            scaleSleepTimer.Sleep += OnScaleSleep;
        }

        public async Task UpdateApp()
        {
            var updatePath = _applicationCache.AutoUpdateUrl;
            if (IsLocalhostUrl(updatePath))
            {
                return;
            }
            try
            {
                // Any exception from checking, applying or restarting is logged and not rethrown.
                if (await CallUpdater(updatePath))
                {
                    _programRestarter.Restart();
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex);
            }
        }

        private async Task<bool> CallUpdater(string updatePath)
        {
            return await _updateUtility.ApplyUpdateIfReleaseAvailable(updatePath, PACKAGE_ID);
        }

        private void OnScaleSleep()
        {
            // Blocks the timer's handler until the update and any restart finish.
            UpdateApp().Wait();
        }

        private static bool IsLocalhostUrl(string updatePath)
        {
            // Case-insensitive substring match, so LocalHost anywhere in the path, whether in the
            // host or not, skips the update.
            return updatePath.ToLower().Contains("localhost");
        }
    }
}
