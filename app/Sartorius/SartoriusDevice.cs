/*
 * Serialises commands to the scale through one background loop. Initialize opens the port and
 * polls every 300 ms. Write queues a command, raises a flag and sleeps in 200 ms steps until the
 * loop has drained the queue and cleared the flag, then takes the oldest stored reply. Dispose
 * cancels the loop, which then closes the handle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using ILogger = MITEVEX.PaintScale.Interfaces.ILogger;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusDevice : ISartoriusDevice
    {
        private const string UnexpectedEventTemplate =
            "Sartorius Command Error: Command: {0}\nResults:{1}";

        /// <summary>
        /// Set by Write and cleared by DoWork once the queue is empty, both under a lock on the
        /// queue; it is the only signal between the caller and the loop.
        /// </summary>
        private bool _doingWork;

        private readonly ConcurrentQueue<ScaleCommand> _pendingWriteCommands;
        /// <summary>
        /// Replies in the order their commands were sent, consumed from the front by Write.
        /// </summary>
        private readonly List<ScaleResponse> _responses;
        private readonly CancellationTokenSource _tokenSource;
        private readonly ISartoriusWrapper _wrapper;
        private readonly ILogger _logger;

        public SartoriusDevice(string portName, ISartoriusWrapper wrapper, ILogger logger)
        {
            _wrapper = wrapper;
            _logger = logger;
            PortName = portName;
            _tokenSource = new CancellationTokenSource();
            _pendingWriteCommands = new ConcurrentQueue<ScaleCommand>();
            _responses = new List<ScaleResponse>();
        }

        public string PortName { get; set; }

        private int Handle { get; set; }

        public void Initialize()
        {
            // The port is opened here, inside the polling task, not by the connection opener,
            // whose handle is already closed.
            Handle = _wrapper.Open(PortName);

            while (!_tokenSource.Token.IsCancellationRequested)
            {
                Thread.Sleep(300);
                if (_doingWork)
                {
                    DoWork();
                }
            }

            _wrapper.Close(Handle);
        }

        public bool? Disposed { get; private set; }

        public void Dispose()
        {
            Disposed = true;
            _tokenSource.Cancel();
        }

        public ScaleWriteResult Write(ScaleCommand command)
        {
            lock (_pendingWriteCommands)
            {
                _pendingWriteCommands.Enqueue(command);
                _doingWork = true;
            }
            while (_doingWork)
            {
                Thread.Sleep(200);
            }

            // A write therefore waits at least until the next 300 ms poll, plus up to 200 ms more
            // before it notices that the flag was cleared.
            var response = _responses.First();
            _responses.RemoveAt(0);
            return new SartoriusScaleWriteResult {Response = response, Success = true};
        }

        private void DoWork()
        {
            while (_pendingWriteCommands.Count > 0)
            {
                ScaleCommand commandToSend;
                var gotItem = _pendingWriteCommands.TryDequeue(out commandToSend);
                if (gotItem)
                {
                    var results = _wrapper.Write(Handle, commandToSend.Command);
                    var response = new SartoriusScaleResponse(results);

                    // Error or empty replies are only logged; they are still stored and returned
                    // as a successful write.
                    if (results.StartsWith(@"E", StringComparison.CurrentCultureIgnoreCase) ||
                        string.IsNullOrWhiteSpace(results))
                    {
                        _logger.WriteLine(UnexpectedEventTemplate, commandToSend.Command, results);
                    }

                    _responses.Add(response);
                }
            }

            lock (_pendingWriteCommands)
            {
                _doingWork = !_pendingWriteCommands.IsEmpty;
            }
        }
    }
}
