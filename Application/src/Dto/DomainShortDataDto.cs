/*
 * Short reference to a domain by id and DNS name.
 */
using Application.Context;
using Common.Enums;
using Newtonsoft.Json;
using System;

namespace Application.Dto
{
    public class DomainShortDataDto
    {
        private static readonly string DefaultDomainName = "My Settings";

        /// <summary>
        /// Builds a new entry on every read, tied to the current user in ApplicationContext and
        /// given the fixed name. DomainId stays Guid.Empty.
        /// </summary>
        public static DomainShortDataDto UserData => new DomainShortDataDto
        {
            UserId = ApplicationContext.Instance.UserId,
            DnsName = DefaultDomainName,
        };

        /// <summary>
        /// Serialized as Id; UserId is never serialized.
        /// </summary>
        [JsonProperty("Id")]
        public Guid DomainId { get; set; }
        public string DnsName { get; set; }
        [JsonIgnore]
        public Guid UserId { get; set; }
    }
}
