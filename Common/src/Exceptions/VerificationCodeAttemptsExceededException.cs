/*
 * A NotValidUserInputException for too many verification-code attempts; its LoginErrorType stays
 * None.
 */
namespace Common.Exceptions
{
    public sealed class VerificationCodeAttemptsExceededException : NotValidUserInputException
    {
        public VerificationCodeAttemptsExceededException(string message) : base(message)
        {
        }
    }
}
