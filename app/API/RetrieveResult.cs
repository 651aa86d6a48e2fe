/*
 * Immutable outcomes of a read and of a post: a WebResult status plus the body, as text for reads
 * and as raw bytes for posts.
 */
namespace MITEVEX.PaintScale.API
{
    public class RetrieveResult
    {
        /// <summary>
        /// The retriever supplies data only with DataAvailable, so Data is null for every other
        /// read status.
        /// </summary>
        public RetrieveResult(WebResult webResult, string data = null)
        {
            WebResult = webResult;
            Data = data;
        }

        public WebResult WebResult { get; }
        public string Data { get; }
    }

    public class PostResult
    {
        public PostResult(WebResult webResult = WebResult.DataAccepted, byte[] data = null)
        {
            WebResult = webResult;
            Data = data;
        }

        public WebResult WebResult { get; }
        public byte[] Data { get; }
    }
}
