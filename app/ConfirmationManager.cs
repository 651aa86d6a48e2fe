/*
 * Asks the operator a yes/no question on the scale's secondary display and blocks the calling
 * thread until Yes or No is pressed, then returns the answer. The KeyPressed subscription lasts
 * for one prompt only. HandleKeyPress sets the flag that the 50 ms polling loop waits on. Other
 * keys are ignored, and there is no timeout.
 */
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale
{
    public class ConfirmationManager:IConfirmationManager
    {
        private readonly IScaleCommandSender _commandSender;
        private readonly IScaleResponseDispatcher _dispatcher;
        private bool _confirmed;
        private Confirm _confirmResult;

        public ConfirmationManager(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher)
        {
            _commandSender = commandSender;
            _dispatcher = dispatcher;
            _confirmResult = Confirm.Unknown;
        }

        public Confirm PromptForConfirm(string message)
        {
            // Resets the answer from any earlier prompt, so this wait does not end at once.
            _confirmed = false;
            _confirmResult = Confirm.Unknown;
            // Subscribes before the message is written, so a key pressed right after the prompt
            // appears is not missed.
            _dispatcher.KeyPressed += HandleKeyPress;
            _commandSender.HandleMettlerCommands(CommandType.DisplaySecondaryText, message);
            WaitForConfirmation();
            _dispatcher.KeyPressed -= HandleKeyPress;
            return _confirmResult;
        }

        void WaitForConfirmation()
        {
            while (!_confirmed)
            {
                Thread.Sleep(50);
            }
        }

        void HandleKeyPress(object sender, ScaleKeyPress press)
        {
            if (press == ScaleKeyPress.Yes || press == ScaleKeyPress.No)
            {
                _confirmResult = press == ScaleKeyPress.Yes ? Confirm.Yes : Confirm.No;
                _confirmed = true;
            }
        }
    }
}
