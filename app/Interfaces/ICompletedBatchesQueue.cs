/*
 * Holds completed batches in a list, and adding a batch also starts processing the queue.
 */
using System.Collections.Generic;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface ICompletedBatchesQueue
    {
        List<Batch> Batches { get; }
        void AddBatchToQueueAndProcess(Batch batch);
    }
}
