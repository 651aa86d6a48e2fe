/*
 * Brings the scale to a known state at startup. Start sends a reset, blocks until the response
 * dispatcher reports ScaleReset, pauses one second, and then queues a zeroing command and a
 * zero-counter display command. The reset wait polls a flag that the dispatcher's event clears
 * from another thread, and it has no timeout, so Start never returns if no reset response arrives.
 */
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale
{
    public class ScaleStarter : IScaleStarter
    {
        private readonly IScaleCommandSender _commandSender;
        private bool _waitingForScaleReset;

        public ScaleStarter(IScaleResponseDispatcher
                dispatcher,
            IScaleCommandSender
                commandSender)
        {
            _commandSender = commandSender;

            SubscribeToDispatcherEvents(dispatcher);
        }

        public void Start()
        {
            // Raised before the reset is sent, so an answer handled at once cannot be overwritten.
            _waitingForScaleReset = true;
            _commandSender.HandleMettlerCommands(CommandType.ResetScale);
            WaitForScaleReset();
            // Gives the scale a second after its reset answer before the zero commands are sent.
            Thread.Sleep(1000);
            _commandSender.HandleMettlerCommands(CommandType.ZeroSetAdvanced);
            _commandSender.HandleMettlerCommands(CommandType.ShowZeroCounter);
        }

        private void SubscribeToDispatcherEvents(IScaleResponseDispatcher dispatcher)
        {
            dispatcher.ScaleReset += OnScaleReset;
            dispatcher.ScaleZeroed += OnScaleZeroed;
        }

        private void OnScaleReset()
        {
            _waitingForScaleReset = false;
        }

        private void OnScaleZeroed()
        {
        }

        private void WaitForScaleReset()
        {
            while (_waitingForScaleReset == true)
            {
                Thread.Sleep(25);
            }
        }
    }
}
