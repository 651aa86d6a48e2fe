/*
 * Builds a WebRequest for a URL and method, with a 15-second default timeout and optional headers.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IWebRequestBuilder
    {
        WebRequest Build(Uri fullUrl, string requestMethod, int timeoutInSeconds = 15, Dictionary<string, string> httpHeaders = null);
    }
}
