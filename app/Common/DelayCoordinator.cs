/*
 * Waits for a given time on the calling thread.
 */
using System;
using System.Threading;

namespace MITEVEX.PaintScale.Common
{
    public interface IDelayCoordinator
    {
        void Delay(TimeSpan delay);
    }

    public class DelayCoordinator : IDelayCoordinator
    {
        public void Delay(TimeSpan delay)
        {
            Thread.Sleep(delay);
        }
    }
}
