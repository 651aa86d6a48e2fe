/*
 * Tests self-updating at four levels: UpdateUtility against real release packages built in a
 * temporary folder, ProgramUpdater with substitutes deciding when to apply and restart, the built
 * program started as if just updated, and the probe that writes the boot config file. Each test
 * gets its own temporary folder from SetUp, and TearDown deletes it with everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Tests.Support;
using MITEVEX.PaintScale.Updater;
using NSubstitute;
using NSubstitute.ExceptionExtensions;
using NUnit.Framework;
using Squirrel;

namespace MITEVEX.PaintScale.Tests.Updater
{
    public class UpdateTests
    {
        private string _folder;

        /// <summary>
        /// A new GUID for each test keeps each test's files apart from those of any earlier test.
        /// </summary>
        [SetUp]
        public void SetUp() => Directory.CreateDirectory(_folder = Path.Combine(Path.GetTempPath(), "update-test-" + Guid.NewGuid().ToString("N")));

        [TearDown]
        public void TearDown() => Directory.Delete(_folder, true);

        /// <summary>An installed root with app-1.0.0 and a release folder offering the given versions.</summary>
        private (string Root, string Releases) Layout(params string[] offered)
        {
            var root = Directory.CreateDirectory(Path.Combine(_folder, "ScaleClient")).FullName;
            // The app-1.0.0 folder is what makes 1.0.0 the installed version for the update
            // manager.
            Directory.CreateDirectory(Path.Combine(root, "app-1.0.0"));
            var releases = Directory.CreateDirectory(Path.Combine(_folder, "releases")).FullName;
            var lines = new System.Collections.Generic.List<string>();
            foreach (var version in offered)
            {
                // Each package is a zip with one DLL entry whose text names the version, so a test
                // can read which version was unpacked.
                var package = $"ScaleClient-{version}-full.nupkg";
                using (var zip = ZipFile.Open(Path.Combine(releases, package), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("MITEVEX.PaintScale.dll").Open()))
                    writer.Write("program " + version);
                // Each RELEASES line gives a fixed hash field, the package name and a size. With
                // no versions offered, the file is written empty.
                lines.Add($"0123456789ABCDEF {package} 1024");
            }
            File.WriteAllLines(Path.Combine(releases, "RELEASES"), lines);
            return (root, releases);
        }

        private static UpdateUtility Utility(string root)
        {
            var factory = Substitute.For<IUpdateManagerFactory>();
            // The factory builds a real UpdateManager with the url and app name it is given, but
            // rooted at the test's folder, so releases are unpacked there.
            factory.Create(Arg.Any<string>(), Arg.Any<string>()).Returns(call => new UpdateManager(call.ArgAt<string>(0), call.ArgAt<string>(1), root));
            return new UpdateUtility(Substitute.For<ILogger>(), factory);
        }

        [Test]
        public async Task UpdateUtility_AppliesOnlyANewerRelease()
        {
            // 1.0.0 is installed, so 0.9.0 is older and passed over, while 1.1.0 is newer and is
            // unpacked into app-1.1.0.
            var (root, releases) = Layout("0.9.0", "1.1.0");

            Assert.That(await Utility(root).ApplyUpdateIfReleaseAvailable(releases, "ScaleClient"), Is.True);
            Assert.That(File.ReadAllText(Path.Combine(root, "app-1.1.0", "MITEVEX.PaintScale.dll")), Is.EqualTo("program 1.1.0"));

            // The older app-1.0.0 folder is kept, so two app folders remain after the second
            // check, which finds nothing newer.
            Assert.That(await Utility(root).ApplyUpdateIfReleaseAvailable(releases, "ScaleClient"), Is.False, "1.1.0 is now the installed version");
            Assert.That(Directory.GetDirectories(root, "app-*"), Has.Length.EqualTo(2));
        }

        /// <summary>
        /// One case offers only the installed version; the other offers nothing and leaves RELEASES
        /// empty.
        /// </summary>
        [TestCase("1.0.0")]
        [TestCase]
        public async Task UpdateUtility_WithNothingNewer_AppliesNothing(params string[] offered)
        {
            var (root, releases) = Layout(offered);

            Assert.That(await Utility(root).ApplyUpdateIfReleaseAvailable(releases, "ScaleClient"), Is.False);
            Assert.That(Directory.GetDirectories(root, "app-*"), Has.Length.EqualTo(1));
        }

        private static (ProgramUpdater, IUpdateUtility, IProgramRestarter, ILogger, IScaleSleepTimer) Updater(string url)
        {
            var cache = Substitute.For<IApplicationCache>();
            cache.AutoUpdateUrl.Returns(url);
            var utility = Substitute.For<IUpdateUtility>();
            var restarter = Substitute.For<IProgramRestarter>();
            var logger = Substitute.For<ILogger>();
            var timer = Substitute.For<IScaleSleepTimer>();
            return (new ProgramUpdater(timer, cache, logger, restarter, utility), utility, restarter, logger, timer);
        }

        [Test]
        public async Task ProgramUpdater_SkipsLocalhost_AndRestartsOnlyAfterAnAppliedRelease()
        {
            // The host check ignores case: LocalHost is skipped before the utility is ever called.
            var (updater, utility, restarter, _, _) = Updater("http://LocalHost/releases");
            await updater.UpdateApp();
            await utility.DidNotReceiveWithAnyArgs().ApplyUpdateIfReleaseAvailable(default, default);

            (updater, utility, restarter, _, _) = Updater("/srv/releases");
            // The same updater is checked twice: a false result must not restart, and then a true
            // result restarts once.
            utility.ApplyUpdateIfReleaseAvailable("/srv/releases", "ScaleClient").Returns(false);
            await updater.UpdateApp();
            restarter.DidNotReceive().Restart();

            utility.ApplyUpdateIfReleaseAvailable("/srv/releases", "ScaleClient").Returns(true);
            await updater.UpdateApp();
            restarter.Received(1).Restart();
        }

        [Test]
        public void ProgramUpdater_ChecksWhenTheScaleSleeps_AndLogsAFailingCheck()
        {
            var (_, utility, restarter, logger, timer) = Updater("/srv/releases");
            var failure = new FileNotFoundException("no RELEASES");
            utility.ApplyUpdateIfReleaseAvailable("/srv/releases", "ScaleClient").ThrowsAsync(failure);

            // Raising the sleep event starts a check. The utility's faulted task is logged once,
            // and no restart follows.
            timer.Sleep += Raise.Event<Action>();

            logger.Received(1).LogError(failure);
            restarter.DidNotReceive().Restart();
        }

        [Test]
        public void UpdatedEvent_RunsItsStepOnce_ThenTheProgramStartsAsUsual()
        {
            // The program's build is found from the test's output folder: that folder's name is
            // the target framework, its parent's name is the configuration, and four levels up is
            // the folder holding app.
            var testFolder = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            var build = Path.Combine(testFolder.Parent.Parent.Parent.Parent.FullName, "app", "bin", testFolder.Parent.Name, testFolder.Name);
            var app = Path.Combine(_folder, "ScaleClient", "app-1.0.0");
            foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
            {
                // The build's own logs folder is not copied, so the log read below holds only this
                // run's lines.
                if (Path.GetRelativePath(build, file).StartsWith("logs")) continue;
                var copy = Path.Combine(app, Path.GetRelativePath(build, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // 0b111_101_101 is mode 0755; the copied program must be executable to be started.
            File.SetUnixFileMode(Path.Combine(app, "MITEVEX.PaintScale"), (UnixFileMode)0b111_101_101);
            var log = Path.Combine(app, "logs", "scale.log");
            string Log() => File.Exists(log) ? File.ReadAllText(log) : "";
            int Count(string text) => Log().Split(text).Length - 1;

            // Starting with the updated argument runs the one-time update step, after which the
            // program should go on booting as usual.
            Process.Start(new ProcessStartInfo(Path.Combine(app, "MITEVEX.PaintScale"), "--squirrel-updated 1.0.0") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Stops waiting once booting is logged, or once the stop step shows twice, which
                // already fails the test. The extra two seconds let a repeated step reach the log
                // before counting.
                SpinWait.SpinUntil(() => Log().Contains("Booting in") || Count("Stopping the other") > 1, 30000);
                Thread.Sleep(2000);
                Assert.That(Count("Stopping the other running Headless Scale Client processes"), Is.EqualTo(1));
                Assert.That(Count("Booting in Single Batch mode"), Is.EqualTo(1));
            }
            finally
            {
                // Kills only processes started from this test's copy, matched by executable path,
                // and leaves any other running copy alone.
                foreach (var program in Process.GetProcessesByName("MITEVEX.PaintScale"))
                    if (program.MainModule?.FileName.StartsWith(app) == true) program.Kill();
            }
        }

        [Test]
        public void MettlerHeadlessVersion_CreatesTheBootConfigFileBesideTheRootOnlyForTheConfiguredVersion()
        {
            // The boot file is expected in the folder that holds the root, not in the root itself.
            var root = Directory.CreateDirectory(Path.Combine(_folder, "ScaleClient")).FullName;
            Directory.CreateDirectory(Path.Combine(root, "app-2.9.0"));
            var bootFile = Path.Combine(_folder, "MettlerHeadless.boot");
            var probe = new MettlerHeadlessVersion(new DirectoryManager(), new FileManager());
            using var settings = new AppSettings().Set("BootConfigFile", "MettlerHeadless.boot");

            // No version, and a version with no app folder of that name, both give false and write
            // no file; app-2.9.0 does not count for 3.0.0.
            settings.Set("MettlerHeadlessReleaseVersion", null);
            Assert.That(probe.Probe(root, Substitute.For<ILogger>()), Is.False, "no version configured");
            settings.Set("MettlerHeadlessReleaseVersion", "3.0.0");
            Assert.That(probe.Probe(root, Substitute.For<ILogger>()), Is.False, "no app folder holds it");
            Assert.That(File.Exists(bootFile), Is.False);

            Directory.CreateDirectory(Path.Combine(root, "app-3.0.0"));
            Assert.That(probe.Probe(root, Substitute.For<ILogger>()), Is.True);
            Assert.That(File.Exists(bootFile), Is.True);
        }
    }
}
