/*
 * Dispatch is the entry point for raw serial input from the scale and reports what it reads
 * through typed events. Parameterless events mark states and outcomes such as zeroing, resets,
 * tare results and manual-mode keys. String events carry stable or tare weight readings, and key
 * events carry a ScaleKeyPress for short or long presses.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    /// <summary>
    /// Handler shape matching Dispatch: a sender plus the scale data string.
    /// </summary>
    public delegate void ScaleDataReceivedEventHandler(object sender, string scaleData);

    public interface IScaleResponseDispatcher
    {
        event Action ScaleZeroed;

        event Action ScaleReset;

        event Action TextDisplayed;

        event Action SecondaryTextDisplayed;

        event Action DisplayingWeight;

        event Action ManualModeTarePressed;

        event Action ManualModeEscapePressed;

        event Action CloseEventRaised;

        event Action RebootEventRaised;

        event Action UnstableScaleReceived;

        event Action UnableToTareReceived;

        event Action TareSuccessEvent;

        event EventHandler<string> StableWeightReceived;

        event EventHandler<string> TareWeightReceived;

        event EventHandler<ScaleKeyPress> KeyPressed;

        event EventHandler<ScaleKeyPress> LongKeyPressed;

        void Dispatch(object sender, string serialInput);
    }
}
