/*
 * Starts the workflow for one batch.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IBatchWorkflow
    {
        void StartBatchWorkflow(Batch batch);
    }
}
