/*
 * Wrapper over a serial port, plus setting up a named COM port and listing port names.
 * DataReceived uses the framework's SerialDataReceivedEventHandler, so handlers receive
 * SerialDataReceivedEventArgs.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface ISerialPort
    {
        event SerialDataReceivedEventHandler DataReceived;

        bool IsOpen { get; }

        string PortName { get; set; }

        void Open();

        void Close();

        string ReadLine();

        void WriteLine(string data);

        void InitializeCOMPort(string portName);

        IEnumerable<string> GetSerialPortNames();
    }
}
