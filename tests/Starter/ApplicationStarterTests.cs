/*
 * Tests how ApplicationStarter chooses between headless boot and single batch boot, and what
 * single batch does with a found device. BootsHeadless builds a starter from substitutes,
 * optionally writes the boot config file where the starter looks for it, runs Start, and deletes
 * the file afterwards. It reads the mode from which substitute was used: calls on the scale
 * starter mean headless, calls on the device detector mean single batch, and exactly one of the
 * two must have been used. Both modes must start the application manager once.
 */
using System.IO;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Common;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Starter;
using MITEVEX.PaintScale.UserInterface;
using NSubstitute;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.Starter
{
    public class ApplicationStarterTests
    {
        private ISerialProbe _probe;
        private IScaleStarter _scaleStarter;
        private IScaleDeviceDetector _detector;
        private IApplicationManager _manager;
        private IApplicationCache _cache;
        private string _bootConfigFile;

        [SetUp]
        public void SetUp()
        {
            _probe = Substitute.For<ISerialProbe>();
            _scaleStarter = Substitute.For<IScaleStarter>();
            _detector = Substitute.For<IScaleDeviceDetector>();
            // By default the detector returns a result with no device found; only the last test
            // makes it find one.
            _detector.DetectDevice().Returns(new DefaultProbeResult());
            _manager = Substitute.For<IApplicationManager>();
            _cache = Substitute.For<IApplicationCache>();
            // A random file name per test keeps a file left by another test from switching this
            // one to headless.
            _bootConfigFile = "boot-" + TestContext.CurrentContext.Random.GetString(8) + ".config";
            _cache.BootConfigFile.Returns(_bootConfigFile);
        }

        /// <summary>Where the starter looks for the boot config file: three folders above the program.</summary>
        private string BootConfigPath() =>
            Path.Combine(Directory.GetParent(typeof(ApplicationStarter).Assembly.Location).Parent.Parent.FullName, _bootConfigFile);

        private bool BootsHeadless(RuntimeOptions options, bool withBootConfigFile)
        {
            // The file is written empty; only its presence is being tested.
            if (withBootConfigFile) File.WriteAllText(BootConfigPath(), "");
            try
            {
                var updater = Substitute.For<IProgramUpdater>();
                updater.UpdateApp().Returns(Task.CompletedTask);
                new ApplicationStarter(updater, Substitute.For<IProgramRestarter>(), _detector, _manager, _cache, _probe,
                    _scaleStarter, options, Substitute.For<ILogger>(), new FileManager()).Start();
            }
            finally
            {
                // The file is deleted even if Start throws, so it cannot make later tests boot
                // headless.
                File.Delete(BootConfigPath());
            }

            _manager.Received(1).Start(Arg.Any<System.Threading.CancellationToken>());
            // MoveNext returns true only if the scale starter received at least one call.
            var headless = _scaleStarter.ReceivedCalls().GetEnumerator().MoveNext();
            // The detector must have been used exactly when the scale starter was not.
            Assert.That(_detector.ReceivedCalls().GetEnumerator().MoveNext(), Is.Not.EqualTo(headless));
            return headless;
        }

        [Test]
        public void HeadlessOption_BootsHeadless()
        {
            Assert.That(BootsHeadless(new RuntimeOptions { HeadlessMode = true }, false), Is.True);
            _probe.Received(1).SetScaleModelAndSerialNumber(20, 5);
        }

        [Test]
        public void BootConfigFile_BootsHeadless_AndItsAbsenceSingleBatch()
        {
            Assert.That(BootsHeadless(new RuntimeOptions(), true), Is.True);
            // Calling SetUp again gives fresh substitutes and a new file name, because the
            // Received(1) counts would otherwise include the first boot.
            SetUp();
            Assert.That(BootsHeadless(new RuntimeOptions(), false), Is.False);
        }

        [TestCase(true, false)]
        [TestCase(false, true)]
        public void NewMettlerOrFakeSartorius_ForceSingleBatchDespiteTheBootConfigFile(bool newMettler, bool fakeSartorius)
        {
            // Each case sets one of the two options, and either one alone overrides the boot
            // config file.
            Assert.That(BootsHeadless(new RuntimeOptions { NewMettler = newMettler, UseFakeSartorius = fakeSartorius }, true), Is.False);
        }

        [Test]
        public void SingleBatch_PutsTheFoundDeviceIntoTheCacheAndTheManager()
        {
            var state = Substitute.For<DeviceState>();
            state.SerialNumber = "9999999999";
            var device = Substitute.For<IScaleDevice>();
            _detector.DetectDevice().Returns(new DefaultProbeResult { ScaleDeviceFound = true, DeviceState = state, ScaleDevice = device });
            // A real list, so that a device the starter adds to Devices can be seen afterwards.
            _manager.Devices.Returns(new System.Collections.Generic.List<IScaleDevice>());

            // NewMettler forces single batch, the path where the detector's device is used.
            Assert.That(BootsHeadless(new RuntimeOptions { NewMettler = true }, false), Is.False);

            Assert.That(_manager.Devices, Is.EqualTo(new[] { device }));
            _cache.Received().ScaleDeviceState = state;
            _cache.Received().SerialNumber = "9999999999";
        }
    }
}
