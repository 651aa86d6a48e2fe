/*
 * Sends text commands to the scale over the probe's serial port one at a time. Send only queues a
 * command, and a background loop writes the next one only after the previous one has been
 * answered. OnSerialDataReceived reads each response line, clears the waiting flag and hands the
 * text to the response dispatcher. Nothing is written until the probe raises ScaleConnected, which
 * attaches the data handler and starts the loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class ScaleSerialAdapter : IScaleSerialAdapter
    {
        private readonly IScaleResponseDispatcher
            _scaleResponseDispatcher;

        private ISerialProbe _serialProbe;
        private readonly IApplicationCache _applicationCache;
        private readonly ILogger _logger;
        private readonly ConcurrentQueue<string> _commandQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Set before each write and cleared by every response line, which keeps at most one command
        /// in flight.
        /// </summary>
        private bool _isWaitingForResponse;

        public ScaleSerialAdapter(IScaleResponseDispatcher scaleResponseDispatcher,
            ISerialProbe serialProbe,
            IApplicationCache applicationCache,
            ILogger logger)
        {
            _scaleResponseDispatcher = scaleResponseDispatcher;
            _serialProbe = serialProbe;
            _applicationCache = applicationCache;
            _logger = logger;

            _serialProbe.ScaleConnected += OnScaleConnected;
        }

        private void OnScaleConnected()
        {
            // when we get the ScaleConnect event we know the ISerialProbe class is finished with the
            // SerialPort object, so we can subscribe to the DataReceived event and start sending commands

            _serialProbe.SerialPort.DataReceived += OnSerialDataReceived;
            Task.Run(() => { ProcessQueue(); });
        }

        public void Send(string command)
        {
            _commandQueue.Enqueue(command);
        }

        /// <summary>
        /// Runs for the life of the process on a thread-pool thread and checks the queue every 100
        /// ms.
        /// </summary>
        private void ProcessQueue()
        {
            while (true)
            {
                if (!_isWaitingForResponse && _commandQueue.Count > 0 && _serialProbe != null)
                {
                    _commandQueue.TryDequeue(out var command);
                    if (_applicationCache.EnableDiagnostics == true)
                    {
                        _logger.WriteLine("command : " + command);
                    }

                    // Set before the write, so an answer handled at once clears it.
                    _isWaitingForResponse = true;
                    try
                    {
                        _serialProbe.SerialPort.WriteLine(command);
                    }
                    catch (Exception)
                    {
                        // A failed write is logged and marks the cached ScaleRegistrationStatus as
                        // Failed; the command is not put back on the queue, and no answer is awaited.
                        _applicationCache.ScaleRegistrationStatus = ScaleRegistrationStatus.Failed;
                        _logger.WriteLine("Exception occurred");
                        _isWaitingForResponse = false;
                    }
                }

                Thread.Sleep(100);
            }
        }

        protected void OnSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (e.EventType != SerialData.Chars)
            {
                return;
            }
            // ReadLine blocks until the port's NewLine sequence arrives. The result is trimmed and
            // any remaining newline text is removed before dispatch.
            string response = _serialProbe.SerialPort.ReadLine().Trim().Replace(Environment.NewLine, string.Empty);

            if (_applicationCache.EnableDiagnostics == true)
            {
                _logger.WriteLine("Response : " + response);
            }

            _isWaitingForResponse = false;
            _scaleResponseDispatcher.Dispatch(sender, response);
        }
    }
}
