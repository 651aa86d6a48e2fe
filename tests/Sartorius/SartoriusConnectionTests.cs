/*
 * Tests the Sartorius side: SartoriusConnectionOpener with the fake scale and with the real driver
 * when no scale is attached, the text that SartoriusCommands builds, and the way SartoriusDevice
 * logs error replies together with the command that caused them.
 */
using MITEVEX.PaintScale.Common;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Sartorius;
using NSubstitute;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.Sartorius
{
    public class SartoriusConnectionTests
    {
        [Test]
        public void FakeSartorius_GivesItsSerialNumberAndScriptedWeights()
        {
            // Instructions is read as a list of weight changes. The assertions below show each
            // reading adding the next one to the given weight, then leaving it unchanged once the
            // list runs out.
            var options = new RuntimeOptions { UseFakeSartorius = true, Instructions = "10,-3" };
            var opener = new SartoriusConnectionOpener(new SartoriusWrapper(), Substitute.For<ILogger>(), options);

            var result = opener.Open("/dev/ttyUSB7");

            Assert.That(result.ScaleDeviceFound, Is.True);
            Assert.That(result.DeviceState.SerialNumber, Is.EqualTo("9999999999"));
            var client = result.DeviceState.ScaleClient;
            // 50 + 10 gives 60, then 50 + (-3) gives 47, and with the list used up the third
            // reading returns 50 itself.
            Assert.That(client.GetChangeInWeight(50), Is.EqualTo(60m));
            Assert.That(client.GetChangeInWeight(50), Is.EqualTo(47m));
            Assert.That(client.GetChangeInWeight(50), Is.EqualTo(50m));
            result.ScaleDevice.Dispose();
        }

        [Test]
        public void DisplayText_SendsTheTextToShow()
        {
            Assert.That(SartoriusCommands.Build(SartoriusCommandType.DisplayText, "Mix").Command, Is.EqualTo("DS;W;Mix"));
        }

        [Test]
        public void ErrorReply_IsLoggedWithTheCommandThatGotIt()
        {
            var wrapper = Substitute.For<ISartoriusWrapper>();
            wrapper.Write(Arg.Any<int>(), "T;S").Returns("E01");
            var logger = Substitute.For<ILogger>();
            var device = new SartoriusDevice("/dev/ttyUSB7", wrapper, logger);
            // Initialize is started on another task and not awaited, so the Write below runs while
            // it is going.
            System.Threading.Tasks.Task.Run(device.Initialize);

            device.Write(SartoriusCommands.Build(SartoriusCommandType.Tare));

            // The log call must carry the command text as its first format argument and the reply
            // "E01" as its second.
            logger.Received(1).WriteLine(Arg.Any<string>(), Arg.Is<object[]>(args => "T;S".Equals(args[0]) && "E01".Equals(args[1])));
            device.Dispose();
        }

        [Test]
        public void RealDriver_WithNoSartoriusAttached_FindsNone()
        {
            // Default options leave the fake scale off, so the real wrapper looks at the port and
            // finds no scale there.
            var opener = new SartoriusConnectionOpener(new SartoriusWrapper(), Substitute.For<ILogger>(), new RuntimeOptions());

            Assert.That(opener.Open("/dev/ttyUSB7").ScaleDeviceFound, Is.False);
        }
    }
}
