/*
 * Records a batch's actual weights and returns whether recording succeeded.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.WebAdapters
{
    public interface IBatchActualsRecorder
    {
        bool Record(Batch batchActuals);
    }
}
