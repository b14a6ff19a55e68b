/*
 * Sentry communication failure, with a caller-supplied message.
 */
using System;

namespace Common.Exceptions
{
    public sealed class SentryCommunicationException : Exception
    {
        public SentryCommunicationException(string message) : base(message)
        {
        }
    }
}
