/*
 * Carries the outcome of a web GET: a success flag, any WebException and the response bytes.
 */
using System.Net;

namespace MITEVEX.PaintScale.WebAdapters
{
    public class GetWebRequestResult
    {
        public bool Success { get; set; }

        public WebException WebException { get; set; }

        public byte[] Content { get; set; }
    }
}
