/*
 * Creates a WebRequest for a URL with a JSON content type, the given method, a timeout given in
 * seconds and any extra headers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class WebRequestBuilder : IWebRequestBuilder
    {
        public WebRequest Build(Uri fullUrl, string requestMethod, int timeOutInSeconds = 15,
            Dictionary<string, string> httpHeaders = null)
        {
            var request = WebRequest.Create(fullUrl);
            request.ContentType = "application/json; charset=utf-8";
            request.Method = requestMethod;
            // WebRequest.Timeout is in milliseconds, so the default of 15 seconds becomes 15000.
            request.Timeout = timeOutInSeconds * 1000;
            AddHeaders(request, httpHeaders);
            return request;
        }

        private void AddHeaders(WebRequest webRequest, Dictionary<string, string> httpHeaders)
        {
            // A null header map is allowed and adds nothing.
            if (httpHeaders == null)
            {
                return;
            }

            foreach (var header in httpHeaders)
            {
                webRequest.Headers.Add(header.Key, header.Value);
            }
        }
    }
}
