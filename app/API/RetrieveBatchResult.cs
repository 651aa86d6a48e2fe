/*
 * Immutable outcome of a batch read: the status, plus the deserialized batch when there is one,
 * otherwise null.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.API
{
    public class RetrieveBatchResult
    {
        public RetrieveBatchResult(WebResult webResult, Batch data = null)
        {
            WebResult = webResult;
            Data = data;
        }

        public WebResult WebResult { get; }
        public Batch Data { get; }
    }
}
