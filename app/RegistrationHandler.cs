/*
 * Unregisters the scale when either the main display or the no-batches handler raises
 * UnRegisterScale, then restarts registration through the application manager. If this fails, it
 * shows a failure message on the scale and returns to the main display.
 */
using System;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.Starter;

namespace MITEVEX.PaintScale
{
    public class RegistrationHandler : IRegistrationHandler
    {
        private readonly IMainDisplayHandler _mainDisplayHandler;
        private readonly IScaleCommandSender _commandSender;
        private readonly IWebRegistrationAdapter _webRegistrationAdapter;
        private readonly IApplicationManager _applicationManager;
        private readonly ILogger _logger;

        public RegistrationHandler(IMainDisplayHandler mainDisplayHandler, IScaleCommandSender commandSender, 
            IWebRegistrationAdapter webRegistrationAdapter, IApplicationManager applicationManager, 
            ILogger logger, INoBatchesAvailableHandler noBatchesAvailableHandler)
        {
            _mainDisplayHandler = mainDisplayHandler;
            _commandSender = commandSender;
            _webRegistrationAdapter = webRegistrationAdapter;
            _applicationManager = applicationManager;
            _logger = logger;
            _mainDisplayHandler.UnRegisterScale += OnUnRegisterMain;
            noBatchesAvailableHandler.UnRegisterScale += OnUnRegisterMain;
        }

        private void OnUnRegisterMain()
        {
            try
            {
                // An exception from this message or from the server removal skips the pause and
                // the restart, and goes to the failure path instead.
                _commandSender.HandleMettlerCommands(CommandType.SendMessageWithZ, Properties.Resources.UnregisterScale);
                _webRegistrationAdapter.RemoveRegistration();
                System.Threading.Thread.Sleep(2000);
                // The task is not awaited, so Start runs on a thread-pool thread and this handler
                // returns without waiting for it.
                StartRegistrationWorkflow();
            }
            catch (Exception e)
            {
                _logger.LogError(e);
                UnregisterFailed();
            }
        }

        private async Task StartRegistrationWorkflow()
        {
            try
            {
                await Task.Run(() => _applicationManager.Start());
            }
            catch (Exception e)
            {
                _logger.LogError(e);
                UnregisterFailed();
            }
        }

        /// <summary>
        /// Because this is async void, the two-second wait runs off the calling thread and the
        /// caller returns at once. The main display restarts only after the wait.
        /// </summary>
        private async void UnregisterFailed()
        {
            _commandSender.HandleMettlerCommands(CommandType.SendMessageWithZ, Properties.Resources.UnregisterFailure);
            await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(2000);
            });
            _mainDisplayHandler.Start();
        }
    }
}
