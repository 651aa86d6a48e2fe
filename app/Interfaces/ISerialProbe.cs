/*
 * Sets scale model and serial number, waiting 20 seconds and retrying 5 times by default. It
 * exposes its serial port and a ScaleConnected event.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface ISerialProbe
    {
        event Action ScaleConnected;

        ISerialPort SerialPort { get; }

        void SetScaleModelAndSerialNumber(int secondsToWait = 20, int numberOfRetries = 5);
    }
}
