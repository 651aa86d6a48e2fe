/*
 * Runs the scale's check-in with the web service and reports each outcome to the user interface as
 * events. CheckRegistration subscribes to the facade's registration commands and then blocks in
 * AttemptRegistration, which polls the service up to five times. When a non-empty code comes back
 * it is shown, and the thread then spins until a check-completed command from the interface clears
 * _waitingForRegistrationToFinish. Every check-in stores the returned code in the application
 * cache, and the cache's ScaleRegistrationStatus tracks progress. The command handler runs on
 * whatever thread raises the event, while the blocked thread watches the shared flag.
 */
using System;
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Properties;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale
{
    public class ScaleWebRegistration : IScaleWebRegistration
    {
        /// <summary>
        /// Set by CheckRegistration. The event handlers use it to send results back, so they must
        /// not run before that call.
        /// </summary>
        private IScaleRegistrationFacade _scaleRegistrationFacade;
        private readonly IWebRegistrationAdapter _webRegistrationAdapter;
        /// <summary>
        /// Shared between the thread blocked in WaitForUserCommand and the command handler. It is
        /// true only while a shown code awaits confirmation.
        /// </summary>
        private bool _waitingForRegistrationToFinish;
        private const int MaxRetries = 5;
        private readonly IApplicationCache _applicationCache;
        private readonly Logger.ScaleLogger _logger;

        public ScaleWebRegistration(IWebRegistrationAdapter webRegistrationAdapter,
            IApplicationCache applicationCache,
            Logger.ScaleLogger logger)
        {
            _webRegistrationAdapter = webRegistrationAdapter;
            _applicationCache = applicationCache;
            _logger = logger;
        }

        /// <summary>
        /// Blocks the caller until registration completes, fails, or runs out of retries. The
        /// handler is attached only while AttemptRegistration runs, so commands arriving before or
        /// after it are not seen here.
        /// </summary>
        public void CheckRegistration(IScaleRegistrationFacade interfacesToTakeEventFrom,
            int timeToWaitBetweenRetriesInSeconds = 5)
        {
            _scaleRegistrationFacade = interfacesToTakeEventFrom;
            interfacesToTakeEventFrom.RegistrationCommandDispatcher += OnCommandReceived;
            try
            {
                AttemptRegistration(TimeSpan.FromSeconds(timeToWaitBetweenRetriesInSeconds));
            }
            finally
            {
                interfacesToTakeEventFrom.RegistrationCommandDispatcher -= OnCommandReceived;
            }
        }

        private void AttemptRegistration(TimeSpan timeToWaitBetweenRetries)
        {
            _applicationCache.ScaleRegistrationStatus = ScaleRegistrationStatus.InProgress;
            // Only failed check-ins count as retries. With MaxRetries at 5 and the default 5
            // seconds, five failures cost about 25 seconds of sleep before RegistrationFailed is
            // sent.
            var retries = 0;
            while (retries < MaxRetries)
            {
                if (TryGetRegistrationCode(out var returnedRegistrationCode) == false)
                {
                    Thread.Sleep(timeToWaitBetweenRetries);
                    retries++;
                }
                else
                {
                    // A non-empty code means the scale still has to be registered. An empty or
                    // null body takes the completion branch below.
                    if (!String.IsNullOrEmpty(returnedRegistrationCode))
                    {
                        ShowRegistrationCode showRegistrationCode = new ShowRegistrationCode(returnedRegistrationCode,
                            Resources.RegistrationCode, _applicationCache.SerialNumber);
                        _scaleRegistrationFacade.HandleEvent(showRegistrationCode);
                        // Returns only after a command handler clears the flag, so the retry loop
                        // ends here whatever the final outcome.
                        WaitForUserCommand();
                        return;
                    }
                    else
                    {
                        RegistrationComplete registrationComplete =
                            new RegistrationComplete(_applicationCache.SerialNumber);
                        _scaleRegistrationFacade.HandleEvent(registrationComplete);
                        _applicationCache.ScaleRegistrationStatus = ScaleRegistrationStatus.Registered;
                        return;
                    }
                }
            }

            // Reached only when every one of the MaxRetries attempts failed to check in.
            _applicationCache.ScaleRegistrationStatus = ScaleRegistrationStatus.Failed;
            _scaleRegistrationFacade.HandleEvent(new
                RegistrationFailed(Properties.ErrorCodes.CheckInFailed, Properties.ErrorMessages.CheckInternetConnection,
                    _applicationCache.SerialNumber));
        }

        /// <summary>
        /// Polls every 35 ms and has no timeout, so it waits as long as the flag stays set.
        /// </summary>
        private void WaitForUserCommand(int timeToSleepInMilliseconds = 35)
        {
            _waitingForRegistrationToFinish = true;
            while (_waitingForRegistrationToFinish == true)
            {
                Thread.Sleep(timeToSleepInMilliseconds);
            }
        }

        private void OnCommandReceived(object sender, IRegistrationCommand command)
        {
            // The sender may not be an IUserInterface, in which case the log records a null
            // source.
            var client = sender as IUserInterface;
            _logger.WriteLine(Resources.ProcessingRegistration, client?.ClientSource);

            // Other command types are only logged.
            if (command is CheckRegistrationCompletedCommand)
            {
                HandleCheckRegistrationCompletedCommand(client);
                return;
            }
        }

        private void HandleCheckRegistrationCompletedCommand(IUserInterface client)
        {
            // Ignores confirmations when no code is on display, for example after registration has
            // already ended.
            if (_waitingForRegistrationToFinish == false)
            {
                return;
            }

            var isCheckedIn = TryGetRegistrationCode(out var returnedRegistrationCode);

            // A failed check-in here ends the wait at once, with no retries as in
            // AttemptRegistration.
            if (isCheckedIn == false)
            {
                _logger.WriteLine(Resources.RegistrationFailed, client?.ClientSource);
                RegistrationFailed registrationFailed =
                    new RegistrationFailed(Resources.RegistrationFailedCode,
                        Resources.RegistrationFailedMsg,
                        _applicationCache.SerialNumber);
                _scaleRegistrationFacade.HandleEvent(registrationFailed);
                _applicationCache.ScaleRegistrationStatus = ScaleRegistrationStatus.Failed;
                _waitingForRegistrationToFinish = false;
                return;
            }
            else if (!string.IsNullOrWhiteSpace(returnedRegistrationCode))
            {
                _logger.WriteLine(Resources.RegistrationPending, client?.ClientSource);
                ShowRegistrationCode showRegistrationCode = new ShowRegistrationCode(returnedRegistrationCode,
                    Resources.RegistrationCode, _applicationCache.SerialNumber);
                // The flag stays set so the blocked thread keeps waiting for the next
                // confirmation; the code shown may be a new one.
                _waitingForRegistrationToFinish = true;
                _scaleRegistrationFacade.HandleEvent(showRegistrationCode);
                return;
            }
            else
            {
                // Clearing the flag releases WaitForUserCommand, which lets CheckRegistration
                // return and unsubscribe this handler.
                _waitingForRegistrationToFinish = false;
                _logger.WriteLine(Resources.RegistrationComplete, client?.ClientSource);
                RegistrationComplete completed = new RegistrationComplete(_applicationCache.SerialNumber);
                _scaleRegistrationFacade.HandleEvent(completed);
                _applicationCache.RegistrationCode = returnedRegistrationCode;
                _applicationCache.ScaleRegistrationStatus = ScaleRegistrationStatus.Registered;
            }
        }

        /// <summary>
        /// Returns true whenever the adapter returns, even with a null or empty code, and caches
        /// that code. Only CheckInFailedException becomes false, so any other exception reaches the
        /// caller.
        /// </summary>
        private bool TryGetRegistrationCode(out string registrationCode)
        {
            registrationCode = string.Empty;
            try
            {
                registrationCode = _webRegistrationAdapter.CheckRegistration();
                _applicationCache.RegistrationCode = registrationCode;
                _logger.WriteLine("Registration Code {0}", registrationCode);
                return true;
            }

            catch (CheckInFailedException)
            {
                return false;
            }
        }
    }
}
