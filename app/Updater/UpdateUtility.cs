/*
 * Checks one update source for a newer release of a package and, if one is found, downloads and
 * applies it through a Squirrel manager made by the factory. The manager is disposed after each
 * call, even when checking or applying throws. The result tells the caller whether a release was
 * applied.
 */
using System.Linq;
using System.Threading.Tasks;
using Squirrel;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Updater
{
    public interface IUpdateUtility
    {
        Task<bool> ApplyUpdateIfReleaseAvailable(string updatePath, string packageId);
    }

    public class UpdateUtility : IUpdateUtility
    {
        private readonly ILogger _logger;
        private readonly IUpdateManagerFactory _updateManagerFactory;
        public UpdateUtility(ILogger logger, IUpdateManagerFactory updateManagerFactory)
        {
            _logger = logger;
            _updateManagerFactory = updateManagerFactory;
        }
        
        public async Task<bool> ApplyUpdateIfReleaseAvailable(string updatePath, string packageId)
        {
            var updateManager = _updateManagerFactory.Create(updatePath, packageId);
            using (updateManager)
            {
                var newerVersionAvailable = await IsNewerVersionAvailable(updateManager);
                if (newerVersionAvailable)
                {
                    var downloadedRelease = await UpdateAppUsingSquirrel(updateManager);
                    _logger.WriteLine($"UpdateApp: Release applied - {downloadedRelease.Version}");
                }
                else
                {
                    _logger.WriteLine("UpdateApp: No new Version found");
                }

                return newerVersionAvailable;
            }
        }

        /// <summary>
        /// Virtual so a subclass can replace the Squirrel calls; the version of the returned entry
        /// is what gets logged.
        /// </summary>
        protected virtual async Task<ReleaseEntry> UpdateAppUsingSquirrel(IUpdateManager mgr)
        {
            return await mgr.UpdateApp();
        }

        protected virtual async Task<UpdateInfo> CheckForUpdateUsingSquirrel(IUpdateManager mgr)
        {
            return await mgr.CheckForUpdate();
        }

        private async Task<bool> IsNewerVersionAvailable(IUpdateManager mgr)
        {
            var updatesAvailable = await CheckForUpdateUsingSquirrel(mgr);
            var currentVersion = updatesAvailable.CurrentlyInstalledVersion?.Version;                                    
            // Takes the highest version among pending releases: with 1.2.0 installed and 1.2.1 and
            // 1.3.0 pending, this gives 1.3.0, which is greater, so the method returns true.
            var availableVersion = updatesAvailable.ReleasesToApply.Max(r => r.Version);                                    
            // Both versions must be present, so a missing installed version or no maximum gives
            // false and nothing is applied.
            return availableVersion != null && currentVersion != null && (availableVersion > currentVersion);         
        }
    }
}
