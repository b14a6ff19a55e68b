/*
 * A user-input login error; because of its base class, handlers for NotValidUserInputException
 * catch it too.
 */
using System;

namespace Common.Exceptions
{
    public sealed class AttemptsLimitExceededException : NotValidUserInputException
    {
        /// <summary>
        /// Neither constructor sets LoginErrorType, so it stays None.
        /// </summary>
        public AttemptsLimitExceededException(string message) : base(message)
        {
        }

        public AttemptsLimitExceededException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
