using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace MITEVEX.PaintScale.Tests.Support
{
    /// <summary>
    /// A pseudo-terminal pair made by socat: the program opens <see cref="PortName"/>; the scale's
    /// end answers each line the program sends with what <c>answer</c> gives (null: no answer), and
    /// <see cref="Send"/> puts a line of its own on the wire, such as a key press.
    /// </summary>
    public sealed class ScaleOnPseudoTerminal : IDisposable
    {
        private readonly Process _socat;
        private readonly SerialPort _scaleEnd;
        private readonly Func<string, string> _answer;
        private string _pending = "";

        public ScaleOnPseudoTerminal(Func<string, string> answer)
        {
            _answer = answer;
            var name = "/tmp/scale-test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            PortName = name + "-app";
            _socat = StartPair(name);
            _scaleEnd = new SerialPort(name + "-scale", 19200) { NewLine = "\r\n" };
            _scaleEnd.DataReceived += OnData;
            _scaleEnd.Open();
        }

        public string PortName { get; }

        /// <summary>Starts socat with the pair <c>name</c>-app and <c>name</c>-scale and waits until both ends exist.</summary>
        internal static Process StartPair(string name)
        {
            var socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={name}-app pty,raw,echo=0,link={name}-scale") { UseShellExecute = false });
            for (var i = 0; i < 50 && !(File.Exists(name + "-app") && File.Exists(name + "-scale")); i++) Thread.Sleep(100);
            return socat;
        }

        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

        public void Send(string line) => _scaleEnd.WriteLine(line);

        private void OnData(object sender, SerialDataReceivedEventArgs e)
        {
            _pending += _scaleEnd.ReadExisting();
            int end;
            while ((end = _pending.IndexOf('\n')) >= 0)
            {
                var line = _pending.Substring(0, end).Trim('\r', '\n', '\0');
                _pending = _pending.Substring(end + 1);
                if (line.Length == 0) continue;
                Received.Add(line);
                var reply = _answer(line);
                if (reply != null) Send(reply);
            }
        }

        /// <summary>A Mettler bench scale: serial number, model and plain acknowledgements.</summary>
        public static Func<string, string> Mettler(string serialNumber, string model) => line =>
        {
            var id = line.Split(' ')[0];
            switch (id)
            {
                case "I4": case "@": return $"I4 A \"{serialNumber}\"";
                case "I2": return $"I2 A \"{model}\"";
                case "S": return "S S      0.00 g";
                case "TA": return "TA A " + line.Substring(3);
                default: return id + " A";
            }
        };

        public void Dispose()
        {
            try { _scaleEnd.Close(); } catch (IOException) { }
            if (!_socat.HasExited) _socat.Kill();
            _socat.Dispose();
        }
    }
}
