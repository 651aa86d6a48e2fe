/*
 * Connects the scale to the application's user-interface contract, and only the registration flow
 * is handled. Incoming registration events become display commands through the command sender.
 * While a code is shown, a key handler is attached to the response dispatcher's KeyPressed event.
 * A Continue or Tare press shows a checking message and raises RegistrationCommandDispatcher so
 * the caller can verify the registration. A failed or completed registration detaches the handler
 * again. Batch events, waiting for commands and the maximum weight throw NotSupportedException.
 */
using System;
using System.Threading;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.MettlerToledo
{
    [Obsolete("Moving to new mettler client")]
    public class MettlerToledoClient : IMettlerToledoClient, IUserInterface, ILegacyUserInterface
    {
        private readonly IScaleResponseDispatcher _responseDispatcher;
        private readonly IScaleCommandSender _scaleCommandSender;

        public MettlerToledoClient(IScaleCommandSender scaleCommandSender,
            IScaleResponseDispatcher responseDispatcher)
        {
            _scaleCommandSender = scaleCommandSender;
            _responseDispatcher = responseDispatcher;
        }

        /// <summary>
        /// Routes by event interface. Registration is tested first, so an event that implements
        /// both interfaces is handled as a registration event. Any other event throws
        /// NotSupportedException.
        /// </summary>
        public void FireAndForgetEvent(IUserEvent userEvent)
        {
            var registrationEvent = userEvent as IRegistrationEvent;
            if (registrationEvent != null)
            {
                HandleRegistrationEvent(registrationEvent);
                return;
            }
            var batchEvent = userEvent as IBatchEvent;
            if (batchEvent != null)
            {
                HandleBatchEvent(batchEvent);
                return;
            }
            throw new NotSupportedException();
        }

        public IUserCommand SendEventAndWaitForCommand(IUserEvent userEvent, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        private void HandleRegistrationEvent(IRegistrationEvent registrationEvent)
        {
            var showRegEvent = registrationEvent as ShowRegistrationCode;
            if (showRegEvent != null)
            {
                _scaleCommandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplayText,
                    showRegEvent.RegistrationCode);
                _scaleCommandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplaySecondaryText,
                    showRegEvent.Label);
                // Removing the handler before adding it keeps exactly one subscription when a code
                // is shown again, so one key press starts only one check.
                _responseDispatcher.KeyPressed -= HandleRegistrationKeyPress;
                _responseDispatcher.KeyPressed += HandleRegistrationKeyPress;
                return;
            }

            var regFailedEvent = registrationEvent as RegistrationFailed;
            if (regFailedEvent != null)
            {
                _scaleCommandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplayText,
                    regFailedEvent.ErrorCode);
                _scaleCommandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplaySecondaryText,
                    regFailedEvent.ErrorMessage);
                // After this, key presses no longer start a registration check until a new code is
                // shown.
                _responseDispatcher.KeyPressed -= HandleRegistrationKeyPress;
                return;
            }

            if (registrationEvent is RegistrationComplete)
            {
                _responseDispatcher.KeyPressed -= HandleRegistrationKeyPress;
                return;
            }

            throw new NotSupportedException();
        }

        private void HandleBatchEvent(IBatchEvent batchEvent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs on whatever thread raises KeyPressed on the dispatcher. Only Continue and Tare act;
        /// other keys are ignored.
        /// </summary>
        private void HandleRegistrationKeyPress(object sender, ScaleKeyPress key)
        {
            switch (key)
            {
                case ScaleKeyPress.Continue:
                case ScaleKeyPress.Tare:
                    _scaleCommandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplayText,
                    "Checking...");
                    // Blocks the raising thread for two seconds so the checking message stays on
                    // the display before the check is requested.
                    Thread.Sleep(2000);
                    RegistrationCommandDispatcher?.Invoke(this, new CheckRegistrationCompletedCommand());
                    break;
            }
        }

        public event EventHandler<IUserCommand> CommandDispatcher;
        public event EventHandler<IRegistrationCommand> RegistrationCommandDispatcher;
        public event EventHandler<IBatchCommand> BatchCommandDispatcher;
        public string ClientSource { get; } = "MettlerToledo";

        public decimal MaxWeight()
        {
            throw new NotSupportedException();
        }
    }
}
