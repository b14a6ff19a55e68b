/*
 * Kinds of login failure; None is the default value (0).
 */
namespace Common.Enums
{
    public enum LoginErrorType
    {
        None,
        InvalidPassword,
        InvalidMfa
    }
}
