/*
 * Receives typed events for a batch and raises RecalcCompleted with a recalculation status.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IBatchEventCoordinator
    {
        event Action<RecalculationStatus> RecalcCompleted;

        void HandleEvent(BatchEventType eventType, Batch batch);
    }
}
