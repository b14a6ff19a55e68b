/*
 * Parses and writes the settings for launching an RDP connection. Command-line pairs, a URI query
 * and a JSON object are each reduced to a string dictionary, which ExtractData validates and turns
 * into an immutable instance. ToJson and ToCmdArgs write the same five keys back out, so their
 * output can be read again by FromJson and FromCmdArgs. Bad input is reported as
 * RdpConnectionParsingException, an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace Domain.Rdp
{
    /// <summary>
    ///     Represents RDP connection setting.
    /// </summary>
    public class RdpConnectionParameters
    {
        /// <summary>
        /// Private, so instances come only from the From methods; a null app name is stored as
        /// empty, so PublishedAppName is never null.
        /// </summary>
        private RdpConnectionParameters(string connectionId, string decryptionKey, string webSiteHost,
                                        string publishedAppName, bool isAzureJoined)
        {
            this.ConnectionId = connectionId;
            this.DecryptionKey = decryptionKey;
            this.WebSiteHost = webSiteHost;
            this.PublishedAppName = publishedAppName ?? string.Empty;
            this.IsAzureJoined = isAzureJoined;
        }

        public string ConnectionId { get; }
        public string DecryptionKey { get; }
        public string WebSiteHost { get; }
        public string PublishedAppName { get; }
        public bool IsAzureJoined { get; }

        public static RdpConnectionParameters FromCmdArgs(string[] args)
        {
            // RD Client can be launched via command line or url query

            if (args == null || args.Length == 0)
            {
                throw new RdpConnectionParsingException(paramName: "All(*)");
            }

            // Allowed counts are 6, 8 or 10, meaning three, four or five key/value pairs; for
            // example 8 items can be the three required keys plus one optional key.
            if (args.Length % 2 != 0 || (args.Length != 6 && args.Length != 8 && args.Length != 10))
            {
                throw new RdpConnectionParsingException("Arguments list must contain strictly 6 or 8 or 10 items",
                    nameof(args));
            }

            var keysAndValues = new Dictionary<string, string>(args.Length / 2);

            for (var i = 0; i < args.Length; i += 2)
            {
                var key   = args[i];
                var value = args[i + 1];

                if (string.IsNullOrEmpty(key) || !key.StartsWith("-"))
                {
                    throw new RdpConnectionParsingException(
                        "Parameter key must be non empty string and start with '-' sign", nameof(args));
                }

                // Only the leading '-' is stripped, so '-connectionId' followed by 'abc' stores
                // connectionId as abc; a repeated key makes Dictionary.Add throw a plain
                // ArgumentException.
                keysAndValues.Add(key.Substring(1), value);
            }

            return ExtractData(keysAndValues);
        }

        public static RdpConnectionParameters FromUri(Uri uri)
        {
            if (uri?.Query == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // ParseQueryString URL-decodes the values, and the collection indexer returns a
            // repeated key's values joined with commas.
            NameValueCollection queryParts = HttpUtility.ParseQueryString(uri.Query);
            var                 keysAndValues = new Dictionary<string, string>(queryParts.Count);
            foreach (var key in queryParts.AllKeys)
            {
                keysAndValues[key] = queryParts[key];
            }

            return ExtractData(keysAndValues);
        }

        public static RdpConnectionParameters FromJson(string json)
        {
            // Expects a flat JSON object whose values are strings, the shape that ToJson writes.
            return ExtractData(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
        }

        public static string ToJson(RdpConnectionParameters parameters)
        {
            // The key names match the ones ExtractData reads, and the bool is written as True or
            // False, which bool.Parse accepts, so FromJson(ToJson(p)) yields the same values as p.
            return JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["connectionId"]   = parameters.ConnectionId,
                ["decryptionKey"]  = parameters.DecryptionKey,
                ["tgWebSiteHost"]  = parameters.WebSiteHost,
                ["publishedAppName"] = parameters.PublishedAppName,
                ["isAzureJoined"]  = parameters.IsAzureJoined.ToString()
            });
        }

        /// <summary>
        /// Produces ten items, the five pairs in the '-key value' form that FromCmdArgs accepts.
        /// </summary>
        public static string[] ToCmdArgs(RdpConnectionParameters parameters)
        {
            return new[]
            {
                "-connectionId", parameters.ConnectionId,
                "-decryptionKey", parameters.DecryptionKey,
                "-tgWebSiteHost", parameters.WebSiteHost,
                "-publishedAppName",parameters.PublishedAppName,
                "-isAzureJoined", parameters.IsAzureJoined.ToString()
            };
        }
        
        /// <summary>
        /// connectionId, decryptionKey and tgWebSiteHost are required and checked in that order, so
        /// only the first missing key is reported; lookups use the dictionary's default
        /// case-sensitive comparer.
        /// </summary>
        private static RdpConnectionParameters ExtractData(Dictionary<string, string> query)
        {
            if (!query.TryGetValue("connectionId", out var connectionId))
            {
                throw new RdpConnectionParsingException("connectionId");
            }

            if (!query.TryGetValue("decryptionKey", out var decryptionKey))
            {
                throw new RdpConnectionParsingException("decryptionKey");
            }

            if (!query.TryGetValue("tgWebSiteHost", out var webSiteHost))
            {
                throw new RdpConnectionParsingException("tgWebSiteHost");
            }

            // Left null when the key is absent; the constructor then stores it as empty.
            query.TryGetValue("publishedAppName", out var publishedAppName);

            var isAzureJoined = false;
            if (query.TryGetValue("isAzureJoined", out var isAzureJoinedValue))
            {
                // bool.Parse accepts true or false in any letter case and throws FormatException
                // for any other text.
                isAzureJoined = bool.Parse(isAzureJoinedValue);
            }

            return new RdpConnectionParameters(connectionId, decryptionKey, webSiteHost, publishedAppName, isAzureJoined);
        }
    }

    /// <summary>
    /// Puts the offending parameter name in ArgumentException.ParamName; the single-argument
    /// constructor uses a fixed missing-parameter message.
    /// </summary>
    [Serializable]
    internal class RdpConnectionParsingException : ArgumentException
    {
        public RdpConnectionParsingException(string paramName):
            base("Missing RDP connection parameter", paramName)
        {

        }

        public RdpConnectionParsingException(string message, string paramName) : base(message, paramName)
        {

        }
    }
}
