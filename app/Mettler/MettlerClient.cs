/*
 * Connects to a Mettler or Panda balance over a serial port, identifies it, and drives it during a
 * mix. MettlerConnectionOpener.Open opens the port, builds a MettlerDevice and asks it for a
 * serial number and a model. Only a recognised model yields a MettlerClient, which it wraps in the
 * returned probe result. Every client call is a blocking WriteResponse round trip that waits for
 * one of the listed response types. SendEventAndWaitForCommand turns a mixing event into a
 * ScaleScreen and blocks until a key press on the balance maps to a command.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Mettler.BackgroundWorker;
using MITEVEX.PaintScale.Mettler.Screen;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.UserInterface;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace MITEVEX.PaintScale.Mettler
{
    /// <summary>
    /// Holds no weight state of its own: every reading and prompt goes through the shared device,
    /// so calls from different threads interleave on one port.
    /// </summary>
    public class MettlerClient : IScaleInterface, IUserInterface
    {
        /// <summary>
        /// Draws screens on the same device the client sends commands to. It is built in the
        /// constructor, so every client has exactly one drawer.
        /// </summary>
        private readonly IScreenDrawer _drawer;
        private readonly IMettlerDevice _mettlerDevice;
        private readonly ScaleModel _scaleModel;

        public string ClientSource { get; } = "Mettler";

        public MettlerClient(IMettlerDevice mettlerDevice, ScaleModel scaleModel)
        {
            _mettlerDevice = mettlerDevice;
            _scaleModel = scaleModel;
            _drawer = new ScreenDrawer(_mettlerDevice);
        }

        /// <summary>
        /// Reads one stable weight and adds it to the target. For example, a target of 50 and a
        /// reading of "-12.5" return 37.5. The reading is parsed with the invariant culture, so a
        /// decimal point is expected whatever the PC's locale. A balance that cannot give a stable
        /// weight yet, for example while the load moves, is asked again.
        /// </summary>
        public decimal GetChangeInWeight(decimal targetAmount)
        {
            Response response;
            do
            {
                response = _mettlerDevice.WriteResponse(new Command(CommandType.SendStableWeightValue),
                    new[] { ResponseType.StableWeightValueReceived, ResponseType.SendStableWeightValueNotExecutable });
            }
            while (response.Type == ResponseType.SendStableWeightValueNotExecutable);
            var measuredWeight = decimal.Parse(response.Params[0], CultureInfo.InvariantCulture);
            return targetAmount + measuredWeight;
        }

        /// <summary>
        /// Zeroes first, then presets the tare, so the preset starts from a fresh zero. The "0.##"
        /// format sends at most two decimals and no padding zeros with a decimal point, so 12.3 goes
        /// out as "12.3" and zero as "0".
        /// </summary>
        public void SetIngredientWeight(decimal amount)
        {
            _mettlerDevice.WriteResponse(new Command(CommandType.ZeroScale),
                new[] { ResponseType.ZeroAccepted });

            _mettlerDevice.WriteResponse(new Command(CommandType.PresetTareValue,
                amount.ToString("0.##", CultureInfo.InvariantCulture)),
                new[] { ResponseType.SendTareWeightValueReceived, ResponseType.SendTareWeightValueNotExecutable, ResponseType.SendTareWeightInvalidParam, ResponseType.Unknown });
        }

        public void EnterKeyPressMode()
        {
            _mettlerDevice.WriteResponse(new Command(CommandType.KeyExecuteFunction, "3"),
                new[] { ResponseType.KeyCommandAccepted });
        }

        /// <summary>
        /// Zeroes before issuing key function "1", the same order SetIngredientWeight uses.
        /// </summary>
        public void ResetScaleDisplay()
        {
            _mettlerDevice.WriteResponse(new Command(CommandType.ZeroScale),
                new[] { ResponseType.ZeroAccepted });

            _mettlerDevice.WriteResponse(new Command(CommandType.KeyExecuteFunction, "1"),
            new[] { ResponseType.KeyCommandAccepted });

        }

        public decimal MaxWeight()
        {
            return 7100;
        }

        public ScaleModel GetScaleModel()
        {
            return _scaleModel;
        }

        public void FireAndForgetEvent(IUserEvent userEvent)
        {
        }

        /// <summary>
        /// Blocks until the drawer returns a command or the token is cancelled. The bool tells the
        /// drawer whether the balance is a Panda.
        /// </summary>
        public IUserCommand SendEventAndWaitForCommand(IUserEvent userEvent, CancellationToken token)
        {
            return _drawer.DrawScreenUntilCommand(
                ScaleScreen.GetScreenForEvent(userEvent, GetScaleModel()), 
                _scaleModel == ScaleModel.Panda, 
                token);
        }



        private static readonly IUserCommand _defaultCommand = new DoNothingCommand();
    }

    public class MettlerConnectionOpener : IConnectionOpener
    {
        public string Name => "Mettler";

        /// <summary>
        /// Any exception while probing is caught and reported as no device found. Callers only ever
        /// get a result, never an exception.
        /// </summary>
        public ProbeResult Open(string comPort)
        {
            SerialPort port = null;
            try
            {
                // Uses 19200 baud, 8 data bits, no parity, one stop bit and no handshake. Reads
                // and writes time out after 500 ms.
                port = new SerialPort
                {
                    PortName = comPort,
                    BaudRate = 19200,
                    Parity = Parity.None,
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Handshake = Handshake.None,
                    ReadTimeout = 500,
                    WriteTimeout = 500
                };

                port.Open();

                var scaleModel = ScaleModel.Unknown;
                MettlerDeviceState deviceState = null;

                // Commands and key presses use queues that hold at most one item, so a second add
                // blocks until the first is taken. Responses use an unbounded queue.
                var device = new MettlerDevice(new BlockingCollection<Command>(1), new BlockingCollection<Response>(), new BlockingCollection<KeyPress>(1), port);

                //first get the serial number and check if it is there
                using (var serialNumberCancellation = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
                {
                    var serialNumberResponse = device.WriteResponse(new Command(CommandType.RequestSerialNumber),
                        new[] { ResponseType.SerialNumberReceived, ResponseType.ErrorSyntax }, serialNumberCancellation.Token);

                    // Resends the serial number request for as long as the balance answers with a
                    // syntax error. The 20 second token is the only thing that ends this loop.
                    while (serialNumberResponse.Type == ResponseType.ErrorSyntax)
                    {
                        serialNumberResponse = device.WriteResponse(new Command(CommandType.RequestSerialNumber),
                            new[] { ResponseType.SerialNumberReceived, ResponseType.ErrorSyntax }, serialNumberCancellation.Token);
                    }

                    // Any other response type closes the port and reports no device.
                    if (serialNumberResponse.Type != ResponseType.SerialNumberReceived)
                    {
                        ClosePort(port);
                        return new MettlerProbeResult { ScaleDeviceFound = false };
                    }

                    Console.WriteLine("Scale ready");
                    var serialNumber = serialNumberResponse.Params[0];

                    if (string.IsNullOrEmpty(serialNumber))
                    {
                        ClosePort(port);
                        return new MettlerProbeResult { ScaleDeviceFound = false };
                    }

                    // Shares the same 20 second token as the serial number requests, so the whole
                    // identification sequence has a single deadline. The balance is reset after
                    // the model is read.
                    var modelResponse = device.WriteResponse(new Command(CommandType.RequestScaleModel), new[] { ResponseType.ScaleModelFound, ResponseType.Closed }, serialNumberCancellation.Token);
                    device.WriteResponse(new Command(CommandType.ResetScale), new[] { ResponseType.Closed }, serialNumberCancellation.Token);

                    // Only these exact spellings are recognised. Any other model string leaves the
                    // model Unknown, which the check below rejects.
                    switch (modelResponse.Type == ResponseType.ScaleModelFound ? modelResponse.Params[0] : null)
                    {
                        case "PANDA":
                        case "Panda":
                        case "panda":
                            scaleModel = ScaleModel.Panda;
                            break;
                        case "BBA242":
                            scaleModel = ScaleModel.Mettler;
                            break;
                    }

                    if (string.IsNullOrWhiteSpace(serialNumber) || scaleModel == ScaleModel.Unknown)
                    {
                        ClosePort(port);
                        return new MettlerProbeResult { ScaleDeviceFound = false };
                    }

                    // The client gets the same device that goes back in the result, so both share
                    // one port and its queues.
                    deviceState = new MettlerDeviceState { SerialNumber = serialNumber, ScaleModel = scaleModel, ComPort = comPort, ScaleClient = new MettlerClient(device, scaleModel) };

                    return new MettlerProbeResult { ScaleDeviceFound = true, DeviceState = deviceState, ScaleDevice = device };
                }
            }
            catch
            {
                // Reached on any failure, including timeouts from the serial port or the token; an
                // opened port is closed.
                if (port != null) ClosePort(port);
                return new MettlerProbeResult { ScaleDeviceFound = false };
            }
        }

        private static void ClosePort(SerialPort port)
        {
            if (port.IsOpen) port.Close();
        }
    }

    public class MettlerProbeResult : ProbeResult
    {
    }

    public class MettlerDeviceState : DeviceState
    {
        public string ComPort { get; set; }

        public override void AddOrUpdate(IUserEvent userEvent)
        {
            base.AddOrUpdate(userEvent);
        }
    }

    public class MettlerWeightClient
    {
    }
}
