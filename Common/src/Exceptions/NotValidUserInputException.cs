/*
 * A login exception for invalid user input that can also carry which kind of input failed.
 */
using Common.Enums;
using System;

namespace Common.Exceptions
{
    public class NotValidUserInputException : LoginException
    {
        public NotValidUserInputException(string message)
            : base(message) { }

        /// <summary>
        /// This is the only constructor that sets LoginErrorType; the other two leave it None.
        /// </summary>
        public NotValidUserInputException(string message, LoginErrorType loginErrorType)
            : base(message)
        {
            LoginErrorType = loginErrorType;
        }

        public NotValidUserInputException(string message, Exception innerException)
            : base(message, innerException) { }

        public LoginErrorType LoginErrorType { get; }
    }
}
