/*
 * Fetches all batches, or those for a user, an order number or customer info, or a single batch by
 * id, each call returning a RetrieveResult. Events report results, retries, unauthorized responses
 * and entities with no batches.
 */
using System;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.WebAdapters
{
    public interface IBatchRetriever
    {
        event EventHandler<BatchDataAvailableEventArgs> GetBatchesResultsAvailable;
        event Action RetryingGetBatches;
        event Action Unauthorized;
        event Action NoBatchesAvailableForEntity;
        /// <summary>
        /// The filter arguments default to empty strings, so callers may leave them out.
        /// </summary>
        RetrieveResult GetBatchesForUser(string user = "");
        RetrieveResult GetBatchesForOrderNumber(string orderNumber = "");
        RetrieveResult GetBatchesForCustomerInfo(string customerInfo = "");
        RetrieveResult GetAllBatches();
        RetrieveResult GetBatch(int batchId);
        [Obsolete]
        void GetAllBatchesEvent();
        [Obsolete]
        void GetBatchesForUserEvent(string user);
        [Obsolete]
        void GetBatchesForOrderNumberEvent(string orderNumber);
        [Obsolete]
        void GetBatchesForCustomerInfoEvent(string customerInfo);
    }
}
