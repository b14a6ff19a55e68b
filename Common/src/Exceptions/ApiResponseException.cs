/*
 * Carries an HTTP status code alongside the exception, with optional response content used as the
 * message.
 */
using System;
using System.Net;

namespace Common.Exceptions
{
    public class ApiResponseException: Exception
    {
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// With this constructor the message stays the default Exception text.
        /// </summary>
        public ApiResponseException(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }
        public ApiResponseException(HttpStatusCode statusCode, string content) : base(content)
        {
            StatusCode = statusCode;
        }
    }
}
