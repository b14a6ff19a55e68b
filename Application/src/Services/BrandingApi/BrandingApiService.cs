/*
 * Fetches a domain's branding with a GET whose relative path is resolved against the shared
 * client's base address.
 */
namespace Application.Services.BrandingApi
{
    using System;
    using System.Net.Http;
    using Common.Network;
    using Dto;
    using Newtonsoft.Json;
    using System.Threading.Tasks;

    public sealed class BrandingApiService : IBrandingApiService
    {
        private readonly HttpClientProvider _httpClientProvider;

        public BrandingApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<BrandingDto> GetBrandingAsync(Guid domainId)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, $"api/Company/GetNativeBranding?domainId={domainId}");
            using var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // The body is read before the status check but used only on success. Any non-success
            // status gives null rather than an exception, and a malformed success body throws from
            // JsonConvert.
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<BrandingDto>(jsonString);
            }

            return null;
        }
    }
}
