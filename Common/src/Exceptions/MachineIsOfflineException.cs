/*
 * Thrown for an offline machine, always with a fixed resource message.
 */
using System;

namespace Common.Exceptions
{
    public sealed class MachineIsOfflineException : Exception
    {
        /// <summary>
        /// Read from the resources once, at type initialization.
        /// </summary>
        private
            static readonly string ErrorMessage = Resources.DialogMessage_MachineIsOffline;

        public MachineIsOfflineException() : base(ErrorMessage)
        {
        }
    }
}
