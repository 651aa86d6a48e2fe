/*
 * Data holder for the outcome of a batch fetch: a success flag, the web exception on failure, and
 * the response content.
 */
using System.Net;

namespace MITEVEX.PaintScale
{
    public class GetBatchesResult
    {
        public bool Success
        {
            get;
            set;
        }

        public WebException WebException
        {
            get;
            set;
        }

        public string Content
        {
            get;
            set;
        }
    }
}
