/*
 * Sends commands to a live scale on COM3 through MettlerDevice.WriteResponse and checks the reply
 * types and parameters. SetUp gives each test a freshly opened port, and TearDown closes it again.
 * Each test builds its own device around that port, with a command collection bounded to one item.
 * The tests cover a single query, three queries issued at once from separate tasks, and a chain of
 * setpoint, net/gross, unit weight and tare queries.
 */
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading.Tasks;
using NUnit.Framework;
using MITEVEX.PaintScale.Mettler.BackgroundWorker;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.IntegrationTests.Mettler
{
    [TestFixture]
    public class MettlerDeviceTests
    {
        private SerialPort port;

        [SetUp]
        public void SetupThePort()
        {
            port = new SerialPort
            {
                PortName = "COM3",
                BaudRate = 19200,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                ReadTimeout = 500,
                WriteTimeout = 500
            };

            // Open throws if COM3 is absent or already in use, which fails SetUp and so every test
            // in the fixture.
            port.Open();
        }

        [TearDown]
        public void CloseThePort()
        {
            // Unlike the screen tests, an exception from Close here is not caught and is reported
            // against the test.
            port.Close();
        }

        [Test]
        public void WriteResponse_DataInResponses_CallsWriteAndResponseIsReceived()
        {
            var commands = new BlockingCollection<Command>(1);
            var command = new Command(CommandType.OffCommandQuery);
            var responses = new BlockingCollection<Response>();
            var expectedResponses = new[] { ResponseType.Off };

            // The Off reply from the attached unit is expected to carry exactly this one
            // parameter, and NUnit compares the arrays element by element.
            var expectedStatusParams = new[] { "1234567890" };
            var keyPresses = new BlockingCollection<KeyPress>();

            using var worker = new MettlerDevice(commands, responses, keyPresses, port);
            var response = worker.WriteResponse(command, expectedResponses);

            Assert.NotNull(responses);
            Assert.AreEqual(expectedResponses[0], response.Type);
            Assert.AreEqual(expectedStatusParams, response.Params);
        }

        [Test]
        public void WriteResponse_ThreeCommandsSend_CallsWriteAndResponseIsReceived()
        {
            var commands = new BlockingCollection<Command>(1);
            var command1 = new Command(CommandType.OffCommandQuery);
            var command2 = new Command(CommandType.MotionIndicatorQuery);
            var command3 = new Command(CommandType.LightEmittingDisplay, "Hello Scale");

            var responses = new BlockingCollection<Response>();
            var expectedResponses = new[] { ResponseType.Off };
            var expectedStatusParams = new[] { "1234567890" };
            var expectedResponses2 = new[] { ResponseType.MotionIndicator };
            var expectedResponses3 = new[] { ResponseType.LightEmittingDisplay };

            var keyPresses = new BlockingCollection<KeyPress>();

            // The device is disposed at the end of the block, after all three replies are in.
            using (var worker = new MettlerDevice(commands, responses, keyPresses, port))
            {
                MITEVEX.PaintScale.Mettler.ScaleStrings.Response response1 = null;
                MITEVEX.PaintScale.Mettler.ScaleStrings.Response response2 = null;
                MITEVEX.PaintScale.Mettler.ScaleStrings.Response response3 = null;

                // All three WriteResponse calls start together on pool threads against the one
                // device and its one-slot command collection. The order in which they reach the
                // scale is not fixed, so each reply is checked against its own command. GetResult
                // blocks until all three tasks end and rethrows a task's exception.
                Task.WhenAll(new System.Collections.Generic.List<Task>()
                {
                     Task.Run(() => { response1 = worker.WriteResponse(command1, expectedResponses); }),
                     Task.Run(() => { response2 = worker.WriteResponse(command2, expectedResponses2); }),
                     Task.Run(() => { response3 = worker.WriteResponse(command3, expectedResponses3); })
                }).ConfigureAwait(false).GetAwaiter().GetResult();

                Assert.NotNull(responses);
                Assert.AreEqual(expectedResponses[0], response1.Type);
                Assert.AreEqual(expectedStatusParams, response1.Params);
                Assert.AreEqual(ResponseType.Off, response1.Type);
                Assert.AreEqual(ResponseType.MotionIndicator, response2.Type);
                Assert.AreEqual(ResponseType.LightEmittingDisplay, response3.Type);
            }
        }

        [Test]
        public void WriteResponse_SetPointNetGrossUnitWeightAndTareQueries_AreAnswered()
        {
            var commands = new BlockingCollection<Command>(1);
            var responses = new BlockingCollection<Response>();
            var keyPresses = new BlockingCollection<KeyPress>();

            using (var worker = new MettlerDevice(commands, responses, keyPresses, port))
            {
                worker.WriteResponse(new Command(CommandType.MotionIndicatorQuery),
                    new[] { ResponseType.MotionIndicator });

                // Sets the minimum and maximum with parameter 10. Setpoint-out-of-range, wrong
                // syntax and command error are all accepted replies, and the assert below rules
                // out only CommandError.
                var maxAndMinResponse = worker.WriteResponse(new Command(CommandType.MaximumAndMinimum, "10"), new[]
                {
                    ResponseType.MaxAndMinSetPoints, ResponseType.SetPointOutOfRangeOrContinuousTimeOut,
                    ResponseType.WrongSyntax, ResponseType.CommandError
                });

                var netGrossResponse = worker.WriteResponse(new Command(CommandType.NetGrossQuery), new[]
                {
                    ResponseType.NetGross, ResponseType.NetGrossUnstable, ResponseType.CommandError
                });
                // decimal.Parse uses the current culture and throws if the first parameter is
                // missing or not a number. That is the only check made on the net/gross reply. For
                // a reading of 12.5, newMin becomes 22.5.
                var netGross = decimal.Parse(netGrossResponse.Params[0]);
                var newMin = 10 + netGross;

                var unitWeightResponse = worker.WriteResponse(new Command(CommandType.UnitWeightQuery), new[]
                {
                    ResponseType.UnitWeight, ResponseType.ResultOfEvaluationNotAvailable,
                    ResponseType.ResultOfEvaluationNotAvailable, ResponseType.RequestIgnored
                });

                var tareDeviceResponse = worker.WriteResponse(new Command(CommandType.TareDeviceQuery), new[]
                    {ResponseType.TareDevice});

                Assert.NotNull(responses);
                // These asserts pass for any reply type other than CommandError.
                Assert.AreNotEqual(maxAndMinResponse.Type, ResponseType.CommandError);
                Assert.AreNotEqual(tareDeviceResponse.Type, ResponseType.CommandError);
                Assert.AreNotEqual(unitWeightResponse.Type, ResponseType.CommandError);
            }
        }
    }
}
