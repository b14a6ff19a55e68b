/*
 * Bit flags for user roles, where each single role has its own bit and the named groups are ORs of
 * them, so a value can be tested against a group with a bitwise AND.
 */
using System;

namespace Common.Enums
{
    [Flags]
    public enum Roles
    {
        none = 0,
        fenlelioadmin = 1 << 0,
        mspadmin = 1 << 1,
        SpTechAdmin = 1 << 2,
        SpUser = 1 << 3,
        msptechnician = 1 << 4,
        spadminnotactivated = 1 << 5,
        noncorporateuser = 1 << 6,
        CustomerAdmin = 1 << 7,
        CustomerUser = 1 << 8,
        PersonalUser = 1 << 9,
        FreePersonalUser = 1 << 10,
        NotValidRoles = spadminnotactivated | noncorporateuser,
        /// <summary>
        /// spadminnotactivated is in both this group and NotValidRoles, so a check against both
        /// must decide which one wins.
        /// </summary>
        AdminRoles = mspadmin | SpTechAdmin | msptechnician | spadminnotactivated | CustomerAdmin,
        PersonalRoles = PersonalUser | FreePersonalUser,
        /// <summary>
        /// CustomerAdmin (128) plus CustomerUser (256) gives 384.
        /// </summary>
        CustomerRoles = CustomerAdmin | CustomerUser,
        NoFiltersRoles = msptechnician | CustomerRoles | PersonalRoles,
        OnPremisesRoles = SpTechAdmin | msptechnician | CustomerRoles,
        UserRole = SpUser | CustomerUser,
        /// <summary>
        /// PersonalUser and FreePersonalUser are not part of this mask.
        /// </summary>
        AllRoles = mspadmin | fenlelioadmin | SpTechAdmin | SpUser | msptechnician | spadminnotactivated | noncorporateuser | CustomerAdmin | CustomerUser
    }
}
