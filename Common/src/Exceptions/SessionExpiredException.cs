/*
 * Session-expiry exception, marked serializable, with one fixed message.
 */
using System;

namespace Common.Exceptions
{
    [Serializable]
    public class SessionExpiredException : Exception
    {
        public SessionExpiredException() : base("The current session is expired")
        {
        }
    }
}
