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
            var jo = (JObject)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(userEvent.CatchupEvent));
            if (jo == null)
                return new Message { Type = userEvent.GetType().Name, Payload = userEvent };

            var obj = (JObject) JsonConvert.DeserializeObject(JsonConvert.SerializeObject(userEvent));

            foreach (var prop in jo)
            {
                if (!obj.ContainsKey(prop.Key))
                    obj.Add(prop.Key, prop.Value);
            }

            obj.Add("WorkflowType", JToken.FromObject(userEvent.CatchupEvent.GetType().Name));

            return new Message { Type = userEvent.GetType().Name, Payload = obj };
        }
    }
}
