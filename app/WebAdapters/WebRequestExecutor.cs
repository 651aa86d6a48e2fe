/*
 * Sends GET and POST requests to paths resolved against the cached base URL. Each request carries
 * the single header produced by the token header builder. Get returns a result with a success
 * flag, any WebException and the body bytes; it catches only WebException, so other exceptions
 * reach the caller. Post catches every exception and returns only whether the server answered 200
 * or 204. Both close the response in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.WebAdapters;

public class WebRequestExecutor : IWebRequestExecutor
{
    private readonly IApplicationCache _appCache;
    private readonly IWebRequestBuilder _webRequestBuilder;
    private readonly IApiTokenHeaderBuilder _apiTokenHeaderBuilder;
    private readonly ILogger _logger;

    public WebRequestExecutor(IApplicationCache appCache, IWebRequestBuilder webRequestBuilder, IApiTokenHeaderBuilder apiTokenHeaderBuilder, ILogger logger)
    {
        _appCache = appCache;
        _webRequestBuilder = webRequestBuilder;
        _apiTokenHeaderBuilder = apiTokenHeaderBuilder;
        _logger = logger;
    }

    public GetWebRequestResult Get(string getUrl)
    {
        Uri buildUri = BuildUri(getUrl);

        var success = false;
        WebException? webException = null;
        var webRequest = _webRequestBuilder.Build(buildUri, "GET", 15, BuildHttpHeader());
        byte[]? receiveBytes = null;
        #pragma warning disable SYSLIB0014
        webRequest.Timeout = 15000;
        #pragma warning restore SYSLIB0014
        HttpWebResponse? httpWebResponse = null;
        webException = null;
        try
        {
            httpWebResponse = (HttpWebResponse)webRequest.GetResponse();

            // Only a 200 body is read; any other status that does not throw still sets success to
            // true below but leaves Content null.
            if (httpWebResponse.StatusCode == HttpStatusCode.OK)
            {
                using (var reader = new BinaryReader(httpWebResponse.GetResponseStream()))
                {
                    // The byte count comes from the response's Content-Length header; a chunked
                    // answer has none and is read to its end.
                    if (httpWebResponse.ContentLength >= 0)
                        receiveBytes = reader.ReadBytes((int)httpWebResponse.ContentLength);
                    else
                    {
                        var body = new MemoryStream();
                        reader.BaseStream.CopyTo(body);
                        receiveBytes = body.ToArray();
                    }
                    reader.Close();
                }
            }
            success = true;
        }
        catch (WebException exception)
        {
            // Aborting releases the request; Success stays false and the exception is returned in
            // the result instead of being rethrown.
            webRequest?.Abort();
            webException = exception;
            _logger.WriteLine("Exception occurred while fetching url: " + getUrl);
            _logger.LogError(exception);
        }
        finally
        {
            httpWebResponse?.Close();
        }


        // ReSharper disable once RedundantAssignment
        return new GetWebRequestResult {Success = success, WebException = webException, Content=receiveBytes};
    }


    public bool Post(string url, string data)
    {
        var success = false;
        WebRequest? request = null;
        HttpWebResponse? response = null;

        try
        {
            // Building the request inside try means a failure to form the URI or the request is
            // also caught and reported as a false return.
            request = _webRequestBuilder.Build(BuildUri(url), "POST", 15, BuildHttpHeader());
            var encoding = new UTF8Encoding();
            var encodedData = encoding.GetBytes(data);
            // ContentLength must be the UTF-8 byte count, set before the request stream is opened;
            // for example, "é" is one char but two bytes.
            request.ContentLength = encodedData.Length;

            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(encodedData, 0, encodedData.Length);
            }


            response = (HttpWebResponse)request.GetResponse();
            // Only 200 and 204 count as success; another non-error status such as 201 returns
            // false.
            success = response.StatusCode == HttpStatusCode.NoContent || response.StatusCode == HttpStatusCode.OK;
        }
        catch (Exception ex)
        {
            request?.Abort();
            _logger.LogError(ex);
            _logger.WriteLine("Failed to post actuals for batch: {0}", data);
            Console.WriteLine("Couldn't post our actuals to the server.");
        }
        finally
        {
            response?.Close();
        }

        return success;
    }

    private Uri BuildUri(string action)
    {
        var baseUri = new Uri(_appCache.BaseUrl);
        // A relative action starting with / replaces the base URL's whole path, so a base path of
        // /app/ combined with /api/x yields path /api/x on the same host.
        var apiUri = new Uri(baseUri, action);
        return apiUri;
    }

    private Dictionary<string, string> BuildHttpHeader()
    {
        var header = new Dictionary<string, string>();
        // The token builder supplies one key/value pair, and it is the only header added.
        KeyValuePair<string, string> token = _apiTokenHeaderBuilder.Build();
        header.Add(token.Key, token.Value);
        return header;
    }
}
