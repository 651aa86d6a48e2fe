using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace MITEVEX.PaintScale.Tests.Support
{
    /// <summary>
    /// The ScaleSimulator stand-in on the scale's end of a socat pseudo-terminal pair; the program
    /// opens <see cref="PortName"/>. Lines the simulator prints are kept for <see cref="WaitFor"/>.
    /// </summary>
    public sealed class SimulatedScale : IDisposable
    {
        private readonly Process _socat;
        private readonly Process _simulator;
        private readonly BlockingCollection<string> _printed = new BlockingCollection<string>();

        public SimulatedScale(string serialNumber, string model)
        {
            var name = "/tmp/headless-test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            PortName = name + "-app";
            _socat = ScaleOnPseudoTerminal.StartPair(name);

            var testFolder = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            var configuration = testFolder.Parent.Name;
            var root = testFolder.Parent.Parent.Parent.Parent.FullName;
            var simulator = Path.Combine(root, "stubs", "ScaleSimulator", "bin", configuration, testFolder.Name, "ScaleSimulator.dll");
            _simulator = Process.Start(new ProcessStartInfo("dotnet", $"{simulator} {name}-scale {serialNumber} {model}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            _simulator.OutputDataReceived += (_, e) => { if (e.Data != null) _printed.Add(e.Data); };
            _simulator.BeginOutputReadLine();
            WaitFor("display");
        }

        public string PortName { get; }

        /// <summary>Types a line on the simulator's standard input: put, key or longkey.</summary>
        public void Type(string line) => _simulator.StandardInput.WriteLine(line);

        /// <summary>Waits until the simulator prints a line holding the text, and returns that line.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (_printed.TryTake(out var line, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
            {
                if (line.Contains(text)) return line;
            }
            throw new TimeoutException("the simulated scale never printed " + text);
        }

        public void Dispose()
        {
            if (!_simulator.HasExited) _simulator.Kill();
            if (!_socat.HasExited) _socat.Kill();
        }
    }
}
