/*
 * Base exception for authentication failures, with a caller-supplied message.
 */
using System;

namespace Common.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message)
        : base(message) { }
    }
}
