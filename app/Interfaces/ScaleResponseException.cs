/*
 * Exception for scale response failures, offering the usual empty, message, and
 * message-with-inner-exception constructors.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public class ScaleResponseException : Exception
    {
        public ScaleResponseException()
        {
        }

        public ScaleResponseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passing the inner exception keeps the underlying cause available as InnerException.
        /// </summary>
        public ScaleResponseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
