/*
 * Starts the scale's registration and batch work once startup is done. When the application cache
 * holds a scale device state, both workflows run against that state's scale client, one after the
 * other. Otherwise an older path checks web registration through the facade, waits a second and
 * starts batch selection through the adapter. The Devices list is filled by callers before Start,
 * as the startup code does after it detects a device.
 */
namespace MITEVEX.PaintScale.Starter
{
    using System.Collections.Generic;

    using MITEVEX.PaintScale.Interfaces;
    using MITEVEX.PaintScale.Interfaces.Workflows;
    using IBatchWorkflow = MITEVEX.PaintScale.Interfaces.Workflows.IBatchWorkflow;
    using MITEVEX.PaintScale.Logger;

    public class ApplicationManager : IApplicationManager
    {
        private readonly IApplicationCache _appCache;

        private readonly IBatchWorkflowAdapter _batchWorkFlowAdapter;

        private readonly IBatchWorkflowFacade _batchWorkflowFacade;

        private readonly ScaleLogger _logger;

        private readonly IBatchWorkflow _newBatchWorkflow;

        private readonly IRegistrationWorkflow _registrationWorkflow;

        private readonly IScaleWebRegistration _scaleWebRegistration;

        private readonly IScaleRegistrationFacade _scaleWebRegistrationFacade;

        public ApplicationManager(
            IScaleWebRegistration scaleWebRegistration,
            ScaleLogger logger,
            IScaleRegistrationFacade facade,
            IBatchWorkflowAdapter batchWorkFlowAdapter,
            IBatchWorkflowFacade batchWorkflowFacade,
            IApplicationCache appCache,
            IRegistrationWorkflow registrationWorkflow,
            IBatchWorkflow newBatchWorkflow)
        {
            _scaleWebRegistration = scaleWebRegistration;
            _logger = logger;
            _scaleWebRegistrationFacade = facade;
            _batchWorkFlowAdapter = batchWorkFlowAdapter;
            _batchWorkflowFacade = batchWorkflowFacade;
            _appCache = appCache;
            _registrationWorkflow = registrationWorkflow;
            _newBatchWorkflow = newBatchWorkflow;
            // Starts empty and is handed out as a mutable list; the startup code adds detected
            // devices to it, skipping any already present.
            Devices = new List<IScaleDevice>();
        }

        public List<IScaleDevice> Devices { get; }


        /// <summary>
        /// The cache state chooses the path, so whatever sets ScaleDeviceState must do so before
        /// this call.
        /// </summary>
        public void Start(System.Threading.CancellationToken token = default)
        {
            // if new workflow state is available, then proceed
            if (_appCache.ScaleDeviceState != null)
            {
                // The registration workflow's Start is called before the batch workflow's, and
                // both get the same token.
                System.Console.WriteLine("Registration New Flow");
                _registrationWorkflow.Start(_appCache.ScaleDeviceState.ScaleClient, token);
                _newBatchWorkflow.Start(_appCache.ScaleDeviceState.ScaleClient, token);
                return;
            }

            // ------------------ registering to website
            _scaleWebRegistration.CheckRegistration(_scaleWebRegistrationFacade, 5);

            // ------------------- start batch workflow

            // pause for a second so that the scale screen can be initialised fully.
            System.Threading.Thread.Sleep(1000);

            _logger.WriteLine("Starting batch selection");
            _batchWorkFlowAdapter.StartBatchSelection(_batchWorkflowFacade);
        }
    }
}
