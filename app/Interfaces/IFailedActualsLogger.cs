/*
 * Contract for logging a batch whose actuals failed to post.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IFailedActualsLogger
    {
        void LogFailedBatch(Batch batchFailedToPost);
    }
}
