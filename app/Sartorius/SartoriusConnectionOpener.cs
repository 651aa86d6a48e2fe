/*
 * Probes a COM port for a Sartorius scale and, if one answers, builds the device, client and
 * device state that the rest of the program uses. The handle from the probe is closed at once. The
 * device then reopens the port itself in a background polling loop, and the serial number read
 * waits for that loop to serve the queued command.
 */
using System;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Common;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusConnectionOpener : IConnectionOpener
    {
        private readonly ILogger _logger;
        private RuntimeOptions _options;
        private ISartoriusWrapper _sartoriusWrapper;

        public SartoriusConnectionOpener(ISartoriusWrapper sartoriusWrapper,
            ILogger logger,
            RuntimeOptions options)
        {
            _options = options;
            _logger = logger;
            _sartoriusWrapper = sartoriusWrapper;
        }

        public string Name => "Sartorius";

        public ProbeResult Open(string comPort)
        {
            var result = new SartoriusProbeResult();
            if (_options.UseFakeSartorius)
            {
                // The simulated wrapper replaces the injected one for this call and all later
                // calls, scripted by the instructions option.
                _sartoriusWrapper =
                    new FakeSartoriusWrapper(_options.Instructions);
            }

            var handle = _sartoriusWrapper.Open(comPort);

            // A negative handle returns the result untouched, with no device or state attached.
            if (handle >= 0)
            {
                var sartoriusDevice = new SartoriusDevice(comPort, _sartoriusWrapper, _logger);
                var client = new SartoriusClient(sartoriusDevice);

                // Do this straight after opening it because for some reason it doesn't work otherwise.
                _sartoriusWrapper.Close(handle);

                result.ScaleDeviceFound = true;
                result.ScaleDevice = sartoriusDevice;

                Task.Factory.StartNew(() => { sartoriusDevice.Initialize(); });
                // Blocks until the background loop has answered.
                var serialNumber = client.GetSerialNumber();

                var deviceState = new SartoriusDeviceState
                {
                    SerialNumber = serialNumber,
                    ComPort = comPort,
                    ScaleClient = client,
                };

                result.DeviceState = deviceState;

                Console.WriteLine("Scale ready");
            }

            return result;
        }
    }
}
