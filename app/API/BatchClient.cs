/*
 * Turns batch operations into relative service paths and hands them to the data retriever, which
 * adds the base address and token header and retries failed reads. Most reads come back as raw
 * results. TryGetBatchResult and GetBatches also turn the JSON into domain objects through the
 * serializer adapter, and TryGetBatchResult numbers the batch's ingredients. Writes serialize the
 * batch to JSON and post it.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using System.Linq;

namespace MITEVEX.PaintScale.API
{
    public class BatchClient : IBatchClient
    {
        private readonly IDataRetriever _dataRetriever;
        private readonly IJsonSerializerAdapter _jsonSerializerAdapter;

        public BatchClient(IDataRetriever dataRetriever, IJsonSerializerAdapter jsonSerializerAdapter)
        {
            _dataRetriever = dataRetriever;
            _jsonSerializerAdapter = jsonSerializerAdapter;
        }

        public RetrieveResult GetAllBatches() => _dataRetriever.Retrieve("/api/scaleservices/getbatches");

        public RetrieveResult GetPrintDetails(int batchId) =>
            _dataRetriever.Retrieve($"/api/scaleservices/getlabelforbatch/{batchId}");

        /// <summary>
        /// The batch is serialized to JSON first; a failing status surfaces as the exception thrown
        /// by PostData rather than as a result value.
        /// </summary>
        public PostResult PostBatch(Batch batch) =>
            _dataRetriever.PostData("/api/scaleservices/savebatchactuals", _jsonSerializerAdapter.Serialize(batch));

        public RetrieveBatchResult TryGetBatchResult(int batchId)
        {
            var getUrl = $"/api/scaleservices/getbatch?batchId={batchId}";
            var retrievedResult = _dataRetriever.Retrieve(getUrl);

            // Only a DataAvailable read is deserialized; NoDataAvailable or Unauthorized from the
            // retriever is passed through with no batch attached.
            if (retrievedResult.WebResult != WebResult.DataAvailable)
            {
                return new RetrieveBatchResult(retrievedResult.WebResult);
            }

            try
            {
                var completeBatch = _jsonSerializerAdapter.DeserializeBatch(retrievedResult.Data);

                // Numbers ingredients from 1 in the order the list enumerates them, so three
                // ingredients get Index 1, 2 and 3; a null list is treated as empty and nothing is
                // numbered.
                var counter = 1;
                foreach (var ingredient in completeBatch.Ingredients ?? Enumerable.Empty<Ingredient>())
                {
                    ingredient.Index = counter++;
                }

                return new RetrieveBatchResult(retrievedResult.WebResult, completeBatch);
            }
            catch
            {
                // Any exception from deserializing or numbering is reported as NoDataAvailable, so
                // callers get a status instead of an exception for an unreadable body.
                return new RetrieveBatchResult(WebResult.NoDataAvailable);
            }
        }
        public RetrieveResult GetBatch(int batchId)
        {
            var getUrl = $"/api/scaleservices/getbatch?batchId={batchId}";
            return _dataRetriever.Retrieve(getUrl);
        }

        public System.Collections.Generic.IEnumerable<Batch> GetBatches()
        {
            var retrieveResult = GetAllBatches();

            // Every status other than DataAvailable yields an empty sequence, so an unauthorized
            // read and an empty one both come back as no batches.
            if (retrieveResult.WebResult != WebResult.DataAvailable)
            {
                return Enumerable.Empty<Batch>();
            }

            return _jsonSerializerAdapter.DeserializeBatches(retrieveResult.Data);
        }
    }

    public interface IBatchClient
    {
        RetrieveBatchResult TryGetBatchResult(int batchId);
        RetrieveResult GetPrintDetails(int batchId);
        PostResult PostBatch(Batch batch);
        RetrieveResult GetBatch(int batchId);
    }
}
