/*
 * Calls the scale-services web API to check the scale in and to unregister it. Each request takes
 * its address from the cached BaseUrl and carries a single API-token header. IWebRequestBuilder
 * builds each request with a 15 second timeout. Any WebException is logged and rethrown as a typed
 * exception that callers catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class WebRegistrationAdapter : IWebRegistrationAdapter
    {
        private IApplicationCache _appCache;
        private readonly IWebRequestBuilder _webRequestBuilder;
        private readonly IApiTokenHeaderBuilder _apiTokenHeaderBuilder;
        private readonly ILogger _logger;

        public WebRegistrationAdapter(IApplicationCache appCache,
            IWebRequestBuilder webRequestBuilder,
            IApiTokenHeaderBuilder apiTokenHeaderBuilder,
            ILogger logger)
        {
            _appCache = appCache;
            _webRequestBuilder = webRequestBuilder;
            _apiTokenHeaderBuilder = apiTokenHeaderBuilder;
            _logger = logger;
        }

        /// <summary>
        /// Returns the whole response body as the registration code, or null when the status is not
        /// 200 OK. Exceptions other than WebException pass through unchanged.
        /// </summary>
        public string CheckRegistration()
        {
            try
            {
                Uri url = BuildUrl("/api/scaleservices/checkin");
                using (HttpWebResponse response =
                    (HttpWebResponse)_webRequestBuilder.Build(url, "GET", 15, BuildHttpHeader()).GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return null;
                    }

                    using (Stream stream = response.GetResponseStream())
                    {
                        string registrationCode;
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            registrationCode = sr.ReadToEnd();
                            Console.WriteLine(@"Checkin Response: {0}", registrationCode);
                        }

                        return registrationCode;
                    }
                }
            }
            catch (WebException e)
            {
                _logger.LogError(e);
                // ScaleWebRegistration treats this exception as a failed attempt and retries.
                throw new CheckInFailedException("Scale Checkin failed ", e);
            }
        }

        /// <summary>
        /// Sends a DELETE and closes the response unread. Any failure surfaces as
        /// RemoveRegistrationFailedException.
        /// </summary>
        public void RemoveRegistration()
        {
            try
            {
                Uri url = BuildUrl("/api/scaleservices/unregister");
                _webRequestBuilder.Build(url, "DELETE", 15, BuildHttpHeader()).GetResponse().Close();
            }
            catch (WebException e)
            {
                _logger.LogError(e);
                throw new RemoveRegistrationFailedException("Registration removal failed", e);
            }
        }

        private Uri BuildUrl(string action)
        {
            var baseUri = new Uri(_appCache.BaseUrl);
            // Because each action starts with a slash, it replaces any path in BaseUrl and keeps
            // only its scheme, host and port.
            return new Uri(baseUri, action);
        }

        private Dictionary<string, string> BuildHttpHeader()
        {
            // The token builder yields one key/value pair, which becomes the only custom header.
            var keyValuePair = _apiTokenHeaderBuilder.Build();
            return new Dictionary<string, string> { { keyValuePair.Key, keyValuePair.Value } };
        }
    }
}
