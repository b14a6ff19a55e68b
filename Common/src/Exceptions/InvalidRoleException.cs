/*
 * Rejects a role value at login, putting the role in the message.
 */
using Common.Enums;
using System;

namespace Common.Exceptions
{
    public class InvalidRoleException : Exception
    {
        /// <summary>
        /// The role is formatted with its ToString, so a value equal to a named group prints as
        /// that group's name.
        /// </summary>
        public InvalidRoleException(Roles role) : base($"The role value is invalid for loging in. Value: {role}")
        {
        }
    }
}
