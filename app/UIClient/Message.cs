/*
 * Envelope for all pipe traffic, serialized with lowercase type and payload properties; ToString
 * joins the two with no separator for log lines.
 */
using Newtonsoft.Json;

namespace MITEVEX.PaintScale.UIClient
{
    public class Message
    {
        [JsonProperty(PropertyName = "type", TypeNameHandling = TypeNameHandling.None)]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "payload", TypeNameHandling = TypeNameHandling.None)]
        public dynamic Payload { get; set; }

        public override string ToString()
        {
            return $"{Type}{Payload}";
        }
    }
}
