/*
 * Sign-in validation failure, with a caller-supplied message.
 */
using System;

namespace Common.Exceptions
{
    public class SigninValidationException : Exception
    {
        public SigninValidationException(string message)
            : base(message) { }
    }
}
