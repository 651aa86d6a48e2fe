/*
 * Drives the Mettler connection code against a scale simulated on a pseudo-terminal. Its responder
 * maps each line the code writes to a reply line, or to null for no reply. The opener tests check
 * model detection and that a refused scale leaves no handle open on the terminal. The other tests
 * build a MettlerDevice, and through Client a MettlerClient, over an opened SerialPort, and check
 * weighing, presetting, closed-port and key-press behaviour. Received yields the lines the code
 * sent, and asserts on it also check their order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MITEVEX.PaintScale.Domain;
using System.Collections.Concurrent;
using System.IO.Ports;
using MITEVEX.PaintScale.Mettler;
using MITEVEX.PaintScale.Mettler.BackgroundWorker;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.Tests.Support;
using MITEVEX.PaintScale.UserInterface;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.Mettler
{
    public class MettlerConnectionTests
    {
        /// <summary>
        /// BBA242 must be read as a Mettler scale and Panda as a Panda one, and the device state
        /// and the client it built must agree on the model.
        /// </summary>
        [TestCase("BBA242", ScaleModel.Mettler)]
        [TestCase("Panda", ScaleModel.Panda)]
        public void Open_FindsAnAnsweringScaleWithItsModel(string model, ScaleModel expected)
        {
            using var scale = new ScaleOnPseudoTerminal(ScaleOnPseudoTerminal.Mettler("B123456789", model));

            var result = new MettlerConnectionOpener().Open(scale.PortName);

            Assert.That(result.ScaleDeviceFound, Is.True);
            Assert.That(result.DeviceState.SerialNumber, Is.EqualTo("B123456789"));
            Assert.That(result.DeviceState.ScaleModel, Is.EqualTo(expected));
            Assert.That(result.DeviceState.ScaleClient.GetScaleModel(), Is.EqualTo(expected));
            // The using disposes only the simulated scale, so the device that Open created is
            // disposed here.
            result.ScaleDevice.Dispose();
        }

        [Test]
        public void Open_RefusesAnUnknownModelAndASilentScale()
        {
            using (var unknown = new ScaleOnPseudoTerminal(ScaleOnPseudoTerminal.Mettler("B1", "XS204")))
            {
                // XS204 is answered through the same Mettler responder, yet it is not an accepted
                // model, so Open reports no device.
                Assert.That(new MettlerConnectionOpener().Open(unknown.PortName).ScaleDeviceFound, Is.False);
            }
            using (var silent = new ScaleOnPseudoTerminal(_ => null))
            {
                Assert.That(new MettlerConnectionOpener().Open(silent.PortName).ScaleDeviceFound, Is.False);
                // Even with no reply, I4, the serial-number query, is the first line the opener
                // sends.
                Assert.That(silent.Received.Take(), Is.EqualTo("I4"));
            }
        }

        [Test]
        public void WriteResponse_HandsOnAnExpectedReply_AndKeepsAnUnexpectedOneBack()
        {
            // Only Z and S are answered, and Z gets Z I, which is not the ZeroAccepted reply that
            // the second call expects.
            using var scale = new ScaleOnPseudoTerminal(line => line == "Z" ? "Z I" : line == "S" ? "S S     12.50 g" : null);
            var port = new SerialPort(scale.PortName, 19200);
            port.Open();
            var device = new MettlerDevice(new BlockingCollection<Command>(1), new BlockingCollection<Response>(),
                new BlockingCollection<KeyPress>(1), port);

            var weight = device.WriteResponse(new Command(CommandType.SendStableWeightValue), new[] { ResponseType.StableWeightValueReceived });
            var zero = device.WriteResponse(new Command(CommandType.ZeroScale), new[] { ResponseType.ZeroAccepted });

            Assert.That(weight.Type, Is.EqualTo(ResponseType.StableWeightValueReceived));
            Assert.That(weight.Params, Is.EqualTo(new[] { "12.50", "g" }));
            Assert.That(zero.Type, Is.EqualTo(ResponseType.Unknown));
            Assert.That(zero.Params, Is.Empty);
            port.Close();
        }

        [Test]
        public void Open_ClosesThePort_WhenTheScaleAnswersWithNoModel()
        {
            // The scale answers I4 or @ with a serial but answers I2 with no model text, so
            // detection fails after the port was opened.
            using var scale = new ScaleOnPseudoTerminal(line => line == "I4" || line == "@" ? "I4 A \"B1\"" : line == "I2" ? "I2 A" : null);
            // ResolveLinkTarget(true) follows the port name to the final terminal path, and the
            // local function counts this process's descriptors under /proc/self/fd that point at
            // it, which ties the test to Linux.
            var terminal = new FileInfo(scale.PortName).ResolveLinkTarget(true).FullName;
            int OpenOnTerminal() => Directory.GetFiles("/proc/self/fd").Count(fd => new FileInfo(fd).LinkTarget == terminal);

            Assert.That(new MettlerConnectionOpener().Open(scale.PortName).ScaleDeviceFound, Is.False);
            Assert.That(OpenOnTerminal(), Is.Zero);
        }

        /// <summary>
        /// The caller owns the returned port and closes it itself.
        /// </summary>
        private static (MettlerClient, MettlerDevice, SerialPort) Client(ScaleOnPseudoTerminal scale)
        {
            var port = new SerialPort(scale.PortName, 19200);
            port.Open();
            var device = new MettlerDevice(new BlockingCollection<Command>(1), new BlockingCollection<Response>(), new BlockingCollection<KeyPress>(1), port);
            return (new MettlerClient(device, ScaleModel.Mettler), device, port);
        }

        [Test]
        public void GetChangeInWeight_AsksAgainWhileTheLoadMoves()
        {
            var asked = 0;
            // asked counts only S commands: the first gets S I, and every later one gets a stable
            // 12.50 g.
            using var scale = new ScaleOnPseudoTerminal(line => line != "S" ? null : ++asked == 1 ? "S I" : "S S     12.50 g");
            var (client, _, port) = Client(scale);

            Assert.That(client.GetChangeInWeight(50), Is.EqualTo(62.5m));
            port.Close();
        }

        [Test]
        public void SetIngredientWeight_PresetsWithAPoint_AndZeroAsZero_WhateverTheMachinesCulture()
        {
            using var scale = new ScaleOnPseudoTerminal(line => line == "Z" ? "Z A" : line.StartsWith("TA ") ? "TA A 0.00 g" : null);
            var (client, _, port) = Client(scale);
            var culture = CultureInfo.CurrentCulture;
            // German culture writes 12.5 as 12,5, so the sent text must not depend on the culture,
            // and finally restores the culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                client.SetIngredientWeight(12.5m);
                client.SetIngredientWeight(0m);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // Each preset zeroes first and then sends TA with the weight and unit, and 0m goes out
            // as plain 0.
            Assert.That(scale.Received.Take(), Is.EqualTo("Z"));
            Assert.That(scale.Received.Take(), Is.EqualTo("TA 12.5 g"));
            Assert.That(scale.Received.Take(), Is.EqualTo("Z"));
            Assert.That(scale.Received.Take(), Is.EqualTo("TA 0 g"));
            port.Close();
        }

        [Test]
        public void WriteResponse_OnAClosedPort_AnswersClosed_CommandAfterCommand()
        {
            using var scale = new ScaleOnPseudoTerminal(_ => null);
            var (_, device, port) = Client(scale);
            port.Close();

            // Both commands go to the same closed port, so the second must still get Closed after
            // the first, and the command name labels a failure.
            foreach (var command in new[] { CommandType.ZeroScale, CommandType.SendStableWeightValue })
            {
                // The token is cancelled after 2000 ms and is passed to each WriteResponse call.
                using var timeout = new CancellationTokenSource(2000);
                Assert.That(device.WriteResponse(new Command(command), new[] { ResponseType.Closed }, timeout.Token).Type, Is.EqualTo(ResponseType.Closed), command.ToString());
            }
        }

        [Test]
        public void PourScreen_TurnsKey1IntoTheScreensTareCommand()
        {
            using var scale = new ScaleOnPseudoTerminal(ScaleOnPseudoTerminal.Mettler("B1", "BBA242"));
            var result = new MettlerConnectionOpener().Open(scale.PortName);
            var client = (IUserInterface)result.DeviceState.ScaleClient;
            var ingredients = new List<Ingredient> { new Ingredient { DisplayName = "Red 100", TargetAmountInGrams = 50 } };
            // Drains the lines sent while opening, so the Takes below see only what the pour
            // screen writes.
            while (scale.Received.TryTake(out _)) { }

            // The wait runs on a pool thread so that the test can play the scale's part meanwhile.
            var waiting = System.Threading.Tasks.Task.Run(() =>
                client.SendEventAndWaitForCommand(new PourIngredientEvent(7, "RO-1", 1, ingredients), CancellationToken.None));
            // The screen sends DW first, then D2 with the ingredient's display name in quotes.
            Assert.That(scale.Received.Take(), Is.EqualTo("DW"));
            Assert.That(scale.Received.Take(), Is.EqualTo("D2 \"Red 100\""));
            // K C 1 reports key 1, which the new parser reads as UpperLeft, and the pour screen
            // must turn it into a tare command.
            scale.Send("K C 1");

            // Wait gives false after 5000 ms with no command, so a hang fails the test instead of
            // blocking it.
            Assert.That(waiting.Wait(5000), Is.True);
            Assert.That(waiting.Result, Is.InstanceOf<TareWeightCommand>());
            // The batch id comes from the event's first argument, 7.
            Assert.That(((TareWeightCommand)waiting.Result).BatchId, Is.EqualTo(7));
            result.ScaleDevice.Dispose();
        }
    }
}
