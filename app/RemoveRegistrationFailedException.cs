/*
 * Exception thrown when unregistering the scale from the web service fails, wrapping the
 * underlying WebException. The protected constructor lets it be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace MITEVEX.PaintScale
{
    [Serializable()]
    public class RemoveRegistrationFailedException : Exception
    {
        public RemoveRegistrationFailedException()
        {
        }

        public RemoveRegistrationFailedException(string message) : base(message)
        {
        }

        public RemoveRegistrationFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected RemoveRegistrationFailedException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }
    }
}
