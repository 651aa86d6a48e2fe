/*
 * Exception for a failed check-in. It provides the standard constructors, including the protected
 * serialization constructor that a [Serializable] exception needs.
 */
using System;
using System.Runtime.Serialization;

namespace MITEVEX.PaintScale
{
    [Serializable]
    public class CheckInFailedException : Exception
    {
        public CheckInFailedException() { }
        public CheckInFailedException(string message) : base(message) { }
        public CheckInFailedException(string message, Exception inner) : base(message, inner) { }
        protected CheckInFailedException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
