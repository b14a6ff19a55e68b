/*
 * Expired-password case of AuthenticationException, with a caller-supplied message.
 */
namespace Common.Exceptions
{
    public sealed class PasswordExpiredException : AuthenticationException
    {
        public PasswordExpiredException(string message) : base(message)
        {
        }
    }
}
