/*
 * Puts the framework SerialPort behind ISerialPort by forwarding each interface member to the
 * inherited member of the same name. It adds port setup and the listing of COM port names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.MettlerToledo
{
    /// <summary>
    /// An empty designer category stops Visual Studio from opening this Component subclass in the
    /// designer.
    /// </summary>
    [DesignerCategory("")]
    public class MettlerToledoSerialPort : SerialPort, ISerialPort
    {
         event SerialDataReceivedEventHandler ISerialPort.DataReceived
        {
            add { DataReceived += value; }
            remove { DataReceived -= value; }
        }

         bool ISerialPort.IsOpen => IsOpen;

        string ISerialPort.PortName
        {
            get => PortName;
            set => PortName = value;
        }

        void ISerialPort.Open()
        {
            Open();
        }

        void ISerialPort.Close()
        {
            Close();
        }

        string ISerialPort.ReadLine()
        {
            return ReadLine();
        }

        void ISerialPort.WriteLine(string data)
        {
            WriteLine(data);
        }

        /// <summary>
        /// Must run before Open. It sets 19200 baud, 8 data bits, no parity, one stop bit and no
        /// handshake. The 500 ms read and write timeouts make ReadLine give up after half a second.
        /// </summary>
        public void InitializeCOMPort(string portName)
        {
            PortName = portName;
            BaudRate = 19200;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            ReadTimeout = 500;
            WriteTimeout = 500;
        }

        public IEnumerable<string> GetSerialPortNames()
        {
            return GetPortNames().Where(x => x.StartsWith("COM"));
        }
    }
}
