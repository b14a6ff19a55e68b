/*
 * Limited-access failure, with a message and an optional inner exception.
 */
using System;

namespace Common.Exceptions
{
    public sealed class LimitedAccessException : Exception
    {
        public LimitedAccessException(string message)
            : base(message) { }

        public LimitedAccessException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
