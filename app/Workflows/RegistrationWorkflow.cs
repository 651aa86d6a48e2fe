/*
 * Polls the web registration service and caches and logs each code it returns. A non-empty code is
 * shown on the device and the workflow waits for a reply. An empty code means the scale is
 * registered, so the cache is updated and a completion event is fired. Start initializes the
 * device facade before any event is sent.
 */
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Interfaces.Workflows;
using MITEVEX.PaintScale.Logger;
using MITEVEX.PaintScale.Properties;
using MITEVEX.PaintScale.UserInterface;
using System;
using System.Threading;

namespace MITEVEX.PaintScale.Workflows
{
    public class RegistrationWorkflow : IRegistrationWorkflow
    {
        private readonly IWebRegistrationAdapter _webRegistrationAdapter;
        private readonly IApplicationCache _appCache;
        private readonly ScaleLogger _logger;
        private readonly IWorkflowDevice _facade;
        /// <summary>
        /// Counts only failed checks, which are spaced five seconds apart.
        /// </summary>
        private const int MaxRetries = 5;

        public RegistrationWorkflow(IWebRegistrationAdapter webRegistrationAdapter, IApplicationCache appCache, ScaleLogger logger, IWorkflowDevice facade)
        {
            _webRegistrationAdapter = webRegistrationAdapter;
            _appCache = appCache;
            _logger = logger;
            _facade = facade;
        }

        public void Start(IScaleInterface scaleInterface, CancellationToken token = default(CancellationToken))
        {
            _facade.Initialize(scaleInterface);
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                var currRetry = 0;

                // A successful check that returns a code does not raise currRetry, so polling
                // repeats for as long as codes keep arriving and no cancellation is requested.
                while (currRetry < MaxRetries && !cts.Token.IsCancellationRequested)
                {
                    if (TryGetRegistrationCode(out string registrationCode))
                    {
                        // An empty code from the service is read as registration being finished.
                        if (string.IsNullOrEmpty(registrationCode))
                        {
                            HandleRegistrationComplete(token);
                            return;
                        }
                        var showCode = new ShowRegistrationCode(registrationCode, Resources.RegistrationCode, _appCache.ScaleDeviceState.SerialNumber);
                        // Blocks until a device replies or the token is cancelled; the reply is
                        // ignored and the loop checks again.
                        _facade.SendEventAndWaitForCommand(showCode, token);
                    }
                    else
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(5));
                        currRetry++;
                    }
                }
                // Logged on both exits: after five failed checks or after cancellation.
                _logger.WriteLine("Max no. of retries for registration code or CancellationRequested");
            }
        }

        private void HandleRegistrationComplete(CancellationToken token)
        {
            _appCache.ScaleRegistrationStatus = ScaleRegistrationStatus.Registered;
            var registrationComplete = new RegistrationComplete(_appCache.ScaleDeviceState.SerialNumber);
            _facade.FireAndForgetEvent(registrationComplete);
            _logger.WriteLine("Registration complete for {0}", _appCache.ScaleDeviceState.SerialNumber);
        }

        /// <summary>
        /// Returns false only when CheckRegistration throws CheckInFailedException; any other
        /// exception propagates to Start's caller.
        /// </summary>
        private bool TryGetRegistrationCode(out string registrationCode)
        {
            registrationCode = string.Empty;
            try
            {
                registrationCode = _webRegistrationAdapter.CheckRegistration();
                // Cached even when empty.
                _appCache.RegistrationCode = registrationCode;
                _logger.WriteLine("Registration Code {0}", registrationCode);
            }
            catch (CheckInFailedException)
            {
                return false;
            }

            return true;
        }
    }
}
