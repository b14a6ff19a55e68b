/*
 * Whether a domain is activated, as two states.
 */
namespace Common.Enums
{
    public enum DomainStatus
    {
        NotActivated,
        Activated
    }
}
