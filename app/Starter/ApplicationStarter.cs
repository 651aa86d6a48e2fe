/*
 * Boots the station: it decides the boot mode, updates the program, prepares the scale for that
 * mode and hands over to the application manager. The mode is read before the update, and the
 * update is awaited synchronously, so an update failure comes out of Start before any scale is
 * touched. In headless mode the probe sets the scale model and serial number and the scale starter
 * runs. In the other mode the detector's result fills the manager's device list and the
 * application cache, which then decides the manager's path.
 */
namespace MITEVEX.PaintScale.Starter
{
    using System.IO;
    using System.Threading;
    using CancellationToken = System.Threading.CancellationToken;

    using MITEVEX.PaintScale.Common;
    using MITEVEX.PaintScale.Interfaces;

    using ILogger = MITEVEX.PaintScale.Interfaces.ILogger;

    public class ApplicationStarter : IApplicationStarter
    {
        private readonly IApplicationCache _applicationCache;

        private readonly IFileManager _fileManager;

        private readonly ILogger _logger;

        private readonly IApplicationManager _manager;

        private readonly RuntimeOptions _options;

        private readonly IProgramRestarter _programRestarter;

        private readonly IProgramUpdater _programUpdater;

        private readonly IScaleDeviceDetector _scaleDeviceDetector;

        private readonly IScaleStarter _scaleStarter;

        private readonly ISerialProbe _serialProbe;

        public ApplicationStarter(
            IProgramUpdater programUpdater,
            IProgramRestarter programRestarter,
            IScaleDeviceDetector scaleDeviceDetector,
            IApplicationManager manager,
            IApplicationCache applicationCache,
            ISerialProbe probe,
            IScaleStarter starter,
            RuntimeOptions options,
            ILogger logger,
            IFileManager fileManager)
        {
            _manager = manager;
            _programUpdater = programUpdater;
            _programRestarter = programRestarter;
            _scaleDeviceDetector = scaleDeviceDetector;
            _applicationCache = applicationCache;
            _serialProbe = probe;
            _scaleStarter = starter;
            _options = options;
            _logger = logger;
            _fileManager = fileManager;
        }

        public void Start(CancellationToken token = default)
        {
            // ---- probe
            _logger.WriteLine("Looking for boot config file");
            var headlessMode = BootInMettlerHeadlessMode();

            // Blocking with GetAwaiter().GetResult() rethrows the original exception rather than
            // wrapping it in an AggregateException.
            _programUpdater.UpdateApp().GetAwaiter().GetResult();

            if (headlessMode)
            {
                _logger.WriteLine("******* Booting in Mettler headless mode. ********");
                _serialProbe.SetScaleModelAndSerialNumber(20, 5);
                _scaleStarter.Start();
            }
            else
            {
                _logger.WriteLine("******* Booting in Single Batch mode. ********");
                var probeResult = _scaleDeviceDetector.DetectDevice();
                if (probeResult.ScaleDeviceFound)
                {
                    // Contains relies on the device's equality, so a device already in the list is
                    // not added twice.
                    if (!_manager.Devices.Contains(probeResult.ScaleDevice))
                    {
                        _manager.Devices.Add(probeResult.ScaleDevice);
                    }

                    // This is only set when a device was found, and the manager checks
                    // ScaleDeviceState to choose its workflow path.
                    _applicationCache.ScaleDeviceState = probeResult.DeviceState;
                    _applicationCache.SerialNumber = probeResult.DeviceState.SerialNumber;
                }
            }

            _manager.Start(token);
        }

        /// <summary>
        /// Order matters: the headless option forces true, and either of the next two options
        /// forces false even if a config file exists. Only after those checks is the file looked
        /// up.
        /// </summary>
        private bool BootInMettlerHeadlessMode()
        {
            if (_options.HeadlessMode)
            {
                return true;
            }

            if (_options.NewMettler || _options.UseFakeSartorius)
            {
                return false;
            }

            var configFile = _applicationCache.BootConfigFile;
            // Climbs three levels from the assembly file: for an assembly at C:\a\b\c\app.exe the
            // parents are C:\a\b\c, C:\a\b and C:\a, so the file is looked for as C:\a combined
            // with BootConfigFile.
            var path = System.IO.Path.Combine(
                Directory.GetParent(
                    Directory.GetParent(
                            Directory.GetParent(typeof(ApplicationStarter).Assembly.Location)?.FullName ?? string.Empty)
                        ?.FullName ?? string.Empty)?.FullName ?? string.Empty,
                configFile);
            if (!_fileManager.Exists(path))
            {
                _logger.WriteLine("Boot Config file not found");
                // The option must be false at this point, because a true value returned earlier,
                // so this always returns false.
                return _options.HeadlessMode;
            }

            _logger.WriteLine($"Boot Config file found => {path}");
             
            return true;
        }

        public void Restart(CancellationToken token = default)
        {
            _programRestarter.Restart();
        }
    }
}
