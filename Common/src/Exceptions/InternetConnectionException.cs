/*
 * Signals a lost internet connection; the parameterless form uses a resource message, and the
 * others take custom text.
 */
using System;

namespace Common.Exceptions
{
    public class InternetConnectionException : Exception
    {
        /// <summary>
        /// Read once when the type is first initialized and then reused by every parameterless
        /// construction.
        /// </summary>
        private static readonly string ErrorMessage = Resources.ExceptionMessage_NoInternetConnection;

        public InternetConnectionException() : base(ErrorMessage)
        {
        }
        public InternetConnectionException(string message)
            : base(message) { }

        public InternetConnectionException(string message, Exception innerException)
                : base(message, innerException) { }
    }
}
