/*
 * Performs blocking GET and POST calls against the cached base address over one shared HttpClient.
 * Before every request, the token header from the builder replaces any earlier one in the client's
 * default headers, so it travels with every later request on that client. A GET is retried up to
 * five times on statuses other than OK and Unauthorized, and its body is classified as data or no
 * data. A POST is sent once and throws on a failing status.
 */
using MITEVEX.PaintScale.Interfaces;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace MITEVEX.PaintScale.API
{
    public class DataRetriever : IDataRetriever
    {
        private readonly IApplicationCache _applicationCache;
        private readonly HttpClient _client;
        private readonly ILogger _logger;
        private readonly IApiTokenHeaderBuilder _builder;
        /// <summary>
        /// Raised at most once per Retrieve call, after the second failed attempt, and not again
        /// for later attempts.
        /// </summary>
        public event Action Retrying;

        public DataRetriever(HttpClient client, ILogger logger, IApplicationCache applicationCache, IApiTokenHeaderBuilder builder)
        {
            _client = client;
            _logger = logger;
            _applicationCache = applicationCache;
            _builder = builder;
        }

        public RetrieveResult Retrieve(string path)
        {
            var url = _applicationCache.BaseUrl + path;
            // Attempts follow each other without delay. An OK, No Content or Unauthorized status ends
            // the loop at once, and exceptions from GetAsync are not caught here, so they reach the
            // caller.
            const int maxRetries = 5;
            for (var retry = 1; retry <= maxRetries; retry++)
            {
                _logger.WriteLine($"Started fetching data...: {url}");
                UpdateApiToken();

                // Blocks on the async call; ConfigureAwait(false) keeps the continuation off any
                // captured context, so blocking on a UI thread does not wait on itself.
                using var result = _client.GetAsync(url).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
                if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.NoContent)
                {
                    var retrievedData = GetStringContent(result);
                    // No content, or an OK body that is the literal null or an object ending in an
                    // empty array, counts as no data rather than data.
                    if (result.StatusCode == HttpStatusCode.NoContent || NoData(retrievedData))
                    {
                        _logger.WriteLine($"No data available: {url}");
                        return new RetrieveResult(WebResult.NoDataAvailable);
                    }

                    _logger.WriteLine($"Data available: {url}");
                    return new RetrieveResult(WebResult.DataAvailable, retrievedData);
                }

                if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.WriteLine($"Unauthorized exception: {url}");
                    return new RetrieveResult(WebResult.Unauthorized);
                }

                if (retry == 2)
                {
                    _logger.WriteLine($"Retrying {url}");
                    Retrying?.Invoke();
                }
            }

            // Reached only when all five attempts returned a status other than OK, No Content or
            // Unauthorized; the caller sees the same result as for an empty read.
            _logger.WriteLine("Max Retries Exceeded");
            return new RetrieveResult(WebResult.NoDataAvailable);
        }
        
        public PostResult PostData(string url, string dataToPost)
        {
            UpdateApiToken();
            var result = _client.PostAsync(_applicationCache.BaseUrl + url, new StringContent(dataToPost, Encoding.UTF8, "application/json"))
                .ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
            // Any non-success status throws here, so DataAccepted is returned only for a
            // successful post, together with the response body bytes.
            result.EnsureSuccessStatusCode();
            return new PostResult(WebResult.DataAccepted, result.Content.ReadAsByteArrayAsync().ConfigureAwait(false).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Remove comes before Add because Add appends to an existing header instead of replacing
        /// it. The change is to the client's default headers, so it holds for every request on this
        /// client.
        /// </summary>
        private void UpdateApiToken()
        {
            var header = _builder.Build();
            if (_client.DefaultRequestHeaders.Contains(header.Key))
            {
                _client.DefaultRequestHeaders.Remove(header.Key);
            }
            _client.DefaultRequestHeaders.Add(header.Key, header.Value);
        }

        private static string GetStringContent(HttpResponseMessage result)
        {
            var contentBytes = result.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
            return Encoding.UTF8.GetString(contentBytes);
        }

        /// <summary>
        /// Matches null in any letter case, or a body that starts with { and ends with []}, such as
        /// {"items":[]}; the dot does not match line breaks, so a multi-line body never matches.
        /// </summary>
        private static bool NoData(string content) =>
            string.Equals("null", content, StringComparison.CurrentCultureIgnoreCase)
            || Regex.IsMatch(content, "^\\{.*\\[\\]\\}$");

        private static bool IsUnauthorized(WebException ex)
        {
            if (ex?.Response == null) return false;

            return ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized;
        }
    }

    public interface IDataRetriever
    {
        event Action Retrying;
        RetrieveResult Retrieve(string getUrl);
        PostResult PostData(string postUrl, string dataToPost);
    }
}
