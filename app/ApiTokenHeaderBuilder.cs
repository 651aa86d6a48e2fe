/*
 * Builds the API token header sent with web requests, pairing the name "Api-Token" with the cached
 * MAC address and serial number.
 */
using System.Collections.Generic;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class ApiTokenHeaderBuilder : IApiTokenHeaderBuilder
    {
        private readonly IApplicationCache _applicationCache;

        public ApiTokenHeaderBuilder(IApplicationCache applicationCache)
        {
            _applicationCache = applicationCache;
        }

        public KeyValuePair<string, string> Build()
        {
            // The value is the MAC address and the serial number joined by a dash. If no MAC
            // address is found, the value starts with the dash.
            return new KeyValuePair<string, string>("Api-Token",
                $"{_applicationCache.MacAddress}-{_applicationCache.SerialNumber}");
        }
    }
}
