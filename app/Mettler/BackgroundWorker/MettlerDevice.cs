/*
 * Sends commands to a serial port one at a time on a single long-running background task and pairs
 * each one with the next reply. WriteResponse queues a Command and spins until the background task
 * sets its Response. The task writes the command's scale string, then blocks on the response
 * queue, which the SerialPortReader fills from DataReceived events. Key presses skip that queue
 * and go to KeyPresses. Replies are matched to commands only by arrival order: for each command it
 * writes, the task takes the next queued response.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Mettler.BackgroundWorker
{
    public class MettlerDevice : IMettlerDevice
    {
        /// <summary>
        /// The loop that drains _commands. Dispose sets this to null, which drops the reference but
        /// does not wait for the task.
        /// </summary>
        private Task _backgroundCommandRunnerTask;

        /// <summary>
        /// Cancelled by Dispose and linked into each WriteResponse call, so pending waits end when
        /// the device is disposed.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Supplied by the caller. CompleteAdding on it in Dispose lets the background foreach
        /// finish.
        /// </summary>
        private readonly BlockingCollection<Command> _commands;

        /// <summary>
        /// Filled by SerialPortReader with non-key replies; the background task consumes one reply
        /// per written command.
        /// </summary>
        private readonly BlockingCollection<Response> _responses;

        private readonly SerialPort _serialPort;
        private readonly SerialPortReader _serialPortReader;
        public MettlerDevice(BlockingCollection<Command> commands, BlockingCollection<Response> responses,BlockingCollection<KeyPress> keyPressResponses, SerialPort serialPort)
        {
            _commands = commands;
            _responses = responses;
            KeyPresses = keyPressResponses;
            _serialPort = serialPort;

            _cancellationTokenSource = new CancellationTokenSource();

            var builder = new StringBuilder();

            // The reader keeps its partial-line buffer across DataReceived events, so a reply
            // split over several reads is joined before it is parsed.
            _serialPortReader = new SerialPortReader(_responses, builder, keyPressResponses);
            _serialPort.DataReceived += _serialPortReader.SerialPortOnDataReceived;

            _backgroundCommandRunnerTask = Task.Factory.StartNew(() =>
            {
                // GetConsumingEnumerable blocks until a command arrives and ends only after
                // CompleteAdding, once the queue is empty.
                foreach (var command in _commands.GetConsumingEnumerable())
                {
                    try
                    {
                        _serialPort.WriteLine(command.ScaleString);
                    }
                    catch (Exception)
                    {
                        // A failed write, such as on a closed port, marks the command Closed and
                        // skips the reply wait, so no response is consumed for it.
                        command.Response = new Response(ResponseType.Closed);
                        continue;
                    }

                    try
                    {
                        // Blocks until the reader queues a reply. Take throws
                        // InvalidOperationException once _responses is completed and empty, which
                        // Dispose brings about.
                        var response = _responses.Take();
                        command.Response = response;
                    }
                    catch (InvalidOperationException)
                    {
                        command.Response = Response.Unknown();
                    }
                }

            }, TaskCreationOptions.LongRunning);

        }

        public void Dispose()
        {
            // TryAdd with a five-second limit returns false instead of blocking forever if a
            // bounded queue stays full.
            _commands.TryAdd(new Command(CommandType.ResetScale), TimeSpan.FromSeconds(5));
            _commands.TryAdd(new Command(CommandType.ZeroScale), TimeSpan.FromSeconds(5));

            // Completing _commands lets the loop finish after it drains the commands already
            // queued. Completing _responses below makes a blocked Take throw, because the handler
            // is detached and no more replies will arrive.
            _commands.CompleteAdding();
            _serialPort.DataReceived -= _serialPortReader.SerialPortOnDataReceived;
            _responses.CompleteAdding();
            _cancellationTokenSource.Cancel();
            Disposed = true;
            _backgroundCommandRunnerTask = null;
        }

        /// <summary>
        /// Null until Dispose runs, then true; nothing here sets it to false.
        /// </summary>
        public bool? Disposed { get; private set; }

        public BlockingCollection<KeyPress> KeyPresses { get; }

        public Response WriteResponse(Command command, ResponseType[] expectedResponses, CancellationToken token = default(CancellationToken))
        {
            // A token that is already cancelled returns Unknown without queueing the command.
            if (token.IsCancellationRequested) return Response.Unknown();

            using (var linkedCancel = CancellationTokenSource.CreateLinkedTokenSource(token, _cancellationTokenSource.Token))
            {
                try
                {
                    // Add throws OperationCanceledException if either token is cancelled, and the
                    // empty catch then falls through to the response check.
                    _commands.Add(command, linkedCancel.Token);
                    // Spins without sleeping until the background thread sets command.Response or
                    // either token is cancelled.
                    do
                    {
                        if (command.Response != null) break;
                    }
                    while (!linkedCancel.Token.IsCancellationRequested);
                }
                catch (OperationCanceledException)
                {
                }

                // A missing Response counts as Unknown. So when Unknown is among the expected
                // types, the null Response itself is returned.
                if (expectedResponses.Contains(command.Response?.Type ?? ResponseType.Unknown))
                {
                    return command.Response;
                }

                System.Console.WriteLine($@"Throwing Away Result {string.Join(",", command.Response?.Params ?? Enumerable.Empty<string>())} for command {command.ScaleString}");
                // Any unexpected type is logged and replaced by a new Unknown. For example, a
                // DisplayNotExecutable reply to a caller that expects only DisplayAccepted ends up
                // here.
                return Response.Unknown();
            }
        }
    }
}
