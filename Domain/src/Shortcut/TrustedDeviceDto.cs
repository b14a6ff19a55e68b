/*
 * Maps the JSON fields TrustedDeviceId and TrustedDeviceExpiringDays onto differently named
 * properties through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace Domain.Shortcut
{
    public class TrustedDeviceDto
    {
        [JsonProperty("TrustedDeviceId")]
        public string? DeviceId { get; set; }

        [JsonProperty("TrustedDeviceExpiringDays")]
        public int DeviceExpirationPeriod { get; set; }
    }
}
