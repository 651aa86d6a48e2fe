/*
 * Posts finished batches through the actuals recorder and keeps failed ones for retry. Each call
 * zeroes negative or null amounts in the new batch and queues it. It then tries every queued batch
 * still under the retry limit. Batches that succeed are dropped. Batches that reach three failures
 * are logged through the failed-actuals logger and then dropped. Retries happen only when another
 * batch is added, not on a timer.
 */
using System.Collections.Generic;
using System.Linq;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Domain.ExtensionMethods;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.WebAdapters;

namespace MITEVEX.PaintScale
{
    public class CompletedBatchesQueue: ICompletedBatchesQueue
    {
        private readonly IBatchActualsRecorder _batchActualsRecorder;
        private readonly IFailedActualsLogger _failedActualsLogger;
        List<InProcessBatch> _inProcessBatches = new List<InProcessBatch>();
        /// <summary>
        /// Example: a batch that fails on its own call and on the next two calls is logged and
        /// removed after the third call.
        /// </summary>
        int RETRY_COUNT = 3;

        /// <summary>
        /// Returns a new list of the batches still waiting, meaning those that have failed fewer
        /// than three times.
        /// </summary>
        public List<Batch> Batches
        {
            get
            {
                return _inProcessBatches.Select(b => b.Batch).ToList();
            }
        } 

        public CompletedBatchesQueue(IBatchActualsRecorder batchActualsRecorder, IFailedActualsLogger failedActualsLogger, IBatchValidator batchValidator )
        {
            _batchActualsRecorder = batchActualsRecorder;
            _failedActualsLogger = failedActualsLogger;
            _inProcessBatches = new List<InProcessBatch>();
        }

        public void AddBatchToQueueAndProcess(Batch batch)
        {
            batch.SetNegativeOrNullIngredientsTo0();
            _inProcessBatches.Add(new InProcessBatch {Batch = batch});
    
            foreach (var inProcessBatch in _inProcessBatches)
            {
                if (inProcessBatch.RetryCounter >= RETRY_COUNT)
                {
                    continue;
                }
                var result = _batchActualsRecorder.Record(inProcessBatch.Batch);
                if (result)
                {
                    inProcessBatch.SuccessfullyRecorded = true;
                }
                else
                {
                    inProcessBatch.RetryCounter ++;
                }
            }

            // Logging runs before removal, so a batch that hit the limit is logged once and then
            // dropped.
            LogBatchesFailingToPost(_inProcessBatches);
            _inProcessBatches.RemoveAll(b => b.RetryCounter >= RETRY_COUNT || b.SuccessfullyRecorded);
        }

        void LogBatchesFailingToPost(List<InProcessBatch> batches)
        {
            foreach (var inProcessBatch in batches)
            {
                if (inProcessBatch.RetryCounter >= RETRY_COUNT)
                {
                    _failedActualsLogger.LogFailedBatch(inProcessBatch.Batch);   
                }
            }
        }

    }
}
