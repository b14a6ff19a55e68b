using System;
using Application.Converters;
using Newtonsoft.Json;

namespace Application.PublishedApps.Models
{
    public class PublishedAppDto
    {
        public Guid ResourceId { get; set; }
        public string Name { get; set; }
        public string PooledGroupName { get; set; }

        /// <summary>
        /// Base64 on the wire; a value that does not decode becomes null.
        /// </summary>
        [JsonConverter(typeof(Base64Converter))]
        public byte[] Icon { get; set; }
        public bool IsActive { get; set; }
        public bool CanCreateShortcut { get; set; }
    }
}
