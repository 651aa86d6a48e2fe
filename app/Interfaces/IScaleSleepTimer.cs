/*
 * Scale sleep timer: BecomeSleepy and StayAwake drive it, and the Sleep and Wakeup events report
 * transitions.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleSleepTimer
    {
        event Action Sleep;

        event Action Wakeup;

        void BecomeSleepy();

        void StayAwake();
    }
}
