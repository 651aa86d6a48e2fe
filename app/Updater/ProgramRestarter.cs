/*
 * Shuts down the scale's serial connection and then has Squirrel relaunch the program. Closing
 * always comes first, and a failure while closing is only logged, so the relaunch still happens.
 */
using System;
using MITEVEX.PaintScale.Interfaces;
using Squirrel;

namespace MITEVEX.PaintScale.Updater
{
    public class ProgramRestarter : IProgramRestarter
    {
        private readonly ISerialPort _serialPort;
        private readonly ILogger _logger;
        public ProgramRestarter(ISerialPort serialPort, ILogger logger)
        {
            _logger = logger;
            _serialPort = serialPort;
        }

        public void Restart()
        {
            CloseSerialPort();
            RestartAppUsingUpdateManager();
        }

        /// <summary>
        /// Virtual so a subclass can replace the static Squirrel call.
        /// </summary>
        protected virtual void RestartAppUsingUpdateManager()
        {
            UpdateManager.RestartApp();
        }

        private void CloseSerialPort()
        {
            // A port that is already closed is left alone.
            if (_serialPort.IsOpen)
            {
                try
                {
                    _serialPort.Close();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex);
                }
            }
        }
    }
}
