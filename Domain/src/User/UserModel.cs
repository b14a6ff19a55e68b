/*
 * Holds a user's id, name, role and login state; the role and login state change only through the
 * methods below, which set them without any checks.
 */
using System;
using Common.Enums;

namespace Domain.User
{
    public class UserModel
    {
        public Guid UserId { get;  set;} 
        public string? UserName { get; set; }
        public Roles Role { get; private set; }
        public bool IsLoggedIn { get; private set; }

        public void LoginUser ()
        {
            this.IsLoggedIn = true;
        }

        public void LogoutUser()
        {
            this.IsLoggedIn = false;
        }

        public void SetRole (Roles role)
        {
            this.Role = role;
        }
    }
}
