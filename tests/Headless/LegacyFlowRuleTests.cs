/*
 * Checks the workflow rules one class at a time, mostly by building the real class with
 * NSubstitute fakes for its collaborators. Scale replies are fed as raw strings straight into a
 * real MettlerToledoResponseDispatcher, as the serial adapter would hand them on, so keys, weights
 * and tares reach the commands by the same events they use in service. Commands and display
 * handlers block on their own tasks, so the tests start them with Task.Run. The tests then poll
 * with SpinWait for the text or call they wait on before sending the next reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Commands;
using MITEVEX.PaintScale.DisplayHandlers;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;
using MITEVEX.PaintScale.Facade;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MenuItemsBuilder;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.Tests.Support;
using MITEVEX.PaintScale.UserInterface;
using MITEVEX.PaintScale.WebAdapters;
using NSubstitute;
using NUnit.Framework;
using CommandType = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands.CommandType;
using ScaleKeyPress = MITEVEX.PaintScale.Interfaces.ScaleKeyPress;

namespace MITEVEX.PaintScale.Tests.Headless
{
    public class LegacyFlowRuleTests
    {
        /// <summary>
        /// Taken together, a 0.5 g deviation either way is NoRecalc, while 2 g over is an Overpour.
        /// A target of 0 with 3 g poured is an Overpour even on a later ingredient. A 5 g underpour
        /// is an Underpour only for the first ingredient (order 1) that is not yet recorded.
        /// </summary>
        [TestCase(100, 102, 1, false, BatchEventType.Overpour)]
        [TestCase(100, 100.5, 1, false, BatchEventType.NoRecalc)]
        [TestCase(0, 3, 2, false, BatchEventType.Overpour)]
        [TestCase(100, 95, 1, false, BatchEventType.Underpour)]
        [TestCase(100, 95, 2, false, BatchEventType.NoRecalc)]
        [TestCase(100, 95, 1, true, BatchEventType.NoRecalc)]
        [TestCase(100, 99.5, 1, false, BatchEventType.NoRecalc)]
        public void RecalcHandler_ToleranceAndFirstIngredientRules(decimal target, decimal poured, int order, bool recorded, BatchEventType expected)
        {
            Assert.That(new RecalcHandler(new IngredientAmountRectifier()).CheckForRecalc(target, poured, order, recorded), Is.EqualTo(expected));
        }

        [Test]
        public void KeyCodes_GiveEachWaitDistinctKeys()
        {
            // Parses a "K C <code>" reply into the key it stands for, as the dispatcher would.
            ScaleKeyPress Key(int code) => ((MettlerToledoKeyPress)MettlerToledoResponse.FromString($"K C {code}")).Key;

            // ScaleKeyPress gives several names to one value, so each wait compares against its
            // own names. For example, code 4 must equal Select, Enter, Yes, ConfirmRecalc, F5 and
            // Continue alike, and code 5 must equal Clear, No, CancelRecalc, Abort and Escape.
            Assert.That(new[] { Key(2), Key(1), Key(4) }, Is.EqualTo(new[] { ScaleKeyPress.UpArrow, ScaleKeyPress.DownArrow, ScaleKeyPress.Select }));
            Assert.That(new[] { Key(1), Key(2), Key(4), Key(5) }, Is.EqualTo(new[] { ScaleKeyPress.Next, ScaleKeyPress.Previous, ScaleKeyPress.Enter, ScaleKeyPress.Clear }));
            Assert.That(new[] { Key(4), Key(5) }, Is.EqualTo(new[] { ScaleKeyPress.Yes, ScaleKeyPress.No }));
            Assert.That(new[] { Key(4), Key(5) }, Is.EqualTo(new[] { ScaleKeyPress.ConfirmRecalc, ScaleKeyPress.CancelRecalc }));
            Assert.That(new[] { Key(4), Key(7), Key(5) }, Is.EqualTo(new[] { ScaleKeyPress.F5, ScaleKeyPress.Tare, ScaleKeyPress.Abort }));
            Assert.That(new[] { Key(4), Key(3) }, Is.EqualTo(new[] { ScaleKeyPress.Select, ScaleKeyPress.MainDisplayMenu }));
            Assert.That(new[] { Key(5), Key(3), Key(4) }, Is.EqualTo(new[] { ScaleKeyPress.Escape, ScaleKeyPress.Print, ScaleKeyPress.Continue }));
        }

        /// <summary>
        /// A real dispatcher over substitutes, returned with them so a test can set ManualMode on
        /// the cache or count errors on the logger.
        /// </summary>
        private static (MettlerToledoResponseDispatcher, IApplicationCache, ILogger) Dispatcher()
        {
            var cache = Substitute.For<IApplicationCache>();
            var logger = Substitute.For<ILogger>();
            return (new MettlerToledoResponseDispatcher(cache, logger), cache, logger);
        }

        [Test]
        public void Dispatcher_InManualModeOnlyEscapeAndTareReleasesGetThrough()
        {
            var (dispatcher, cache, _) = Dispatcher();
            cache.ManualMode.Returns(true);
            var heard = new List<string>();
            dispatcher.ManualModeEscapePressed += () => heard.Add("escape");
            dispatcher.ManualModeTarePressed += () => heard.Add("tare");
            dispatcher.KeyPressed += (_, key) => heard.Add("key " + key);
            dispatcher.StableWeightReceived += (_, weight) => heard.Add("weight " + weight);

            // Of these six replies only two reach any handler, escape and then tare. The stable
            // weight and the other keys raise nothing, and Z I, which throws outside manual mode,
            // passes here without an exception.
            foreach (var reply in new[] { "S S 12.00 g", "K R 5", "K C 4", "K C 5", "Z I", "K C 8" }) dispatcher.Dispatch(null, reply);

            Assert.That(heard, Is.EqualTo(new[] { "escape", "tare" }));
        }

        [Test]
        public void Dispatcher_RejectedCommandsThrowAndAreLogged_OthersBecomeEvents()
        {
            var (dispatcher, _, logger) = Dispatcher();
            // Each of these five replies throws ScaleResponseException, and each is logged once
            // before it throws, giving exactly five LogError calls.
            foreach (var reply in new[] { "Z I", "D I", "K L", "T I", "TA L" })
            {
                Assert.Throws<ScaleResponseException>(() => dispatcher.Dispatch(null, reply), reply);
            }
            logger.Received(5).LogError(Arg.Any<Exception>());

            string tare = null;
            var unstable = 0;
            dispatcher.TareWeightReceived += (_, weight) => tare = weight;
            dispatcher.UnstableScaleReceived += () => unstable++;
            dispatcher.Dispatch(null, "T S 300.50 g");
            dispatcher.Dispatch(null, "S D 12.00 g");
            dispatcher.Dispatch(null, "S +");
            // The tare arrives as a string with the trailing zero gone, so "300.50 g" becomes
            // "300.5". Both the dynamic "S D" reading and "S +" count as an unstable scale.
            Assert.That(tare, Is.EqualTo("300.5"));
            Assert.That(unstable, Is.EqualTo(2));
        }

        /// <summary>
        /// "Panda 6kg" maps to Panda with a 12-character secondary display, and BBA242 maps to
        /// IND320 with 25. An unrecognised model such as XS204 sets no display length and does not
        /// raise ScaleConnected.
        /// </summary>
        [TestCase("Panda 6kg", ScaleModel.Panda, 12, true)]
        [TestCase("BBA242", ScaleModel.IND320, 25, true)]
        [TestCase("XS204", ScaleModel.Unknown, 0, false)]
        public void SerialProbe_ModelRules(string model, ScaleModel expected, int displayLength, bool connected)
        {
            // A scale simulated on a pseudo-terminal that answers with this serial number and
            // model, so the probe talks to it over a real port.
            using var scale = new Support.ScaleOnPseudoTerminal(Support.ScaleOnPseudoTerminal.Mettler("B123456789", model));
            var cache = Substitute.For<IApplicationCache>();
            cache.SerialNumber.Returns(call => "B123456789");
            cache.ComPort.Returns(scale.PortName);
            var probe = new MettlerToledoSerialProbe(new Support.PseudoTerminalPort(scale.PortName), cache, Substitute.For<ILogger>());
            var raised = false;
            probe.ScaleConnected += () => raised = true;

            probe.SetScaleModelAndSerialNumber(0, 1);

            cache.Received().SerialNumber = "B123456789";
            cache.Received().ScaleModel = expected;
            if (displayLength > 0) cache.Received().MaxSecondaryDisplayLength = displayLength;
            else cache.DidNotReceiveWithAnyArgs().MaxSecondaryDisplayLength = default;
            cache.ScaleModel.Returns(expected);
            Assert.That(raised, Is.EqualTo(connected));
            // The port is closed so the simulated scale can be disposed of at the end of the using
            // block.
            probe.SerialPort.Close();
        }

        [Test]
        public void CommandPayload_WalksPastExcludedIngredients()
        {
            // Four ingredients, I1 to I4, with nothing else set on them.
            var ingredients = Enumerable.Range(1, 4).Select(i => new Ingredient { DisplayName = "I" + i }).ToList();
            var payload = new CommandPayload(new Batch { Ingredients = ingredients });

            Assert.That(payload.GetNextIngredient(), Is.SameAs(ingredients[0]));
            Assert.That(payload.GetNextIngredient(), Is.SameAs(ingredients[1]));
            // After I1 and I2 have been handed out, the reset restarts the walk and passes over I1
            // and I3. The walk then gives I2, then I4, then null once the list is used up.
            payload.ResetForRecalc(ingredients[0], ingredients[2]);
            Assert.That(payload.GetNextIngredient(), Is.SameAs(ingredients[1]));
            Assert.That(payload.GetNextIngredient(), Is.SameAs(ingredients[3]));
            Assert.That(payload.GetNextIngredient(), Is.Null);
        }

        [Test]
        public void BatchParser_AnEmptyBatchesArrayGivesNoBatchAndNoIngredients()
        {
            var parser = new BatchParser("{\"Batches\":[]}");

            // An empty Batches array leaves Batch null but Ingredients an empty list, not null.
            Assert.That(parser.Batch, Is.Null);
            Assert.That(parser.Ingredients, Is.Empty);
        }

        [Test]
        public void BatchRetriever_SendsTheFilterWhole()
        {
            string asked = null;
            using var service = new HttpService(request => { asked = request.QueryString["customerinfo"]; return (200, "{\"Batches\":[]}"); });
            var cache = Substitute.For<IApplicationCache>();
            cache.BaseUrl.Returns(service.BaseUrl);
            // The real DataRetriever and token builder are used against a local service, so the
            // query string is built as in service.
            var retriever = new BatchRetriever(new DataRetriever(new HttpClient(), Substitute.For<ILogger>(), cache, new ApiTokenHeaderBuilder(cache)));

            retriever.GetBatchesForCustomerInfo("Smith & Sons #2");

            // The value must arrive as one decoded parameter. The & and # in it only survive if
            // the retriever encodes them, since otherwise they would end the parameter or start a
            // fragment.
            Assert.That(asked, Is.EqualTo("Smith & Sons #2"));
        }

        [Test]
        public void SerialAdapter_AFailedWriteDoesNotHoldBackTheNextCommand()
        {
            var probe = Substitute.For<ISerialProbe>();
            var port = Substitute.For<ISerialPort>();
            probe.SerialPort.Returns(port);
            // The first write fails as a closed port would.
            port.When(p => p.WriteLine("I4")).Do(_ => throw new InvalidOperationException("The port is closed."));
            var adapter = new ScaleSerialAdapter(Substitute.For<IScaleResponseDispatcher>(), probe, Substitute.For<IApplicationCache>(), Substitute.For<ILogger>());
            // The adapter is told the scale is connected before anything is sent.
            probe.ScaleConnected += Raise.Event<Action>();

            adapter.Send("I4");
            adapter.Send("I2");

            // The writes happen away from the calling thread, so the test polls until I2 has
            // reached the port despite the exception thrown for I4.
            Assert.That(SpinWait.SpinUntil(() => port.ReceivedCalls().Any(c => "I2".Equals(c.GetArguments().FirstOrDefault())), 3000), Is.True);
        }

        [Test]
        public void Adapter_HandsControlBackToTheScreenTheSelectionCameFrom()
        {
            var main = Substitute.For<IMainDisplayHandler>();
            var noBatches = Substitute.For<INoBatchesAvailableHandler>();
            var adapter = new BatchWorkflowAdapter(main, noBatches);

            // The no-batches screen claims this selection, so the end of batch 5 is handed back to
            // it as complete, and the main display is not signalled.
            noBatches.ActLikeBatchIsSelected().Returns(true);
            adapter.HandleEvent(new BatchMixStartedEvent(5));
            adapter.HandleEvent(new BatchNotFoundEvent(5));
            noBatches.Received(1).ActLikeBatchIsComplete();
            main.DidNotReceive().SignalCommandFinishedProcessing();

            noBatches.ActLikeBatchIsSelected().Returns(false);
            // This time the batch comes from the main display, so the close of batch 6 signals the
            // main display instead, and the no-batches screen still counts only its earlier call.
            main.BatchSelected += Raise.Event<EventHandler<Batch>>(main, new Batch { Id = 6 });
            adapter.HandleEvent(new BatchMixStartedEvent(6));
            adapter.HandleEvent(new BatchClosedEvent(6));
            main.Received(1).SignalCommandFinishedProcessing();
            noBatches.Received(1).ActLikeBatchIsComplete();
        }

        [Test]
        public void Facade_AnAdapterStartedAgainAfterReregistration_GivesOneCommandASelection()
        {
            var main = Substitute.For<IMainDisplayHandler>();
            var adapter = new BatchWorkflowAdapter(main, Substitute.For<INoBatchesAvailableHandler>());
            var facade = new BatchWorkflowFacade(Substitute.For<ILogger>(), Substitute.For<IDesktopInterface>(), Substitute.For<IApplicationCache>());
            var commands = new List<IBatchCommand>();
            facade.BatchCommandDispatcher += (_, command) => commands.Add(command);

            // Starting selection twice on one facade, as happens after re-registration, must not
            // subscribe twice. Otherwise a single selection would dispatch two commands.
            adapter.StartBatchSelection(facade);
            adapter.StartBatchSelection(facade);
            main.BatchSelected += Raise.Event<EventHandler<Batch>>(main, new Batch { Id = 201 });

            Assert.That(commands.Count, Is.EqualTo(1));
        }

        /// <summary>
        /// Counts the key presses that still reach the command's container-placed handler.
        /// </summary>
        private class ListeningPlaceContainerCommand : PlaceContainerCommand
        {
            public int KeysHeard;

            public ListeningPlaceContainerCommand(IScaleCommandSender sender, IScaleResponseDispatcher dispatcher, ILogger logger) : base(sender, dispatcher, logger) { }

            protected override void OnContainerPlacedKeyPress(object sender, ScaleKeyPress key)
            {
                KeysHeard++;
                base.OnContainerPlacedKeyPress(sender, key);
            }
        }

        [Test]
        public void PlaceContainer_TakesTheTare_ThenLetsGoOfTheKeys()
        {
            var (dispatcher, _, logger) = Dispatcher();
            var sender = Substitute.For<IScaleCommandSender>();
            // The tare request is answered on another task, as a reply would come back from the
            // serial reader rather than from inside the send call.
            sender.When(s => s.HandleMettlerCommands(CommandType.RequestTareWeight, Arg.Any<string>()))
                .Do(_ => Task.Run(() => dispatcher.Dispatch(null, "T S 300.00 g")));
            var command = new ListeningPlaceContainerCommand(sender, dispatcher, logger);
            var payload = new CommandPayload(new Batch { Ingredients = new List<Ingredient>() });

            var placing = Task.Run(() => command.Execute(payload));
            Assert.That(SpinWait.SpinUntil(() => sender.ReceivedCalls().Any(c => c.GetArguments().Contains("Place container")), 3000), Is.True);
            // Tare, pressed once "Place container" is shown, makes the command request the tare.
            // The 300.00 g reply ends Execute with the tare stored as the payload's cumulative
            // value.
            dispatcher.Dispatch(null, "K C 7");
            Assert.That(placing.Wait(5000), Is.True);
            Assert.That(payload.CumulativeTareValue, Is.EqualTo(300m));

            // A second press after Execute has returned must not reach the handler, which shows
            // that the command unsubscribed from the keys.
            dispatcher.Dispatch(null, "K C 7");
            Assert.That(command.KeysHeard, Is.EqualTo(1));
        }

        /// <summary>A pour step on a scale whose replies come back through the dispatcher, as the serial adapter hands them on.</summary>
        private class PourBench
        {
            public readonly MettlerToledoResponseDispatcher Dispatcher;
            public readonly IScaleCommandSender Sender = Substitute.For<IScaleCommandSender>();
            public readonly List<BatchEventArgs> Events = new List<BatchEventArgs>();
            public readonly Ingredient Ingredient = new Ingredient { DisplayName = "Red", TargetAmountInGrams = 40, SortOrder = 2 };
            public readonly CommandPayload Payload;
            private readonly Queue<string> _weights;

            public PourBench(params string[] weights)
            {
                _weights = new Queue<string>(weights);
                var logger = Substitute.For<ILogger>();
                Dispatcher = new MettlerToledoResponseDispatcher(Substitute.For<IApplicationCache>(), logger);
                // Each stable-weight request takes the next queued reading, so the queue fixes the
                // order of readings and runs out if more are asked for. Replies come back on
                // another task, as the serial adapter would hand them on.
                Sender.When(s => s.HandleMettlerCommands(CommandType.SendStableWeightValue, Arg.Any<string>()))
                    .Do(_ => Task.Run(() => Dispatcher.Dispatch(null, "S S " + _weights.Dequeue() + " g")));
                // A tare preset is answered by echoing the preset value back as accepted, as the
                // scale would.
                Sender.When(s => s.HandleMettlerCommands(CommandType.PresetTareValue, Arg.Any<string>()))
                    .Do(call => Task.Run(() => Dispatcher.Dispatch(null, "TA A " + call.ArgAt<string>(1) + " g")));
                // The weight retriever and the tare setter share one RetryExecutor over the same
                // sender and dispatcher.
                var retry = new RetryExecutor(Sender, Dispatcher);
                Command = new PourIngredientCommand(Sender, Dispatcher, logger, new RecalcHandler(new IngredientAmountRectifier()),
                    new ConfirmationManager(Sender, Dispatcher), new WeightRetriever(Sender, Dispatcher, retry), new TareWeightSetter(Sender, Dispatcher, retry));
                Command.BatchEvent += (_, e) => Events.Add(e);
                // With a 300 g cumulative tare and Red's 40 g target, the tare preset is 340, so a
                // reading of −40 means nothing was poured and −10 means 30 g was poured.
                Payload = new CommandPayload(new Batch { Id = 7, Ingredients = new List<Ingredient> { Ingredient } }) { CumulativeTareValue = 300 };
            }

            public PourIngredientCommand Command { get; }

            public Task Run() => Task.Run(() => Command.Execute(Payload));

            /// <summary>Presses a key once the scale shows the text.</summary>
            public void PressWhenShown(string text, int code)
            {
                // Waits until some call to the sender has carried the text, failing the test after
                // five seconds.
                Assert.That(SpinWait.SpinUntil(() => Sender.ReceivedCalls().Any(c => c.GetArguments().Contains(text)), 5000), Is.True, text);
                // Clearing the recorded calls keeps the next wait from matching a display that was
                // shown earlier.
                Sender.ClearReceivedCalls();
                // The short pause gives the command time to start listening for keys after it
                // shows the text.
                Thread.Sleep(100);
                Dispatcher.Dispatch(null, "K C " + code);
            }
        }

        [Test]
        public void PourIngredient_NothingPoured_AsksToSkip_YesSkipsNoPoursAgain()
        {
            var bench = new PourBench("-40.00", "-10.00");
            var pouring = bench.Run();
            // The −40 reading means nothing was poured, so the command asks whether to skip. Key 5
            // (No) sends it back to pouring, and the −10 reading gives 40 − 10 = 30 g with no
            // event.
            bench.PressWhenShown("Red", 7);
            bench.PressWhenShown(Properties.Resources.ContinueMessage, 5);
            bench.PressWhenShown("Red", 7);
            Assert.That(pouring.Wait(5000), Is.True);
            Assert.That(bench.Ingredient.ActualAmountInGrams, Is.EqualTo(30m));
            Assert.That(bench.Events, Is.Empty);

            bench = new PourBench("-40.00");
            pouring = bench.Run();
            bench.PressWhenShown("Red", 7);
            // This time key 4 (Yes) answers the skip question, which ends the step with a single
            // IngredientSkipped event.
            bench.PressWhenShown(Properties.Resources.ContinueMessage, 4);
            Assert.That(pouring.Wait(5000), Is.True);
            Assert.That(bench.Events.Single().EventType, Is.EqualTo(BatchEventType.IngredientSkipped));
        }

        [Test]
        public void PourIngredient_AbortIsAskedFor_NoCarriesOnYesAborts()
        {
            var bench = new PourBench("0.00", "-2.00");
            var pouring = bench.Run();
            // Key 5 on the pour screen asks whether to abort. The first No carries on pouring, and
            // the Yes on the second ask aborts, giving a single Abort event.
            bench.PressWhenShown("Red", 5);
            bench.PressWhenShown(Properties.Resources.AbortMessage, 5);
            bench.PressWhenShown("Red", 5);
            bench.PressWhenShown(Properties.Resources.AbortMessage, 4);
            Assert.That(pouring.Wait(5000), Is.True);
            Assert.That(bench.Events.Single().EventType, Is.EqualTo(BatchEventType.Abort));
            Assert.That(bench.Ingredient.ActualAmountInGrams, Is.EqualTo(40m));
        }
    
        [Test]
        public void PourIngredient_PresetsAndReadsWeightsWithAPoint_WhateverTheMachinesCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // German formatting writes decimals with a comma, so the test fails if the preset or
            // the reading goes through the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var bench = new PourBench("-1.50");
                bench.Payload.CumulativeTareValue = 300.5m;
                var pouring = bench.Run();
                // The preset must be sent as 300.5 + 40 = "340.5", with a point.
                Assert.That(SpinWait.SpinUntil(() => bench.Sender.ReceivedCalls().Any(c => c.GetArguments().Contains("340.5")), 3000), Is.True, "tare preset 340.5");
                bench.PressWhenShown("Red", 7);
                Assert.That(pouring.Wait(5000), Is.True);
                // The reading −1.50 must parse as −1.5, giving 40 − 1.5 = 38.5 g.
                Assert.That(bench.Ingredient.ActualAmountInGrams, Is.EqualTo(38.5m), "the scale's -1.50 read back");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Test]
        public void MainDisplay_FetchesByTheFilterChosenLast()
        {
            var cache = Substitute.For<IApplicationCache>();
            var retriever = Substitute.For<IBatchRetriever>();
            var display = new MainDisplayHandler(new MettlerToledoResponseDispatcher(cache, Substitute.For<ILogger>()), Substitute.For<IScaleCommandSender>(), retriever,
                Substitute.For<IScaleSleepTimer>(), Substitute.For<IMainMenuItemsBuilder>(), Substitute.For<IManualModeHandler>(), Substitute.For<ILogger>(), cache);

            // Polls for any GetBatchesFor… call whose first argument is the filter, whichever of
            // those methods was used.
            bool Fetched(string filter) => SpinWait.SpinUntil(() => retriever.ReceivedCalls().Any(c => c.GetMethodInfo().Name.StartsWith("GetBatchesFor")
                && filter.Equals(c.GetArguments()[0])), 3000);

            display.StartDisplayForOrderNumber("RO-1");
            Assert.That(Fetched("RO-1"), Is.True);
            // Each Start call replaces the filter set by the one before, so the next lookup uses
            // the filter chosen last.
            display.StartDisplayForCustomerInfo("ACME");
            Assert.That(Fetched("ACME"), Is.True, "customer info after an order number");
            display.StartDisplayForUser("op1");
            Assert.That(Fetched("op1"), Is.True, "a user after customer info");
        }

        [Test]
        public void CustomerInfoMenu_AKeyPressedAsTheFirstEntryShows_IsNotLost()
        {
            var (dispatcher, _, _) = Dispatcher();
            var sender = Substitute.For<IScaleCommandSender>();
            // The key is dispatched from inside the display call, so it arrives before the handler
            // has returned to wait for keys. The test checks that the handler still acts on it.
            sender.When(s => s.HandleMettlerCommands(CommandType.DisplayText, "ACME")).Do(_ => dispatcher.Dispatch(null, "K C 4"));
            var builder = Substitute.For<ICustomerInfoMenuItemsBuilder>();
            var main = Substitute.For<IMainDisplayHandler>();
            // The handler wires itself to the builder's event in its constructor, so the instance
            // is not kept.
            new CustomerInfoDisplayHandler(builder, sender, dispatcher, main);
            var menu = new LinkedList<IMenuItem>(new IMenuItem[] { new CustomerInfoBatchCount { DisplayName = "ACME", CustomerInfo = "ACME" } });

            // The event is raised on its own task because the handler blocks in the menu until a
            // key is chosen.
            var choosing = Task.Run(() => builder.CustomerInfoMenuItemsAvailable += Raise.Event<EventHandler<LinkedList<IMenuItem>>>(builder, menu));

            Assert.That(choosing.Wait(3000), Is.True);
            // Choosing the entry starts the main display for that customer info, and exactly once.
            Assert.That(SpinWait.SpinUntil(() => main.ReceivedCalls().Any(c => c.GetMethodInfo().Name == "StartDisplayForCustomerInfo"), 3000), Is.True);
            main.Received(1).StartDisplayForCustomerInfo("ACME");
        }

        [Test]
        public void MainDisplay_NavigatesTheMenu_SelectsABatch_SleepsAndWakes()
        {
            var cache = Substitute.For<IApplicationCache>();
            cache.SleepTimeout.Returns(TimeSpan.FromMinutes(1));
            var dispatcher = new MettlerToledoResponseDispatcher(cache, Substitute.For<ILogger>());
            var sender = Substitute.For<IScaleCommandSender>();
            var retriever = Substitute.For<IBatchRetriever>();
            var builder = Substitute.For<IMainMenuItemsBuilder>();
            var display = new MainDisplayHandler(dispatcher, sender, retriever, new ScaleSleepTimer(dispatcher, cache), builder,
                Substitute.For<IManualModeHandler>(), Substitute.For<ILogger>(), cache);
            Batch selected = null;
            display.BatchSelected += (_, batch) => selected = batch;
            var first = new Batch { Id = 1, DisplayName = "Batch 1" };
            var second = new Batch { Id = 2, DisplayName = "Batch 2" };
            // The menu opens on the first batch rather than on the leading RefreshBatch, as the
            // first wait below shows.
            var menu = new LinkedList<IMenuItem>(new IMenuItem[] { new RefreshBatch(), new ManualMode(), first, second, new ManualMode(), new RefreshBatch() });
            bool Shown(string text) => SpinWait.SpinUntil(() => sender.ReceivedCalls().Any(c => c.GetArguments().Contains(text)), 3000);
            // The lookup runs on a task of its own after the menu loop has moved on.
            bool Fetched(int times) => SpinWait.SpinUntil(() => retriever.ReceivedCalls().Count(c => c.GetArguments().SequenceEqual(new[] { "" })) == times, 3000);

            var showing = Task.Run(() => builder.MenuItemsAvailable += Raise.Event<EventHandler<LinkedList<IMenuItem>>>(builder, menu));
            Assert.That(Shown("Batch 1"), Is.True);
            // The menu listens to the keys only once it has said it is ready, just after showing the first item.
            Assert.That(SpinWait.SpinUntil(() => cache.ReceivedCalls().Any(c => c.GetArguments().SequenceEqual(new object[] { "mainDisplay", true })), 3000), Is.True);
            // Key 1 moves forward, from Batch 1 to Batch 2 and then to ManualMode. The two presses
            // of key 2 below walk back to Batch 1, and key 4 selects it.
            dispatcher.Dispatch(null, "K C 1");
            Assert.That(Shown("Batch 2"), Is.True);
            dispatcher.Dispatch(null, "K C 1");
            Assert.That(Shown(Properties.Resources.ManualMode), Is.True);
            sender.ClearReceivedCalls();
            dispatcher.Dispatch(null, "K C 2");
            dispatcher.Dispatch(null, "K C 2");
            Assert.That(Shown("Batch 1"), Is.True);
            dispatcher.Dispatch(null, "K C 4");
            Assert.That(SpinWait.SpinUntil(() => selected != null, 3000), Is.True);
            Assert.That(selected, Is.SameAs(first));
            // Signalling that the command finished lets the menu loop end, after which the single
            // empty-filter lookup for the next menu follows.
            display.SignalCommandFinishedProcessing();
            Assert.That(showing.Wait(10000), Is.True);
            Assert.That(Fetched(1), Is.True);
            retriever.Received(1).GetBatchesForUserEvent("");

            sender.ClearReceivedCalls();
            // A short timeout puts the next menu to sleep before any key is pressed.
            cache.SleepTimeout.Returns(TimeSpan.FromMilliseconds(300));
            showing = Task.Run(() => builder.MenuItemsAvailable += Raise.Event<EventHandler<LinkedList<IMenuItem>>>(builder, menu));
            Assert.That(Shown(Properties.Resources.SingleUserSleepingIndicator), Is.True, "asleep after the timeout");
            // The sleep text is shown just before the menu lets go of its keys.
            Thread.Sleep(500);
            dispatcher.Dispatch(null, "K C 4");
            // Key 4 does not wake the sleeping menu, and the key 5 sent next does. Waking leads to
            // a second lookup.
            Assert.That(showing.Wait(1500), Is.False, "only Clear or Print wakes the scale");
            dispatcher.Dispatch(null, "K C 5");
            Assert.That(showing.Wait(10000), Is.True);
            Assert.That(Fetched(2), Is.True);
            retriever.Received(2).GetBatchesForUserEvent("");
        }
    }
}
