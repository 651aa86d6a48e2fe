/*
 * Builds a single batch mixing station for end-to-end tests, with an HttpService standing in for
 * the web service and a substituted named pipe standing in for the desktop UI. Tests put UI
 * messages in with Send, start the workflow with Start, take the events written to the UI with
 * Next, and read the batch actuals the station posted from Posted. BatchJson and Actuals build the
 * service's batch answers and read posted results. Dispose stops the workflow and the service.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.UIClient;
using MITEVEX.PaintScale.UIClient.Device;
using MITEVEX.PaintScale.UIClient.IPC;
using MITEVEX.PaintScale.UserInterface;
using MITEVEX.PaintScale.WebAdapters;
using MITEVEX.PaintScale.Workflows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NSubstitute;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.Support
{
    /// <summary>
    /// Single batch mode as the container joins it: Workflows.BatchWorkflow with a WorkflowDevice
    /// initialized with the scale over UiNamedPipeDevice (whose named pipe is a substituted IUiNamedPipeServer), BatchClient
    /// and CompletedBatchesQueue talking to a service on 127.0.0.1, and the given scale.
    /// </summary>
    public sealed class MixStation : IDisposable
    {
        /// <summary>
        /// Cancelled in Dispose to end the Workflow.Start call that Start runs on its task.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly IScaleInterface _scale;
        /// <summary>
        /// Collects every message the UI device writes on the pipe, in order; Next takes from it.
        /// </summary>
        private readonly BlockingCollection<Message> _toUi = new BlockingCollection<Message>();

        public MixStation(IScaleInterface scale, Func<int, string> batchJson, int saveStatus = 200)
        {
            _scale = scale;
            // The service routes by path. getbatch answers with batchJson for the batchId query
            // value. A getlabelforbatch path gets "LABEL " followed by its last path segment.
            // savebatchactuals records the posted body and answers with saveStatus. Every other
            // path gets 404.
            Service = new HttpService(request =>
            {
                var path = request.Url.AbsolutePath;
                if (path.EndsWith("/getbatch")) return (200, batchJson(int.Parse(request.QueryString["batchId"])));
                if (path.Contains("/getlabelforbatch/")) return (200, "LABEL " + path.Split('/').Last());
                if (!path.EndsWith("/savebatchactuals")) return (404, "");
                // The posted body is parsed as JSON and kept in Posted for Actuals and the test's
                // own checks.
                Posted.Add(JObject.Parse(new System.IO.StreamReader(request.InputStream).ReadToEnd()));
                return (saveStatus, "");
            });
            Cache = Substitute.For<IApplicationCache>();
            Cache.BaseUrl.Returns(Service.BaseUrl);
            Cache.SerialNumber.Returns("9999999999");

            var server = Substitute.For<IUiNamedPipeServer>();
            // The pipe server's reader hands out whatever the test puts into FromUi.
            server.ServerReader.Returns(FromUi);
            // Every message written to the pipe lands in _toUi instead of going to a real pipe.
            server.When(s => s.Write(Arg.Any<Message>())).Do(call => _toUi.Add(call.Arg<Message>()));
            // One substituted logger is shared by every part, so tests can check all log calls
            // through Logger.
            var logger = Logger;
            Dispatcher = new MettlerToledoResponseDispatcher(Cache, logger);
            Ui = new UiNamedPipeDevice(logger, server, new UiDeviceState(Cache), new CommandMapper(), Dispatcher);

            var json = new JsonSerializerAdapter();
            var tokenBuilder = new ApiTokenHeaderBuilder(Cache);
            var batchClient = new BatchClient(new DataRetriever(new HttpClient(), logger, Cache, tokenBuilder), json);
            // Failed saves go to FailedActualsLogger with the substituted Files, and labels go to
            // the substituted Printer.
            var recorder = new BatchActualsRecorder(new WebRequestExecutor(Cache, new WebRequestBuilder(), tokenBuilder, logger), json, Printer, logger);
            Queue = new CompletedBatchesQueue(recorder, new FailedActualsLogger(json, Files), new BatchValidator());
            // One device, initialized once with the scale, as RegistrationWorkflow leaves it.
            var device = new WorkflowDevice(Ui);
            device.Initialize(scale);
            Workflow = new PaintScale.Workflows.BatchWorkflow(batchClient, device, logger, Queue);
        }

        public HttpService Service { get; }
        public IApplicationCache Cache { get; }
        public BlockingCollection<Message> FromUi { get; } = new BlockingCollection<Message>();
        public BlockingCollection<JObject> Posted { get; } = new BlockingCollection<JObject>();
        public IPrintWrapper Printer { get; } = Substitute.For<IPrintWrapper>();
        public IFileManager Files { get; } = Substitute.For<IFileManager>();
        public ILogger Logger { get; } = Substitute.For<ILogger>();
        public MettlerToledoResponseDispatcher Dispatcher { get; }
        public UiNamedPipeDevice Ui { get; }
        public CompletedBatchesQueue Queue { get; }
        public PaintScale.Workflows.BatchWorkflow Workflow { get; }
        public Task Running { get; private set; }

        public MixStation Start()
        {
            // The workflow runs on its own task until Dispose cancels it; Running exposes that
            // task.
            Running = Task.Run(() => Workflow.Start(_scale, _stop.Token));
            return this;
        }

        /// <summary>Puts a desktop UI message on the pipe, as the pipe reader deserializes it.</summary>
        public void Send(string type, object payload = null) =>
            FromUi.Add(JsonConvert.DeserializeObject<Message>(JsonConvert.SerializeObject(new { type, payload })));

        /// <summary>The next event written to the desktop UI, which must be of the given type.</summary>
        public JObject Next(string type)
        {
            // Waits up to 20 seconds for the next UI event, then requires its type to be the
            // expected one.
            Assert.That(_toUi.TryTake(out var message, 20000), Is.True, "no event for the desktop UI, expected " + type);
            Assert.That(message.Type, Is.EqualTo(type));
            return JObject.FromObject(message.Payload);
        }

        /// <summary>
        /// Ingredients get SortOrder and names counting from 1: BatchJson(3, 10, 5) gives "Batch
        /// 3", "RO-3", "Ingredient 1" with 10 g and "Ingredient 2" with 5 g.
        /// </summary>
        public static string BatchJson(int id, params decimal[] targets) => JsonConvert.SerializeObject(new
        {
            Id = id,
            DisplayName = "Batch " + id,
            RepairOrderNumber = "RO-" + id,
            Ingredients = targets.Select((target, i) => new { SortOrder = i + 1, DisplayName = "Ingredient " + (i + 1), TargetAmountInGrams = target })
        });

        /// <summary>
        /// Reads each posted ingredient's ActualAmountInGrams in the order the ingredients were
        /// posted.
        /// </summary>
        public static decimal[] Actuals(JObject batch) =>
            batch["Ingredients"].Select(i => (decimal)i["ActualAmountInGrams"]).ToArray();

        public void Dispose()
        {
            // Cancels the workflow first, then completes FromUi so takes from it no longer wait
            // for more messages, and finally closes the service.
            _stop.Cancel();
            FromUi.CompleteAdding();
            Service.Dispose();
        }
    }
}
