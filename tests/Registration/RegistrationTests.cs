/*
 * Tests the scale's registration check-in against a local HttpService, along two paths:
 * RegistrationWorkflow, which talks to the desktop through a WorkflowDevice, and the headless
 * ScaleWebRegistration with ScaleRegistrationFacade, which also shows codes and errors on the
 * scale. CheckinAnswering makes the service answer the check-in with a sequence of bodies. In
 * these tests an empty body ends with the cache set to Registered and a RegistrationComplete
 * event. A code body is shown to the user, and the check runs again once the user answers. The
 * substituted cache supplies the MAC address and serial number from which the recorded Api-Token
 * header is made.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Facade;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Logger;
using MITEVEX.PaintScale.Mettler;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.Tests.Support;
using MITEVEX.PaintScale.UserInterface;
using MITEVEX.PaintScale.Workflows;
using NSubstitute;
using NUnit.Framework;
using CommandType = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands.CommandType;

namespace MITEVEX.PaintScale.Tests.Registration
{
    public class RegistrationTests
    {
        /// <summary>
        /// The Api-Token value the service should record: the MAC address and serial number that
        /// SetUp makes the cache return, joined by a hyphen.
        /// </summary>
        private const string Token = "001122334455-B123";
        private IApplicationCache _cache;
        private IDesktopInterface _desktop;

        [SetUp]
        public void SetUp()
        {
            _cache = Substitute.For<IApplicationCache>();
            _cache.MacAddress.Returns("001122334455");
            _cache.SerialNumber.Returns("B123");
            // The device state carries the same serial number as the cache; the registration
            // events are expected to report it.
            _cache.ScaleDeviceState.Returns(new MettlerDeviceState { SerialNumber = "B123" });
            _desktop = Substitute.For<IDesktopInterface>();
        }

        /// <summary>A service whose checkin answers the given codes in turn, the last one from then on.</summary>
        private HttpService CheckinAnswering(params string[] codes)
        {
            // The queue is shared by every request the service answers. It is concurrent because
            // the service answers on its own task.
            var answers = new ConcurrentQueue<string>(codes);
            // An answer is dequeued only while more than one is left, so the last answer stays for
            // all later requests. For ("482913", "") the first check-in gets the code and every
            // later one gets the empty body.
            var service = new HttpService(request =>
                (200, answers.Count > 1 && answers.TryDequeue(out var code) ? code : answers.First()));
            // The cache must point at the service before an adapter is built from it.
            _cache.BaseUrl.Returns(service.BaseUrl);
            return service;
        }

        private WebRegistrationAdapter Adapter() =>
            new WebRegistrationAdapter(_cache, new WebRequestBuilder(), new ApiTokenHeaderBuilder(_cache), Substitute.For<ILogger>());

        [Test]
        public void Workflow_CompletesWhenTheServiceAnswersEmpty()
        {
            using var service = CheckinAnswering("");

            new RegistrationWorkflow(Adapter(), _cache, new ScaleLogger(), new WorkflowDevice(_desktop)).Start(Substitute.For<IScaleInterface>());

            // Take blocks until the service has recorded a request, so the check cannot run before
            // the request has arrived.
            Assert.That(service.Requests.Take(), Is.EqualTo("GET /api/scaleservices/checkin " + Token));
            _cache.Received().ScaleRegistrationStatus = ScaleRegistrationStatus.Registered;
            _desktop.Received(1).FireAndForgetEvent(Arg.Is<RegistrationComplete>(e => e.SerialNumber == "B123"));
        }

        [Test]
        public void Workflow_ShowsTheCodeAndChecksAgainAfterTheDeviceAnswers()
        {
            using var service = CheckinAnswering("482913", "");
            // When the desktop answers the code event with CheckRegistrationCompletedCommand, the
            // workflow checks in again.
            _desktop.SendEventAndWaitForCommand(Arg.Any<ShowRegistrationCode>(), Arg.Any<CancellationToken>())
                .Returns(new CheckRegistrationCompletedCommand());

            new RegistrationWorkflow(Adapter(), _cache, new ScaleLogger(), new WorkflowDevice(_desktop)).Start(Substitute.For<IScaleInterface>());

            _desktop.Received(1).SendEventAndWaitForCommand(
                Arg.Is<ShowRegistrationCode>(e => e.RegistrationCode == "482913" && e.SerialNumber == "B123"), Arg.Any<CancellationToken>());
            // Two check-ins happen: the first gets the code and the second gets the empty answer
            // that completes registration.
            Assert.That(service.Requests.Count, Is.EqualTo(2));
            _desktop.Received(1).FireAndForgetEvent(Arg.Any<RegistrationComplete>());
        }

        /// <summary>
        /// Headless wiring: a substituted sender catches the commands meant for the scale, and a
        /// real dispatcher lets the test feed in scale replies.
        /// </summary>
        private (ScaleWebRegistration, ScaleRegistrationFacade, IScaleCommandSender, MettlerToledoResponseDispatcher) Headless()
        {
            var sender = Substitute.For<IScaleCommandSender>();
            var dispatcher = new MettlerToledoResponseDispatcher(_cache, Substitute.For<ILogger>());
            var facade = new ScaleRegistrationFacade(new MettlerToledoClient(sender, dispatcher), _desktop, new ScaleLogger());
            return (new ScaleWebRegistration(Adapter(), _cache, new ScaleLogger()), facade, sender, dispatcher);
        }

        [Test]
        public void Headless_CompletesWhenTheServiceAnswersEmpty()
        {
            using var service = CheckinAnswering("");
            var (registration, facade, _, _) = Headless();

            registration.CheckRegistration(facade, 0);

            _desktop.Received(1).FireAndForgetEvent(Arg.Any<RegistrationComplete>());
            _cache.Received().ScaleRegistrationStatus = ScaleRegistrationStatus.Registered;
        }

        [Test]
        public void Headless_ShowsTheCodeOnTheScaleUntilTareConfirmsIt()
        {
            using var service = CheckinAnswering("482913", "");
            var (registration, facade, sender, dispatcher) = Headless();

            // The check runs on its own task because it waits for a key press on the scale, which
            // the test only sends later.
            var checking = Task.Run(() => registration.CheckRegistration(facade, 0));
            // Waits up to 5 seconds for the ShowRegistrationCode event on the desktop before
            // checking what went to the scale.
            Assert.That(SpinWait.SpinUntil(() => _desktop.ReceivedCalls().Any(call => call.GetArguments().FirstOrDefault() is ShowRegistrationCode), 5000), Is.True);
            // The same code is also put on the scale's display.
            sender.Received().HandleMettlerCommands(CommandType.DisplayText, "482913");
            // The check must still be waiting here, because no key has been pressed yet.
            Assert.That(checking.IsCompleted, Is.False);

            // Feeds the dispatcher a "K C 7" reply, as if the scale had sent it; the test's name
            // treats this key as the confirming tare.
            dispatcher.Dispatch(null, "K C 7");

            // After the key the second check-in gets the empty answer, and the task has 10 seconds
            // to finish.
            Assert.That(checking.Wait(10000), Is.True);
            _desktop.Received(1).FireAndForgetEvent(Arg.Any<RegistrationComplete>());
            _cache.Received().ScaleRegistrationStatus = ScaleRegistrationStatus.Registered;
        }

        [Test]
        public void Headless_FailsAfterItsRetriesWhenTheServiceCantBeReached()
        {
            // The service is disposed right after its URL is handed to the cache, so every
            // check-in goes to a listener that has been closed.
            using (var service = new HttpService(_ => (200, ""))) _cache.BaseUrl.Returns(service.BaseUrl);
            var (registration, facade, sender, _) = Headless();

            registration.CheckRegistration(facade, 0);

            // Once its retries are used up, the failure is reported with error code "CFE", to the
            // desktop once and on the scale display once.
            _desktop.Received(1).FireAndForgetEvent(Arg.Is<RegistrationFailed>(e => e.ErrorCode == "CFE"));
            sender.Received(1).HandleMettlerCommands(CommandType.DisplayText, "CFE");
            _cache.DidNotReceive().ScaleRegistrationStatus = ScaleRegistrationStatus.Registered;
        }

        [Test]
        public void Adapter_TurnsAFailedRequestIntoCheckInFailed_AndUnregistersWithDelete()
        {
            // DELETE requests get 200 and all other requests get 500, so the check-in fails while
            // unregistering succeeds.
            using var service = new HttpService(request => (request.HttpMethod == "DELETE" ? 200 : 500, ""));
            _cache.BaseUrl.Returns(service.BaseUrl);

            // The 500 answer to the check-in surfaces as a CheckInFailedException.
            Assert.Throws<CheckInFailedException>(() => Adapter().CheckRegistration());
            Adapter().RemoveRegistration();

            // Discards the failed check-in's request so that the next Take returns the DELETE.
            service.Requests.Take();
            Assert.That(service.Requests.Take(), Is.EqualTo("DELETE /api/scaleservices/unregister " + Token));
        }
    }
}
