/*
 * Builds a single API token header as a string key-value pair.
 */
using System.Collections.Generic;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IApiTokenHeaderBuilder
    {
        KeyValuePair<string, string> Build();
    }
}
