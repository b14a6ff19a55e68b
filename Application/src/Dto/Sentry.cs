/*
 * State of one sentry host as the server reports it: host name, version, time of last response and
 * online flag. Customer domains and user info both list these.
 */
using Newtonsoft.Json;
using System;

namespace Application.Dto
{
    public class Sentry
    {
        [JsonProperty("hostName")]
        public string HostName { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("lastResponse")]
        public DateTimeOffset LastResponse { get; set; }
        [JsonProperty("isOnline")]
        public bool IsOnline { get; set; }
    }
}
