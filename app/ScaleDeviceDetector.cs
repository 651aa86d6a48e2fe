/*
 * Finds a connected scale by trying every opener from the factory on every COM port, one opener at
 * a time, and returns the first result that reports a device.
 */
using MITEVEX.PaintScale.Common;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class ScaleDeviceDetector : IScaleDeviceDetector {
        private readonly IComPortEnumerator _comPortEnumerator;
        private readonly ILogger _logger;
        private IConnectionOpenerFactory _factory;

        public ScaleDeviceDetector(IConnectionOpenerFactory factory, IComPortEnumerator comPortEnumerator, ILogger logger)
        {
            _factory = factory;
            _comPortEnumerator = comPortEnumerator;
            _logger = logger;
        }

        public ProbeResult DetectDevice()
        {
            var openers = _factory.GetOpeners();
            var comPorts = _comPortEnumerator.GetComPorts();

            // Returned unchanged when there are no openers or no ports.
            ProbeResult probeResult = new DefaultProbeResult();

            foreach (var opener in openers)
            {
                foreach (var comPort in comPorts)
                {
                    probeResult = opener.Open(comPort);
                    if (probeResult.ScaleDeviceFound)
                    {
                        _logger.WriteLine(probeResult.ScaleDevice.GetType().Name + " connected on port " + comPort);
                        return probeResult;
                    }
                    _logger.WriteLine("No " + opener.Name +  " device connected on port " +  comPort);
                }
            }

            // When no device is found, this is the result of the last opener and port tried.
            return probeResult;
        }
    }
}
