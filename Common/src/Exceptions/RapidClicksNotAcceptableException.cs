/*
 * Rejects rapid repeated clicks with a resource message; subclasses can supply their own text
 * instead.
 */
using System;

namespace Common.Exceptions
{
    public class RapidClicksNotAcceptableException : Exception
    {
        private static readonly string ErrorMessage = Resources.DialogMessage_RapidClicksAreDisabled;

        public RapidClicksNotAcceptableException() : base(ErrorMessage)
        {
        }

        /// <summary>
        /// Protected, so only subclasses such as RapidRequestException can replace the resource
        /// message.
        /// </summary>
        protected RapidClicksNotAcceptableException(string message) : base(message)
        {
        }
    }
}
