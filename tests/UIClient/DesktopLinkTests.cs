/*
 * Drives the link between the station and the desktop UI. Most tests run a whole station by
 * message passing: send a command, then wait for the named event. The others call the command
 * mapper, the pipe device and the device state directly. The station tests share one setup, a
 * two-ingredient batch on a substitute scale, and each begins by taking BatchRequestedComplete
 * before it sends a command.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Mettler;
using MITEVEX.PaintScale.Tests.Support;
using MITEVEX.PaintScale.UIClient;
using MITEVEX.PaintScale.UIClient.CustomUserActions.Commands;
using MITEVEX.PaintScale.UIClient.Device;
using MITEVEX.PaintScale.UIClient.IPC;
using MITEVEX.PaintScale.UserInterface;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NSubstitute;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.UIClient
{
    public class DesktopLinkTests
    {
        /// <summary>
        /// Builds a started station whose substitute scale holds 7500 g and whose every batch has
        /// two ingredients of 40 g and 20 g. The cached device state reports serial B123 and a
        /// Registered scale, which the status test reads back.
        /// </summary>
        private static MixStation Station()
        {
            var scale = Substitute.For<IScaleInterface>();
            scale.MaxWeight().Returns(7500m);
            var station = new MixStation(scale, id => MixStation.BatchJson(id, 40, 20));
            station.Cache.ScaleDeviceState.Returns(new MettlerDeviceState { SerialNumber = "B123" });
            station.Cache.RegistrationCode.Returns("");
            station.Cache.ScaleRegistrationStatus.Returns(ScaleRegistrationStatus.Registered);
            return station.Start();
        }

        [Test]
        public void ScaleStatus_AnswersWithTheStatusAndTheRunningWorkflowEvent()
        {
            using var station = Station();
            station.Next("BatchRequestedComplete");
            station.Send("SelectBatchCommand", new { BatchId = 7 });
            station.Next("BatchMixStartedEvent");

            // Asked while a batch runs, the status answer carries the running event's type and
            // batch id, and both ingredients of that batch.
            station.Send("GetScaleStatusCommand");

            var status = station.Next("CurrentScaleStatus");
            Assert.That((string)status["SerialNumber"], Is.EqualTo("B123"));
            Assert.That((string)status["Status"], Is.EqualTo("Registered"));
            Assert.That((string)status["WorkflowType"], Is.EqualTo("BatchMixStartedEvent"));
            Assert.That((int)status["BatchId"], Is.EqualTo(7));
            Assert.That(((JArray)status["Ingredients"]).Count, Is.EqualTo(2));
        }

        [Test]
        public void Reboot_RaisesTheRebootEventAndAnswersRebootComplete_UnknownMessagesAreDropped()
        {
            using var station = Station();
            station.Next("BatchRequestedComplete");
            var rebooted = 0;
            // Counts raises so the assertion below proves that the reboot command raises the event
            // exactly once.
            station.Dispatcher.RebootEventRaised += () => rebooted++;

            station.Send("BootInternetScaleCommand");
            Assert.That((string)station.Next("CurrentScaleStatus")["Status"], Is.EqualTo("RebootComplete"));
            Assert.That(rebooted, Is.EqualTo(1));

            // Neither an unknown type nor a BatchId that will not parse ends the listener: the
            // valid select after them still starts a batch, and each bad message leaves exactly
            // one log entry.
            station.Send("NoSuchCommand", new { BatchId = 7 });
            station.Send("SelectBatchCommand", new { BatchId = "x" });
            station.Send("SelectBatchCommand", new { BatchId = 7 });
            station.Next("BatchMixStartedEvent");
            station.Logger.Received(1).WriteLine("<<<<< IpcServer Message of Unknown Type Received: {0}", Arg.Is<object[]>(a => a[0].ToString().StartsWith("NoSuchCommand")));
            station.Logger.Received(1).LogError(Arg.Any<FormatException>());
        }

        [Test]
        public void Dispose_EndsTheListener_WhetherItWaitsForAMessageOrForRoomForACommand()
        {
            // With no command queued, the device's listener is blocked waiting for a message; with
            // two queued, it has commands in hand when disposed. The sleep lets the listener reach
            // that point before Dispose is called.
            foreach (var commandsSent in new[] { 0, 2 })
            {
                var fromUi = new BlockingCollection<Message>();
                var server = Substitute.For<IUiNamedPipeServer>();
                server.ServerReader.Returns(fromUi);
                var device = new UiNamedPipeDevice(Substitute.For<ILogger>(), server, new UiDeviceState(Substitute.For<IApplicationCache>()), new CommandMapper(), null);
                for (var i = 0; i < commandsSent; i++)
                    fromUi.Add(new Message { Type = "CheckRegistrationCompletedCommand" });
                Thread.Sleep(200);

                // Running Dispose on another task with a five-second wait turns a Dispose that
                // never returns into a failed assertion instead of a hung run.
                Assert.That(Task.Run(device.Dispose).Wait(5000), Is.True, commandsSent + " commands sent");
            }
        }

        /// <summary>
        /// Parses JSON as the pipe would deliver it and maps it to a command; the Newtonsoft parser
        /// accepts the single-quoted JSON used below.
        /// </summary>
        private static IUserCommand Map(string json) => new CommandMapper().FromMessage(JsonConvert.DeserializeObject<Message>(json));

        [Test]
        public void CommandMapper_MapsEachMessageWithItsPayload()
        {
            // Payload values given as strings, such as '42' and 'false', are converted to the
            // command's int and bool properties. The type name must match exactly, so the
            // lowercase name maps to DoNothingCommand.
            Assert.That(Map("{'type':'SelectBatchCommand','payload':{'BatchId':'42'}}"), Is.InstanceOf<SelectBatchCommand>().With.Property("BatchId").EqualTo(42));
            Assert.That(Map("{'type':'UnderpourCommand','payload':{'BatchId':7,'ShouldRecalculate':true,'ShouldAdvance':'false'}}"),
                Is.InstanceOf<UnderpourCommand>().With.Property("ShouldRecalculate").True.And.Property("ShouldAdvance").False);
            Assert.That(Map("{'type':'OverpourCommand','payload':{'BatchId':7,'ShouldRecalculate':'True'}}"), Is.InstanceOf<OverpourCommand>().With.Property("ShouldRecalculate").True);
            Assert.That(Map("{'type':'AbortBatchCommand','payload':{'BatchId':7,'ShouldAbort':true}}"), Is.InstanceOf<AbortBatchCommand>().With.Property("ShouldAbort").True);
            Assert.That(Map("{'type':'SkipCommand','payload':{'BatchId':7,'ShouldSkip':false}}"), Is.InstanceOf<SkipCommand>().With.Property("ShouldSkip").False);
            Assert.That(Map("{'type':'CloseBatchCommand','payload':{'Aborted':true}}"), Is.InstanceOf<CloseBatchCommand>().With.Property("Aborted").True);
            Assert.That(Map("{'type':'CheckRegistrationCompletedCommand'}"), Is.InstanceOf<CheckRegistrationCompletedCommand>());
            Assert.That(Map("{'type':'GetScaleStatusCommand'}"), Is.InstanceOf<GetScaleStatusCommand>());
            Assert.That(Map("{'type':'selectbatchcommand','payload':{'BatchId':1}}"), Is.InstanceOf<DoNothingCommand>());
        }

        [Test]
        public void CommandMapper_FailsOnBadPayloads()
        {
            // Text of the wrong kind fails with FormatException ('4.5' for an integer id, 'yes'
            // for a bool). A missing payload field, or a missing payload, fails with
            // RuntimeBinderException from a dynamic member lookup.
            Assert.Throws<FormatException>(() => Map("{'type':'TareWeightCommand','payload':{'BatchId':'4.5'}}"));
            Assert.Throws<FormatException>(() => Map("{'type':'SkipCommand','payload':{'BatchId':7,'ShouldSkip':'yes'}}"));
            Assert.Throws<RuntimeBinderException>(() => Map("{'type':'RequestAbortCommand','payload':{}}"));
            Assert.Throws<RuntimeBinderException>(() => Map("{'type':'MixLaterBatchCommand'}"));
        }

        [Test]
        public void DeviceState_KeepsTheCurrentWorkflowEvent()
        {
            // The current workflow event is set only after a batch event has started one, is
            // replaced by later batch updates, and is kept through the three unrelated events
            // below. It is cleared when the batch closes.
            var state = new MettlerDeviceState();
            var pour = new PourIngredientEvent(7, "RO", 1, new List<Ingredient>());

            state.AddOrUpdate(pour);
            Assert.That(state.CurrentWorkflowEvent, Is.Null, "an update with no batch event current is dropped");
            state.AddOrUpdate(new BatchMixStartedEvent(7));
            state.AddOrUpdate(pour);
            Assert.That(state.CurrentWorkflowEvent, Is.SameAs(pour));
            state.AddOrUpdate(new ShowRegistrationCode("1"));
            state.AddOrUpdate(new BatchTooBigEvent());
            state.AddOrUpdate(new RegistrationFailed("E", "M", "S"));
            Assert.That(state.CurrentWorkflowEvent, Is.SameAs(pour), "a registration update, DoNothing and Unknown leave it");
            state.AddOrUpdate(new BatchClosedEvent(7));
            Assert.That(state.CurrentWorkflowEvent, Is.Null);
        }
    }
}
