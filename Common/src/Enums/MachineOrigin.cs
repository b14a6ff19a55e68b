/*
 * Two machine sources; Sentry is the default value (0).
 */
namespace Common.Enums
{
    public enum MachineOrigin
    {
        Sentry,
        SecureConnect
    }
}
