/*
 * Base for the API clients. It sends requests through the provider's shared `HttpClient` and turns
 * non-success responses into `ApiResponseException`, or passes them to a caller hook. Response
 * bodies are deserialized from JSON, with dates converted to UTC. Paginated calls also read the
 * "X-Pagination" header; when it is missing, page 1 with size 10 is assumed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Common.Exceptions;
using Common.Network;
using Domain;
using Newtonsoft.Json;

namespace FenleLio.WindowsConnector.Application.Services.MachinesApi
{
    public abstract class BaseApiService
    {
        protected BaseApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
            // With `DateTimeZoneHandling.Utc`, deserialized `DateTime` values are converted to
            // UTC.
            _serializer = new JsonSerializer
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };
        }

        protected async Task<PaginationResult<T>> GetPaginationResultAsync<T>(HttpRequestMessage requestMessage, CancellationToken cancellationToken, Action<HttpResponseMessage> onError = null)
        {
            var response = await GetResponseAsync(requestMessage, cancellationToken, onError).ConfigureAwait(false);

            var content = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            return new PaginationResult<T>(DeserializeContent<IEnumerable<T>>(content), GetPaginationInfo(response));
        }

        protected async Task<T> GetResultAsync<T>(HttpRequestMessage requestMessage, CancellationToken cancellationToken, Action<HttpResponseMessage> onError = null)
        {
            var response = await GetResponseAsync(requestMessage, cancellationToken, onError).ConfigureAwait(false);

            var content = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            return DeserializeContent<T>(content);
        }

        private async Task<HttpResponseMessage> GetResponseAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken, Action<HttpResponseMessage> onError = null)
        {
            // The token is checked only here and is not passed to `SendAsync`, so cancelling after
            // the request starts does not stop it.
            if (cancellationToken.IsCancellationRequested)
            {
                // Callers see `CheckoutException`, not `OperationCanceledException`.
                throw CheckoutException.Canceled;
            }

            var response = await _httpClientProvider.Client.SendAsync(requestMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                if (onError == null)
                {
                    var code = response.StatusCode;

                    // The error message is the response body when present, otherwise the reason
                    // phrase.
                    var content = response.Content == null ? response.ReasonPhrase : await response.Content.ReadAsStringAsync();

                    throw new ApiResponseException(code, content);
                }
                
                // If the hook returns without throwing, the failed response is still returned and
                // its body deserialized as a normal result.
                onError(response);
            }
                
            return response;
        }

        private T DeserializeContent<T>(Stream stream)
        {
            // Disposing the readers also disposes the response stream.
            using (var sr = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                return _serializer.Deserialize<T>(jsonTextReader);
            }
        }

        private PaginationInfo GetPaginationInfo(HttpResponseMessage response)
        {
            // The header holds a JSON object, and only its first value is read.
            if (response.Headers.TryGetValues("X-Pagination", out var pagingHeaderValues))
            {
                return JsonConvert.DeserializeObject<PaginationInfo>(pagingHeaderValues.First());
            }

            return new PaginationInfo
            {
                CurrentPage = 1,
                PageSize = 10
            };
        }

        protected readonly JsonSerializer _serializer;

        protected readonly HttpClientProvider _httpClientProvider;
    }
}
