/*
 * Drives a scale on COM4 through MettlerDevice to check that text too long for its display
 * scrolls. Setup opens the port, then sends three commands in order and checks each reply: a query
 * that must report the scale off, a display-weight command, and a basic configuration query. The
 * screen test then draws one screen with ScreenDrawer on that same device.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;
using NUnit.Framework;
using MITEVEX.PaintScale.Mettler.BackgroundWorker;
using MITEVEX.PaintScale.Mettler.Screen;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.IntegrationTests.Mettler
{
    [TestFixture]
    public class MettlerScreenTests
    {
        private IMettlerDevice _mettlerDevice;
        private SerialPort _serialPort;

        [SetUp]
        public void Setup()
        {
            _serialPort = new SerialPort
            {
                PortName = "COM4",
                BaudRate = 19200,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                ReadTimeout = 500,
                WriteTimeout = 500
            };

            try
            {
                _serialPort.Open();

                var keyPresses = new BlockingCollection<KeyPress>();

                // The command collection is bounded to one item, so an Add blocks while a command
                // is still held.
                _mettlerDevice = new MettlerDevice(new BlockingCollection<Command>(1), new BlockingCollection<Response>(), keyPresses, _serialPort);

                // Since we just connected, that means we are Off
                var response = _mettlerDevice.WriteResponse(new Command(CommandType.OffCommandQuery), new[] { ResponseType.Off, ResponseType.CommandError }, CancellationToken.None);
                Assert.AreEqual(ResponseType.Off,response.Type);
                // Each call also lists CommandError as an accepted reply type, and the assert
                // after it fails the setup if that is the reply that arrives.
                response = _mettlerDevice.WriteResponse(new Command(CommandType.DisplayWeight), new[] { ResponseType.LightEmittingDisplay, ResponseType.CommandError }, CancellationToken.None);
                Assert.AreEqual(ResponseType.LightEmittingDisplay, response.Type);

                // Get scale configuration values
                response = _mettlerDevice.WriteResponse(new Command(CommandType.BasicConfigurationQuery), new[] { ResponseType.BasicConfiguration, ResponseType.CommandError }, CancellationToken.None);
                Assert.AreEqual(ResponseType.BasicConfiguration, response.Type);
            }
            catch
            {
                // Only a port that did not open is reported with the port message; a failed reply
                // check or device call keeps its own exception. TearDown does not run after a
                // failed SetUp, so the port is closed here.
                if (!_serialPort.IsOpen) Assert.Fail("Could not open Serial Port");
                _serialPort.Close();
                throw;
            }
        }

        [TearDown]
        public void TearDown()
        {
            try
            {
                _serialPort.Close();
            }
            catch
            {
                // Don't care if this fails
            }
        }

        [Test]
        public void DrawScreen_ConnectedMettlerAndLongText_ScrollsScreen()
        {
            // The token is cancelled after 10 seconds. The test has no assert and passes if
            // DrawScreenUntilCommand returns without throwing.
            using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                var mettlerDevice = _mettlerDevice as MettlerDevice;
                var screenDrawer = new ScreenDrawer(mettlerDevice);
                // The text is longer than the display, which is what forces scrolling.
                var scaleScreen = new ScaleScreen(string.Empty, "Place Container really really long", null);
                screenDrawer.DrawScreenUntilCommand(scaleScreen,false, cancellationTokenSource.Token);
            }
        }
    }

    /// <summary>
    /// An IUserCommand with no state or behavior of its own.
    /// </summary>
    public class UnitTestCommand : IUserCommand
    {
        public UnitTestCommand()
        {
        }
    }
}
