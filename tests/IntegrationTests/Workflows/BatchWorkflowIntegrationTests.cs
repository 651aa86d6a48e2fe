/*
 * Runs a batch workflow end to end against the live mixing web service, with the scale and the
 * cache faked. Substitutes for the application cache and the token header builder supply the base
 * URL, model, serial number and token. DataRetriever and BatchClient use these to fetch batches
 * over HttpClient. The workflow talks to the operator through a WorkflowDevice built on the
 * named-pipe UI device, and reads weights from a substituted scale interface.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using NSubstitute;
using NUnit.Framework;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Sartorius;
using MITEVEX.PaintScale.UIClient;
using MITEVEX.PaintScale.UIClient.Device;
using MITEVEX.PaintScale.UIClient.IPC;
using MITEVEX.PaintScale.UserInterface;
using MITEVEX.PaintScale.Workflows;

namespace MITEVEX.PaintScale.IntegrationTests.Workflows
{
    [TestFixture]
    public class BatchWorkflowIntegrationTests
    {
        private IApplicationCache _applicationCache;
        private IApiTokenHeaderBuilder _apiTokenHeaderBuilder;
        private readonly string ScaleSerialNumber = "0041407622";
        private readonly string MosaicUrl = "http://dev-www.mixing-portal.example";

        /// <summary>
        /// Built from ScaleSerialNumber so the token sent to the service names the same serial
        /// number that the cache reports.
        /// </summary>
        private string ApiTokenToUse
        {
            get { return "<api-token-prefix>-" + ScaleSerialNumber; }
        }

        [Test]
        public void Start_AgainstTheLiveService_RunsTheBatchWorkflow()
        {
            var dummyScaleDeviceState = Substitute.For<SartoriusDeviceState>();
            dummyScaleDeviceState.SerialNumber = ScaleSerialNumber;

            _applicationCache = Substitute.For<IApplicationCache>();
            _applicationCache.ScaleRegistrationStatus.Returns(ScaleRegistrationStatus.OnLine);
            _apiTokenHeaderBuilder = Substitute.For<IApiTokenHeaderBuilder>();

            _applicationCache.BaseUrl.Returns(MosaicUrl);
            _applicationCache.ScaleModel.Returns(ScaleModel.CS2);
            _applicationCache.SerialNumber.Returns(ScaleSerialNumber);
            _applicationCache.ScaleDeviceState.Returns(dummyScaleDeviceState);
            // Because a function is passed, Build returns a new header pair on every call, always
            // keyed Api-Token.
            _apiTokenHeaderBuilder.Build().Returns(n => new KeyValuePair<string, string>("Api-Token", ApiTokenToUse));

            var uiLocationServer = new UiNamedPipeServer();
            var uiLocationDeviceState = new UiDeviceState(_applicationCache);
            var commandMapper = new CommandMapper();
            var desktopInterface = new UiNamedPipeDevice(Substitute.For<ILogger>(), uiLocationServer, uiLocationDeviceState,
                commandMapper, Substitute.For<IScaleResponseDispatcher>());

            var workflowDevice = new WorkflowDevice(desktopInterface);
            var scaleInterface = Substitute.For<IScaleInterface>();
            // NSubstitute hands back 10, then 249.0, then 200.0 on successive calls with any
            // argument, and 200.0 for every call after that.
            scaleInterface.GetChangeInWeight(Arg.Any<decimal>()).Returns(10m, 249.0m, 200.0m);

            var batchWorkflow = new BatchWorkflow(
                new BatchClient(new DataRetriever(new HttpClient(), Substitute.For<ILogger>(), _applicationCache, _apiTokenHeaderBuilder), new JsonSerializerAdapter()),
                workflowDevice, Substitute.For<ILogger>(), Substitute.For<ICompletedBatchesQueue>());

            // The source cancels its token on its own after 60 minutes, and that token is the only
            // limit given to Start.
            var cts = new CancellationTokenSource(System.TimeSpan.FromMinutes(60));
            batchWorkflow.Start(scaleInterface, cts.Token);
        }
    }
}
