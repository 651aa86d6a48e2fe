/*
 * Contract for entering manual mode with a callback for when it exits.
 */
using System;

namespace MITEVEX.PaintScale
{
    public interface IManualModeHandler
    {
        void EnterManualMode(Action onManualModeExit);
    }
}
