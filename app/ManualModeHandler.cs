/*
 * Switches the scale into a free weighing mode. EnterManualMode stores the exit callback and sets
 * the shared ManualMode flag. It then sends reset, net-weight display, stable-weight updates and
 * an exit prompt to the scale, pausing 100 ms after each. Tare and escape events from the
 * dispatcher are wired once, in the constructor. Tare acts only while ManualMode is set. Escape
 * clears the flag and runs the stored callback.
 */
using System;
using System.Reflection.Emit;
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MettlerToledoCommands = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;


namespace MITEVEX.PaintScale
{
    public class ManualModeHandler : IManualModeHandler
    {
        private readonly IApplicationCache _applicationCache;
        private readonly IScaleCommandSender _commandSender;
        private readonly IScaleResponseDispatcher _dispatcher;
        private Action _onManualModeExit;

        public ManualModeHandler(IApplicationCache applicationCache, IScaleCommandSender commandSender,
            IScaleResponseDispatcher dispatcher)
        {
            _applicationCache = applicationCache;
            _commandSender = commandSender;
            _dispatcher = dispatcher;
            _dispatcher.ManualModeTarePressed += TareWeight;
            _dispatcher.ManualModeEscapePressed += ExitManualMode;
        }

        private void ExitManualMode()
        {
            _applicationCache.ManualMode = false;
            // Runs the callback passed to the most recent EnterManualMode call.
            _onManualModeExit();
        }

        private void TareWeight()
        {
            // Tare presses are forwarded only in manual mode and ignored otherwise.
            if (_applicationCache.ManualMode)
                _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.IssueTareCommand);
        }

        public void EnterManualMode(Action onManualModeExit)
        {
            // The check comes before any state change, so a null callback leaves ManualMode and
            // the scale untouched.
            if (onManualModeExit == null)
                throw new ArgumentNullException(nameof(onManualModeExit));

            _onManualModeExit = onManualModeExit;
            _applicationCache.ManualMode = true;
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.ResetScale);
            // Sends the commands 100 ms apart, so the method blocks for about 400 ms in total.
            Thread.Sleep(100);
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.ActualNetWeightDisplay);
            Thread.Sleep(100);
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.StableWeightUpdates);
            Thread.Sleep(100);
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplaySecondaryText,
                Properties.Resources.PressEscToExitManualMode);
            Thread.Sleep(100);
        }
    }
}
