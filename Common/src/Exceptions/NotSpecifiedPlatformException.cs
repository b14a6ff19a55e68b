/*
 * Thrown when no platform is specified; message supplied by the caller.
 */
using System;

namespace Common.Exceptions
{
    public class NotSpecifiedPlatformException : Exception
    {
        public NotSpecifiedPlatformException(string message) : base(message) { }
    }
}
