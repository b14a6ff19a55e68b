/*
 * Kinds of second factor; None is the default value (0).
 */
namespace Common.Enums
{
    public enum MfaType
    {
        None,
        Authenticator,
        Sms,
        Email
    }
}
