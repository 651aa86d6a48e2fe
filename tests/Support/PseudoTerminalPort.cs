using System.Collections.Generic;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;

namespace MITEVEX.PaintScale.Tests.Support
{
    /// <summary>The program's serial port, reporting a pseudo-terminal as the one port there is (Linux reports no COM names).</summary>
    public class PseudoTerminalPort : MettlerToledoSerialPort, ISerialPort
    {
        private readonly string _path;
        public PseudoTerminalPort(string path) => _path = path;
        IEnumerable<string> ISerialPort.GetSerialPortNames() => new[] { _path };
    }
}
