/*
 * Wraps user events in Message envelopes named after the event's runtime type. A
 * CurrentScaleStatus that has a catch-up event is flattened: both objects are round-tripped
 * through JSON into JObjects, and the catch-up event's properties are copied onto the status
 * object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.UIClient.Extensions
{
    public static class UserEventExtensions
    {
        public static Message GetMessageForEvent(this IUserEvent userEvent)
        {
            if (userEvent is CurrentScaleStatus status)
                return MapCurrentScaleStatus(status);

            return new Message { Type = userEvent.GetType().Name, Payload = userEvent };
        }

        public static Message MapCurrentScaleStatus(this CurrentScaleStatus userEvent)
        {
            if (userEvent.CatchupEvent == null)
                 return new Message { Type = userEvent.GetType().Name, Payload = userEvent };

            // need to convert to JObject to merge CatchupEvent into above, so that props are sent to JS as expected by the UI
            var catchupEventObject = (JObject)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(userEvent.CatchupEvent));
            if (catchupEventObject == null)
                return new Message { Type = userEvent.GetType().Name, Payload = userEvent };

            var statusObject = (JObject) JsonConvert.DeserializeObject(JsonConvert.SerializeObject(userEvent));

            foreach (var prop in catchupEventObject)
            {
                // Status properties win on name clashes; for example, if both objects have
                // SerialNumber, the status value is kept.
                if (!statusObject.ContainsKey(prop.Key))
                    statusObject.Add(prop.Key, prop.Value);
            }

            // Adds the catch-up event's runtime type name under WorkflowType; JObject.Add throws
            // if the status already has that key.
            statusObject.Add("WorkflowType", JToken.FromObject(userEvent.CatchupEvent.GetType().Name));

            return new Message { Type = userEvent.GetType().Name, Payload = statusObject };
        }
    }
}
