/*
 * The outcome of an authentication attempt, including a case for an incorrect trusted device.
 */
namespace Domain.Shortcut;

public enum AuthenticationResult
{
    OK,
    Failed,
    IncorrectTrustedDevice
}
