/*
 * Contract for session state: an expiry event and flag, a way to force expiry, and the session
 * cookies.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Common.Network
{
    public interface ISessionManager
    {
        event EventHandler SessionExpired;

        bool IsCurrentSessionExpired { get; }

        void ExpireSession();

        List<Cookie> GetCookies();
    }
}
