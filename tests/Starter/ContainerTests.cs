/*
 * Tests the IoC container: the whole configuration must be valid, and a default container with the
 * cache, registration adapter and desktop substituted must start an application manager that sends
 * the registered scale its batch workflow screen exactly once. Screen makes a substituted user
 * interface record each event it is sent and then hold until cancellation.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Ioc;
using MITEVEX.PaintScale.Starter;
using MITEVEX.PaintScale.UserInterface;
using NSubstitute;
using NUnit.Framework;
using StructureMap;

namespace MITEVEX.PaintScale.Tests.Starter
{
    public class ContainerTests
    {
        [Test]
        public void Container_BuildsEveryRegisteredService()
        {
            Assert.DoesNotThrow(() => IoC.Container.AssertConfigurationIsValid());
        }

        /// <summary>A user interface that records each screen it is sent and answers when the wait is cancelled.</summary>
        private static T Screen<T>(T ui, string source, BlockingCollection<IUserEvent> screens) where T : IUserInterface
        {
            ui.ClientSource.Returns(source);
            // Each wait blocks until the token is cancelled, so a workflow stays on its first
            // screen; the DoNothingCommand comes back only after cancellation.
            ui.SendEventAndWaitForCommand(Arg.Any<IUserEvent>(), Arg.Any<CancellationToken>()).Returns(call =>
            {
                screens.Add(call.Arg<IUserEvent>());
                call.Arg<CancellationToken>().WaitHandle.WaitOne();
                return new DoNothingCommand();
            });
            return ui;
        }

        [Test]
        public void ApplicationManager_RegisteredScale_GetsTheBatchWorkflowsFirstScreenOnce()
        {
            var toScale = new BlockingCollection<IUserEvent>();
            var state = Substitute.For<DeviceState>();
            // The substitute implements both IUserInterface and IScaleInterface, so it can be set
            // up as a UI and used as the scale client.
            state.ScaleClient = (IScaleInterface)Screen(Substitute.For<IUserInterface, IScaleInterface>(), "Scale", toScale);
            var cache = Substitute.For<IApplicationCache>();
            cache.ScaleDeviceState.Returns(state);
            var registration = Substitute.For<IWebRegistrationAdapter>();
            // The check-in answers with an empty string, the answer that let registration complete
            // in the registration tests.
            registration.CheckRegistration().Returns(string.Empty);
            // Calls the non-public static DefaultContainer through reflection, so the overrides
            // below go onto the container it returns.
            var container = (IContainer)typeof(IoC).GetMethod("DefaultContainer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            container.Configure(x =>
            {
                x.For<IApplicationCache>().Use(cache);
                x.For<IWebRegistrationAdapter>().Use(registration);
                x.For<IDesktopInterface>().Use(Screen(Substitute.For<IDesktopInterface>(), "Desktop", new BlockingCollection<IUserEvent>()));
            });
            using var stop = new CancellationTokenSource();

            // Start runs on its own task because it keeps running until the token is cancelled.
            var running = Task.Run(() => container.GetInstance<IApplicationManager>().Start(stop.Token));

            Assert.That(toScale.TryTake(out var first, 10000), Is.True, "the batch workflow's screen never reached the scale");
            Assert.That(first, Is.InstanceOf<BatchRequestedComplete>());
            // Allows one more second for a repeated screen, which would mean the batch workflow
            // reached the scale twice.
            Assert.That(toScale.TryTake(out var again, 1000), Is.False, "the scale got " + again + " a second time");
            // Cancelling releases the waits that are blocked in Screen, so the manager can stop.
            stop.Cancel();
        }
    }
}
