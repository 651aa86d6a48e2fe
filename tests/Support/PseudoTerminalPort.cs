using System.Collections.Generic;
using System.IO.Ports;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;

namespace MITEVEX.PaintScale.Tests.Support
{
    /// <summary>The program's serial port, reporting a pseudo-terminal as the one port there is (Linux reports no COM names).</summary>
    public class PseudoTerminalPort : MettlerToledoSerialPort, ISerialPort
    {
        private readonly string _path;
        public PseudoTerminalPort(string path) => _path = path;
        private SerialDataReceivedEventHandler _readers;

        IEnumerable<string> ISerialPort.GetSerialPortNames() => new[] { _path };

        event SerialDataReceivedEventHandler ISerialPort.DataReceived
        {
            add { DataReceived += value; _readers += value; }
            remove { DataReceived -= value; _readers -= value; }
        }

        /// <summary>
        /// Hands no more data to the program's readers. A port whose other end hangs up fails the
        /// read a reader is waiting on, and the program's reader does not catch that.
        /// </summary>
        public void StopReading()
        {
            DataReceived -= _readers;
            _readers = null;
        }
    }
}
