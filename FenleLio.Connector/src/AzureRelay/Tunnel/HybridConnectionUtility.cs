/*
 * Builds the WebSocket URI for a Hybrid Connection. BuildUri forces a leading slash, prefixes
 * "/$hc", and has BuildQueryString append the sb-hc-action and sb-hc-id parameters after any query
 * already present.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace FenleLio.Connector.AzureRelay.Tunnel
{
    using System;
    using System.Text;

    public static class HybridConnectionUtility
    {
        public static Uri BuildUri(string host, int port, string path, string query, string action, string id)
        {
            // A path of "foo" becomes "/foo", and the final path becomes "/$hc/foo".
            if (!path.StartsWith("/", StringComparison.Ordinal))
            {
                path = "/" + path;
            }

            query = BuildQueryString(query, action, id);
            return new UriBuilder()
            {
                Scheme = "wss",
                Host = host,
                Port = port,
                Path = "/$hc" + path,
                Query = query
            }.Uri;
        }

        private static string BuildQueryString(string existingQueryString, string action, string id)
        {
            var sb = new StringBuilder(existingQueryString.Length + 80);
            if (!string.IsNullOrEmpty(existingQueryString))
            {
                // UriBuilder's Query may arrive with a leading '?', so it is removed. A query of
                // "?a=1" with action "connect" and id "x" gives
                // "a=1&sb-hc-action=connect&sb-hc-id=x".
                existingQueryString = existingQueryString.TrimStart('?');
                sb.Append(existingQueryString);
                // If the query was just "?", nothing is left after trimming and no '&' is added.
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
            }

            sb.Append("sb-hc-action").Append('=').Append(action)
              .Append('&')
              .Append("sb-hc-id").Append('=').Append(id);

            return sb.ToString();
        }
    }
}
