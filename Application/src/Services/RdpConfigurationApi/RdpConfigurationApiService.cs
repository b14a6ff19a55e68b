/*
 * Sends RDP configuration reads and updates for domains and users over the HttpClient from
 * HttpClientProvider, with no caching. Each method builds one request and sends it. A non-success
 * status throws ApiResponseException, carrying either the reason phrase or the response body
 * depending on the method. Successful bodies are read with Newtonsoft.Json. The single-domain
 * reset delegates to the list overload, and ReceiveConfigurationForUserOrDefaultAsync wraps the
 * user read, turning any exception into a full-screen-all-monitors configuration.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Application.Dto;
using Application.Helpers;
using AutoMapper;
using Common.Exceptions;
using Common.Network;
using Domain.Rdp;
using Newtonsoft.Json;
using NLog;
using FenleLio.WindowsConnector.Application.Services.MachinesApi;

namespace Application.Services.RdpConfigurationApi
{
    public class RdpConfigurationApiService : IRdpConfigurationApiService
    {
        private readonly HttpClientProvider _httpClientProvider;

        public RdpConfigurationApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        /// <summary>
        /// Returns one domain summary restricted to active domains; a "null" or empty body gives a
        /// null result rather than an exception.
        /// </summary>
        public async Task<DomainShortDataDto> GetAssignedDomainAsync()
        {
            var endpointRequest = "api/Domains/GetDomainShortData" + "?&onlyActiveDomains=true";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, endpointRequest);
            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<DomainShortDataDto>(result);
            }
            else
            {
                throw new ApiResponseException(response.StatusCode, response?.ReasonPhrase);
            }
        }

        /// <summary>
        /// Same pattern as GetAssignedDomainAsync, but it asks for short data for all active
        /// customer domains and reads a collection.
        /// </summary>
        public async Task<IEnumerable<DomainShortDataDto>> GetCustomerDomainsAsync()
        {
            var endpointRequest = "api/Domains/GetCustomerDomains" + "?onlyShortData=true&onlyActiveDomains=true";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, endpointRequest);
            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<IEnumerable<DomainShortDataDto>>(result);
            }
            else
            {
                throw new ApiResponseException(response.StatusCode, response?.ReasonPhrase);
            }
        }

        public async Task UpdateDomainsRdpConfigurationAsync(RdpConfiguration configuration, IEnumerable<Guid> domainIds)
        {
            // Serialized with the property names as written, e.g.
            // {"Configuration":{...},"DomainIds":["…","…"]}.
            var bodyPart = new { Configuration = configuration, DomainIds = domainIds };
            string updateBody = JsonConvert.SerializeObject(bodyPart);

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, "api/Connectors/UpdateRdpConfigsForDomains");
            requestMessage.Content = new StringContent(updateBody, Encoding.UTF8, "application/json");

            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }
        }

        /// <summary>
        /// On failure, the exception carries the response body text, or an empty string when there
        /// is no content, rather than the reason phrase.
        /// </summary>
        public async Task UpdateUserRdpConfigurationAsync(RdpConfiguration configuration)
        {
            string updateBody = JsonConvert.SerializeObject(configuration);

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, "api/Connectors/UpdateUserRdpConfigs");
            requestMessage.Content = new StringContent(updateBody, Encoding.UTF8, "application/json");

            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var content = response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty;
                throw new ApiResponseException(response.StatusCode, content);
            }
        }

        public Task ResetRdpConfigurationAsync(Guid domainId)
        {
            // Wraps the id in a one-element array so single and bulk resets send the same request
            // shape.
            return ResetRdpConfigurationAsync(new []{ domainId });
        }

        public async Task ResetRdpConfigurationAsync(IEnumerable<Guid> domainIds)
        {
            // The body is a bare JSON array of GUID strings.
            string updateBody = JsonConvert.SerializeObject(domainIds);

            // The leading slash makes this path resolve from the root of the client's base address
            // host, while the paths without one resolve relative to the base address path.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, "/api/Connectors/ResetRdpConfiguration");
            requestMessage.Content = new StringContent(updateBody, Encoding.UTF8, "application/json");

            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }
        }

        public async Task<RdpConfiguration> GetRdpConfigurationForDomainAsync(Guid domainId)
        {
            var endpointRequest = $"api/Connectors/GetRdpConfigurationForDomain?domainId={domainId}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, endpointRequest);
            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var content = response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty;
                throw new ApiResponseException(response.StatusCode, content);
            }

            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // A "null" or empty body falls back to PrepareDefaultConfiguration, not to an empty
            // instance.
            return JsonConvert.DeserializeObject<RdpConfiguration>(result) ??
                   RdpConfiguration.PrepareDefaultConfiguration();
        }

        public async Task<RdpConfiguration> ReceiveConfigurationForUserAsync(Guid userId)
        {
            var endPoint = $"api/Connectors/GetRdpSessionConfiguration?userId={userId}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, endPoint);
            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var content = response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty;
                throw new ApiResponseException(response.StatusCode, content);
            }

            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // The anonymous template fixes the expected shape {"rdpConfiguration": {...}};
            // Newtonsoft matches the name case-insensitively, so "RdpConfiguration" also binds.
            var answer = new { rdpConfiguration = default(RdpConfiguration) };
            answer = JsonConvert.DeserializeAnonymousType(result, answer);

            // A missing or null property yields a plain new RdpConfiguration, unlike the domain
            // read above, which uses PrepareDefaultConfiguration.
            return answer.rdpConfiguration ?? new RdpConfiguration();
        }

        /// <summary>
        /// Any exception, whether from the network, deserialization or ApiResponseException, yields
        /// a new configuration with ScreenMode set to FullScreenAllMonitors and every other
        /// property at its default.
        /// </summary>
        public async Task<RdpConfiguration> ReceiveConfigurationForUserOrDefaultAsync(Guid userId)
        {
            try
            {
                return await ReceiveConfigurationForUserAsync(userId);
            }
            catch (Exception )
            {
                return new RdpConfiguration { ScreenMode = ScreenMode.FullScreenAllMonitors };
            }
        }

    }
}
