/*
 * Bridges the pipe server to workflow code. A background task drains incoming messages and maps
 * each one to a user command. It then either answers the command directly or queues it for
 * SendEventAndWaitForCommand. Reboot requests get a RebootEventRaised dispatch and, a second
 * later, a RebootComplete status; status requests get the current ScaleStatus; neither reaches the
 * queue. Outgoing events are recorded in the shared UiDeviceState before being written to the
 * pipe. Dispose cancels the listener, waits for it and then completes the queue.
 */
using System;
using System.Collections.Concurrent;
using MITEVEX.PaintScale.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MITEVEX.PaintScale.UIClient.CustomUserActions.Commands;
using MITEVEX.PaintScale.UIClient.Extensions;
using MITEVEX.PaintScale.UIClient.IPC;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.UIClient.Device
{

    public class UiNamedPipeDevice : IDesktopInterface
    {
        public string ClientSource { get; } = "UiDevice";

        [Obsolete("Replace with HandleEvent and accept user command", false)]
        public event EventHandler<IRegistrationCommand> RegistrationCommandDispatcher;
        [Obsolete("Replace with HandleEvent and accept user command", false)]
        public event EventHandler<IBatchCommand> BatchCommandDispatcher;

        /// <summary>
        /// Holds at most one pending command. Once it is full, the listener blocks in Add until a
        /// waiting caller takes the command, so later messages, status requests included, wait
        /// behind it.
        /// </summary>
        private readonly BlockingCollection<IUserCommand> _commands;
        private readonly UiDeviceState _deviceState;
        private readonly Task _listenerTask;
        private readonly ILogger _logger;
        private readonly IUiNamedPipeServer _server;
        private readonly ICommandMapper _commandMapper;
        private readonly IScaleResponseDispatcher _dispatcher;
        private readonly CancellationTokenSource _cancellationSource;

        public UiNamedPipeDevice(ILogger logger, IUiNamedPipeServer server, UiDeviceState state, ICommandMapper commandMapper ,IScaleResponseDispatcher dispatcher)
        {
            _logger = logger;
            _server = server;
            _deviceState = state;
            _commandMapper = commandMapper;
            _dispatcher = dispatcher;

            var usingNewIxteraWorkflows = true;

            _commands = new BlockingCollection<IUserCommand>(1);

            _cancellationSource = new CancellationTokenSource();
            // The listener lives as long as this object and stops only through
            // _cancellationSource, which both StartNew and the consuming enumeration observe.
            _listenerTask = Task.Factory.StartNew(() =>
            {
                // After a break out of the foreach, this loop starts a new consuming enumeration;
                // it ends only once the server's collection is completed and empty.
                while (!_server.ServerReader.IsCompleted)
                {                    
                    foreach (var message in _server.ServerReader.GetConsumingEnumerable(_cancellationSource.Token))
                    {
                        _logger.WriteLine("<<<<< IpcServer Command Received: {0}", message);
                        IUserCommand command;
                        try
                        {
                            command = _commandMapper.FromMessage(message);
                        }
                        catch (Exception e)
                        {
                            // A message the mapper cannot handle is logged and dropped, and the
                            // loop moves on to the next one.
                            _logger.LogError(e);
                            continue;
                        }

                        //the UI got asked to reboot the phone, we don't need to send that command on. 
                        if (command is BootInternetScaleCommand) 
                        {
                            _dispatcher?.Dispatch(null, "RebootEventRaised");
                            // The one-second pause separates the reboot notification from the
                            // RebootComplete status that follows it.
                            Thread.Sleep(1000);
                            FireAndForgetEvent(_deviceState.RebootComplete);
                            // Leaving the foreach only restarts consumption in the outer while, so
                            // this acts like continue.
                            break;
                        }

                        if (command is GetScaleStatusCommand)
                        {
                            FireAndForgetEvent(_deviceState.ScaleStatus);
                            continue;
                        }

                        if (command is DoNothingCommand)
                            _logger.WriteLine("<<<<< IpcServer Message of Unknown Type Received: {0}", message);


                        if (usingNewIxteraWorkflows)
                        {
                            if (command is DoNothingCommand) continue;
                            // Blocks while the single queue slot is occupied; cancellation here
                            // throws out of the listener task.
                            _commands.Add(command, _cancellationSource.Token);
                        }
                        else
                        {

                            switch (command)
                            {
                                case IBatchCommand batchCommand:
                                    BatchCommandDispatcher?.Invoke(this, batchCommand);
                                    continue;
                                case IRegistrationCommand registrationCommand:
                                    RegistrationCommandDispatcher?.Invoke(this, registrationCommand);
                                    continue;
                            }
                        }
                    }
                }
                
            }
            , _cancellationSource.Token);
            _listenerTask.ConfigureAwait(false);
        }

        public void Dispose()
        {
            // Cancelling ends the listener's enumeration with OperationCanceledException, which
            // Wait reports wrapped in AggregateException and which the filter below swallows; any
            // other failure propagates.
            _cancellationSource.Cancel();
            try
            {
                _listenerTask?.Wait();
            }
            catch (AggregateException e) when (e.InnerException is OperationCanceledException)
            {
            }
            _listenerTask?.Dispose();
            // The queue is completed only after the listener has stopped, so no Add can follow it.
            _commands.CompleteAdding();
        }

        /// <summary>
        /// Sends without waiting for a reply; the listener also calls this from its own thread for
        /// status and reboot answers.
        /// </summary>
        public void FireAndForgetEvent(IUserEvent userEvent)
        {
                _deviceState.AddOrUpdate(userEvent);
            _logger.WriteLine(">>>>> IpcServer Sending Event:  {0}", JsonConvert.SerializeObject(userEvent.GetMessageForEvent(), Formatting.None));
            _server.Write(userEvent.GetMessageForEvent());
        }

        /// <summary>
        /// Sends the event, then blocks until the queue yields a real command or the token is
        /// cancelled, in which case a DoNothingCommand is returned.
        /// </summary>
        public IUserCommand SendEventAndWaitForCommand(IUserEvent userEvent, CancellationToken token)
        {
            _deviceState.AddOrUpdate(userEvent);
            _logger.WriteLine(">>>>> IpcServer Sending Event:  {0}", JsonConvert.SerializeObject(userEvent.GetMessageForEvent(), Formatting.None));
            _server.Write(userEvent.GetMessageForEvent());

            while (!token.IsCancellationRequested)
            {
                IUserCommand command = new DoNothingCommand();
                try
                {
                    command = _commands.Take(token);
                }
                catch (OperationCanceledException)
                {
                    // command still holds its initial DoNothingCommand here, because Take threw
                    // before assigning it.
                    return command;
                }
                

                // Null, status and DoNothing commands never reach workflow callers; the loop keeps
                // waiting instead.
                if (command == null || command is GetScaleStatusCommand || command is DoNothingCommand)
                    continue;

                return command;
            }

            return new DoNothingCommand();
        }
    }
}
