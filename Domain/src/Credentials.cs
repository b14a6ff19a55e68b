/*
 * Holds a username, password and creation time as settable properties.
 */
using System;

namespace Domain
{
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
