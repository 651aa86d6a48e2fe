/*
 * Sends GET requests that return a result object, and POSTs string data with success returned as a
 * bool.
 */
using MITEVEX.PaintScale.Common;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.WebAdapters
{
    public interface IWebRequestExecutor
    {
        GetWebRequestResult Get(string getUrl);
        bool Post(string url, string data);
    }
}
