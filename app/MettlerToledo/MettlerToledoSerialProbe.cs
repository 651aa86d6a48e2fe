/*
 * Finds the scale by opening each COM port in turn, asking for its serial number and then its
 * model, and storing the model, serial number and port in the application cache.
 * SetScaleModelAndSerialNumber drives the retry rounds, and IsScaleFoundOnComPort opens one port
 * and runs the two probes in order. Each probe goes through ProbeAndWaitForResponse, which sends
 * the command on a background task and waits up to one second for a matching line. The parsed
 * values are kept in _scaleModel and _scaleSerialNumber between calls. ScaleConnected is raised
 * only when the cache ends up with a known model.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.MettlerToledo
{
    public class MettlerToledoSerialProbe : ISerialProbe
    {
        private readonly IApplicationCache _appCache;
        private readonly ILogger _logger;
        private string _scaleModel;
        private string _scaleSerialNumber;
        /// <summary>
        /// Used both as the reply timeout for each probe and as the milliseconds-per-second
        /// multiplier for the pause between rounds.
        /// </summary>
        private const int PROBE_WAIT_IN_MILLISECONDS = 1000;

        public MettlerToledoSerialProbe(ISerialPort serialPort, IApplicationCache appCache, ILogger logger)
        {
            _appCache = appCache;
            _logger = logger;
            SerialPort = serialPort;
        }

        public ISerialPort SerialPort { get; private set; }

        public event Action ScaleConnected;

        /// <summary>
        /// Each round tries every port once and returns at the first scale found. After a round
        /// with no scale it sleeps secondsToWait seconds, so the defaults give at most 5 rounds
        /// with 20-second pauses. With no ports listed it returns at once, and ScaleConnected is
        /// not raised.
        /// </summary>
        public void SetScaleModelAndSerialNumber(int secondsToWait = 20, int numberOfRetries = 5)
        {
            var retryCount = 0;
            var serialPorts = SerialPort.GetSerialPortNames().ToList();
            while (serialPorts.Any() && retryCount < numberOfRetries)
            {
                for (int i = 0; i < serialPorts.Count; i++)
                {
                    var portName = serialPorts[i];
                    _logger.WriteLine($"Try to connect on Port: {portName}, Attempt: {retryCount + 1}");
                    Console.WriteLine($"Try to connect on Port: {portName}, Attempt: {retryCount + 1}");
                    var result = IsScaleFoundOnComPort(portName);
                    if (result)
                    {
                        Console.WriteLine("Scale ready.");
                        return;
                    }
                    _logger.WriteLine($"Try to connect on Port: {portName}, Result: {result}");
                }
                Thread.Sleep(secondsToWait * PROBE_WAIT_IN_MILLISECONDS);
                retryCount++;
            }
        }

        private bool IsScaleFoundOnComPort(string portName)
        {
            var serialPort = SerialPort;

            try
            {
                serialPort.InitializeCOMPort(portName);
                serialPort.Open();
                Console.WriteLine($"Opened COM port {portName} successfully.");

                ProbeSerialNumber(serialPort);
                // A port with no serial number reply is treated as not the scale and is closed so
                // the next port can be tried.
                if (string.IsNullOrEmpty(_scaleSerialNumber))
                {
                    SerialPort.Close();
                    return false;
                }

                ProbeScaleModel(serialPort);

                // If no model reply has matched yet, _scaleModel is null, ToUpper throws, and the
                // catch closes the port and returns false.
                SetApplicationCache(_scaleModel, _scaleSerialNumber, portName);
                FinishScaleProbe();
                return true;
            }
            catch (Exception e)
            {
                serialPort.Close();
                Console.WriteLine($"Exception occurred opening port: {e.Message}");
                _logger.LogError(e);
            }
            return false;
        }

        private void SetApplicationCache(string scaleModel, string scaleSerialNumber, string portName)
        {
            _appCache.SerialNumber = scaleSerialNumber;
            _appCache.ComPort = portName;
            // Model names compare case-insensitively. PANDA gets a 12-character secondary display,
            // and BBA242 is stored as IND320 with 25 characters. Any other model stays Unknown,
            // leaves MaxSecondaryDisplayLength unchanged, and keeps FinishScaleProbe from raising
            // ScaleConnected.
            if (scaleModel.ToUpper() == "PANDA")
            {
                _appCache.ScaleModel = ScaleModel.Panda;
                _appCache.MaxSecondaryDisplayLength = 12;
            }
            else if (scaleModel.ToUpper() == "BBA242")
            {
                _appCache.ScaleModel = ScaleModel.IND320;
                _appCache.MaxSecondaryDisplayLength = 25;
            }
            else
            {
                _appCache.ScaleModel = ScaleModel.Unknown;
            }
        }

        private void FinishScaleProbe()
        {
            if (_appCache.SerialNumber != "" 
                && _appCache.ScaleModel != ScaleModel.Unknown 
                && _appCache.ComPort != ""
                && ScaleConnected != null)
            {
                ScaleConnected();
            }
        }

        private void ProbeSerialNumber(ISerialPort serialPort)
        {
            ProbeAndWaitForResponse(serialPort, "I4", "I4 A", ParseScaleSerialNumber);
        }

        private void ProbeScaleModel(ISerialPort serialPort)
        {
            ProbeAndWaitForResponse(serialPort, "I2", "I2 A", ParseScaleModel);
        }

        private void ProbeAndWaitForResponse(ISerialPort serialPort, string command, string expectedResponse,
            Action<string> parserAction)
        {
            var response = "";
            var expectedResponseReceived = false;
            // Runs on the port's event thread and shares response and expectedResponseReceived
            // with the waiting loop below. Lines without the expected text are logged and ignored,
            // and ReadLine timeouts are caught and logged.
            SerialDataReceivedEventHandler serialDataReceivedHandler = (sender, args) =>
            {
                if (args.EventType == SerialData.Chars)
                {
                    try
                    {
                        var serialResponse = serialPort.ReadLine();
                        _logger.WriteLine("Response Received from Port: " + serialPort.PortName + "\n\n" + serialResponse + "\n\n");
                        if (serialResponse.Contains(expectedResponse))
                        {
                            response = serialResponse;
                            expectedResponseReceived = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex);
                    }
                   
                }
            };
            // Subscribing before the send means a fast reply is not missed.
            serialPort.DataReceived += serialDataReceivedHandler; 
            Task.Run(()=> { SendCommand(serialPort, command);
            });
            var now = DateTime.Now;
            // Polls every 10 ms until one second has passed or a matching line has arrived.
            while (now > DateTime.Now.Subtract(TimeSpan.FromMilliseconds((PROBE_WAIT_IN_MILLISECONDS))) && !expectedResponseReceived)
            {
                Thread.Sleep(10);
            }
            _logger.WriteLine("Done waiting for response from Port: " + serialPort.PortName);
            // Detaching here stops this probe's reader from taking lines meant for the next probe.
            serialPort.DataReceived -= serialDataReceivedHandler;
            if (expectedResponseReceived)
            {
                parserAction(response);
            }
        }

        private void SendCommand(ISerialPort serialPort, string command)
        {
            try
            {
                serialPort.WriteLine(command);
            }
            catch (Exception e)
            {
                _logger.WriteLine("SerialCommand failed {0}", command);
                _logger.LogError(e);
            }
        }

        private void ParseScaleSerialNumber(string I4CommandResponse)
        {
            // Captures from the first quote to the last quote, starting with a word character: I4
            // A "0123456789" yields 0123456789. If nothing matches, the previous value stays.
            var pattern = new Regex("\"(\\w.+)\"");
            var m = pattern.Match(I4CommandResponse);
            if (m.Success)
            {
                _scaleSerialNumber = m.Groups[1].Value;
            }
        }

        private void ParseScaleModel(string I2CommandResponse)
        {
            // Takes only the word characters after the first quote, so I2 A "Panda 6kg" yields
            // Panda.
            var pattern = new Regex("\"(\\w+)");
            var m = pattern.Match(I2CommandResponse);
            if (m.Success)
            {
                _scaleModel = m.Groups[1].Value;
            }
        }
    }

}
