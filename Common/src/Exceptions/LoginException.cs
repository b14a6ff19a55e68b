/*
 * An exception built with a message and, optionally, the exception that caused it.
 */
using System;

namespace Common.Exceptions
{
    public class LoginException : Exception
    {
        public LoginException(string message)
            : base(message) { }

        public LoginException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
