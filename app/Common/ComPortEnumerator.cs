/*
 * Lists the serial ports the machine reports.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace MITEVEX.PaintScale.Common
{
    public interface IComPortEnumerator
    {
        IEnumerable<string> GetComPorts();
    }

    public class ComPortEnumerator : IComPortEnumerator
    {
        public IEnumerable<string> GetComPorts()
        {
            // The names, such as COM3, come back in no guaranteed order, and the array is empty
            // when the machine reports no ports.
            return SerialPort.GetPortNames();
        }
    }
}
