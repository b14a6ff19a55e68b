/*
 * Bit flags for where a domain comes from; Hybrid sets both bits (3).
 */
using System;

namespace Common.Enums
{
    [Flags]
    public enum DomainOrigin
    {
        None = 0,
        OnPremise = 1 << 0,
        Azure = 1 << 1,
        Hybrid = OnPremise | Azure
    }
}
