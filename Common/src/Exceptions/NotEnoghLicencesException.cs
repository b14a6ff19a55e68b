/*
 * Thrown when no licence is free, with a fixed resource message.
 */
using System;

namespace Common.Exceptions
{
    public class NotEnoghLicencesException : Exception
    {
        /// <summary>
        /// Read from the resources once, at type initialization.
        /// </summary>
        private static readonly string ErrorMessage = Resources.DialogMessage_AllLicensesCurrentlyInUse;

        public NotEnoghLicencesException() : base(ErrorMessage)
        {
        }
    }
}
