/*
 * Checks MettlerConnectionOpener.Open against real serial ports. A port with no scale must report
 * no device, while COM3 must yield a scale whose model and serial number match the unit attached
 * there. Each test builds its own opener, so no state carries between tests.
 */
using NUnit.Framework;
using MITEVEX.PaintScale.Mettler;

namespace MITEVEX.PaintScale.UnitTests.Mettler
{
    [TestFixture]
    public class MettlerConnectionOpenerTests
    {
        private MettlerConnectionOpener _connectionOpener;

        [Test]
        public void Open_When_PortNotFound_Results_NoKnownDevice()
        {
            _connectionOpener = new MettlerConnectionOpener();

            Assert.That(_connectionOpener.Open("COM1").ScaleDeviceFound, Is.False);
        }

        [Test]
        public void Open_When_PortFound_Results_KnownDevice()
        {
            _connectionOpener = new MettlerConnectionOpener();
            var results = _connectionOpener.Open("COM3");

            Assert.That(results.ScaleDeviceFound, Is.True);
            Assert.That(results.DeviceState.ScaleModel.ToString(), Is.EqualTo("BBA242"));
            Assert.That(results.DeviceState.SerialNumber, Is.EqualTo("B213807317"));
        }
    }
}
