/*
 * JSON shape of a customer domain as it comes from the server, with explicit camel-case names.
 * CustomerDomainService maps it to the domain model and derives HasSentries from Sentries.
 */
using System;
using Common.Enums;
using Newtonsoft.Json;

namespace Application.Dto
{
    public class CustomerDomainDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// The server field dnsName binds to DomainName here.
        /// </summary>
        [JsonProperty("dnsName")]
        public string DomainName { get; set; }

        [JsonProperty("usersCount")]
        public int UsersCount { get; set; }

        [JsonProperty("machinesCount")]
        public int MachinesCount { get; set; }

        [JsonProperty("applicationsCount")]
        public int ApplicationsCount { get; set; }

        [JsonProperty("isAppPublishingEnabled")]
        public bool IsAppPublishingEnabled { get; set; }

        /// <summary>
        /// Still bound during deserialization but marked obsolete; DomainOrigin carries this
        /// information now.
        /// </summary>
        [JsonProperty("isAzureAdEnabled")]
        [Obsolete("Use DomainOrigin instead.")]
        public bool IsAzureAdEnabled { get; set; }

        [JsonProperty("origin")]
        public DomainOrigin DomainOrigin { get; set; }

        [JsonProperty("sentries")]
        public Sentry[] Sentries { get; set; }
    }
}
