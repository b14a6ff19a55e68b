/*
 * Wraps the machine, domain and published-app API calls with a local MonkeyCache (LiteDB) Barrel,
 * so a repeated request from the same user within eight minutes is served from disk. Each Load
 * method appends the caller's search string to a fixed path and passes the request to
 * GetCachedPaginationResultAsync. That method hands a sender closure to GetDataAsync, which builds
 * a key from the current user id and the request URI, returns an unexpired entry if one exists,
 * and otherwise sends the request and stores the result. The constructor configures the static
 * Barrel before first using Barrel.Current. The encryption and connector-URI calls always go to
 * the server.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Application.Context;
using Application.Dto;
using Application.PublishedApps.Models;
using Common.Exceptions;
using Common.Network;
using MonkeyCache.LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using FenleLio.WindowsConnector.Application.Helpers;
using FenleLio.WindowsConnector.Application.Services.MachinesApi;

namespace Application.Services.MachinesApi
{
    public class CachedMachinesApiService : BaseApiService, ICachedMachinesApiService
    {
        /// <summary>
        /// Lifetime applied to every entry when it is saved; an entry expires eight minutes after
        /// it was fetched, however often it is read.
        /// </summary>
        private readonly TimeSpan _expirationPeriod;

        public CachedMachinesApiService(
            HttpClientProvider clientProvider, 
            IApplicationIdService appIdService) 
            : base(clientProvider)
        {
            _expirationPeriod = TimeSpan.FromMinutes(8);
            // Runs after the period is set and before any request, so the Barrel identity and key
            // are in place before the first read or write.
            InitCache(appIdService);
        }

        /// <summary>
        /// Sends the text in the URL query and is not cached; SecureEncryptAsync posts the same
        /// text as a JSON body to the same path.
        /// </summary>
        [Obsolete]
        public async Task<string> EncryptAsync(string text)
        {
            string query = "?text=" + HttpUtility.UrlEncode(text);
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, "api/encryption/encrypt" + query);
            return await GetResultAsync<string>(requestMessage, CancellationToken.None, null);
        }

        /// <summary>
        /// Not cached. machineId goes in as a plain GUID string, and appName is added only when
        /// applicationName is not null, so an empty string still adds an empty "&amp;appName=".
        /// </summary>
        public async Task<Uri> GetConnectorUriAsync(Guid machineId, string userLogin, string passwordHash, string applicationName = null)
        {
            // Login, hash and app name are URL encoded, so no value can change the query.
            string requestApi = $"?machineId={machineId}&userLogin={HttpUtility.UrlEncode(userLogin)}&passwordHash={HttpUtility.UrlEncode(passwordHash)}";
            if (applicationName != null)
            {
                requestApi += "&appName=" + HttpUtility.UrlEncode(applicationName);
            }

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, "api/connectors/getconnectoruri" + requestApi);

            // The callback turns 403 into NotEnoghLicencesException and 406 into
            // RapidClicksNotAcceptableException; any other status goes through
            // EnsureSuccessStatusCode, which throws for codes outside 2xx.
            var result = await GetResultAsync<object>(requestMessage, CancellationToken.None, resp =>
            {
                switch (resp.StatusCode)
                {
                    case HttpStatusCode.Forbidden:
                        throw new NotEnoghLicencesException();
                    case HttpStatusCode.NotAcceptable:
                        throw new RapidClicksNotAcceptableException();
                    default:
                        resp.EnsureSuccessStatusCode();
                        break;
                }
            }).ConfigureAwait(false);

            // Expects the response text to be a JSON object with a "connectorUri" string; if that
            // property is missing, the cast gives null and the Uri constructor throws.
            return new Uri((string)JObject.Parse(result.ToString())["connectorUri"]);
        }

        public async Task<bool> HasMachinesAsync(CancellationToken cancellationToken)
        {
            var userRole = ApplicationContext.Instance.UserRole;
            // Only personal users need a server check; every other role is answered true with no
            // request.
            if (!RolesHelper.IsPersonalUser(userRole))
            {
                return true;
            }

            // Passing null as the search string requests the bare PersonalMachines path, so this
            // shares a cache entry with any other unfiltered personal-machines load by the same
            // user.
            var resultList = await LoadPersonalUserMachinesAsync(null, cancellationToken).ConfigureAwait(false);
            return resultList.Result.Any();
        }

        public async Task<PaginationResult<PublishedAppDto>> LoadAssignedPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            // searchAttributes is appended as given, so it must already carry its leading "?" and
            // encoding; null yields the bare path. Each distinct string becomes a separate cache
            // entry.
            var requestApi = @"api/v2/MachinesApplications/GetAssignedPublishedApplications" + searchAttributes;
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestApi);
            return await GetCachedPaginationResultAsync<PublishedAppDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<CustomerDomainDto>> LoadCustomerDomainsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestApi = @"api/v2/Domains/GetCustomerDomains" + searchAttributes;
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestApi);
            return await GetCachedPaginationResultAsync<CustomerDomainDto>(requestMessage, cancellationToken);   
        }

        public async Task<PaginationResult<CustomerMachineDto>> LoadCustomerMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestApi = @"api/v2/machines/CustomerDomainMachines" + searchAttributes;
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestApi);
            return await GetCachedPaginationResultAsync<CustomerMachineDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<Apps.Models.CustomerPublishedAppDto>> LoadCustomerPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestApi = "api/v2/MachinesApplications/GetCustomerPublishedApplications" + searchAttributes;
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestApi);
            return await GetCachedPaginationResultAsync<Apps.Models.CustomerPublishedAppDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<UserMachineDto>> LoadMspMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestApi = $"api/v2/Machines/DomainMachines" + searchAttributes;
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestApi);
            return await GetCachedPaginationResultAsync<UserMachineDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<UserMachineDto>> LoadPersonalUserMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestApi = @"api/v2/Machines/PersonalMachines" + searchAttributes;
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestApi);
            return await GetCachedPaginationResultAsync<UserMachineDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<UserMachineDto>> LoadUserRoleMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestApi = @"api/v2/Machines/AssignedMachines" + searchAttributes;

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestApi);
            return await GetCachedPaginationResultAsync<UserMachineDto>(requestMessage, cancellationToken);
        }

        public async Task<string> SecureEncryptAsync(string text)
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, "api/encryption/encrypt");
            var content = JsonConvert.SerializeObject(text);
            requestMessage.Content = new StringContent(content, Encoding.UTF8, "application/json");
            return await GetResultAsync<string>(requestMessage, CancellationToken.None, null);
        }

        public void ClearCache()
        {
            // Empties the whole Barrel for this application id, including entries cached for other
            // users.
            Barrel.Current.EmptyAll();
        }

        protected async Task<PaginationResult<T>> GetCachedPaginationResultAsync<T>(HttpRequestMessage requestMessage, CancellationToken cancellationToken, Action<HttpResponseMessage> onError = null)
        {
            // The local function captures the token and error handler, so GetDataAsync needs only
            // a one-argument sender; a cache hit never looks at the token.
            Task<PaginationResult<T>> SendRequestFunc(HttpRequestMessage message)
            {
                return GetPaginationResultAsync<T>(message, cancellationToken, onError);
            }

            return await GetDataAsync(requestMessage, SendRequestFunc);
        }

        protected async Task<T> GetCachedResultAsync<T>(HttpRequestMessage requestMessage, CancellationToken cancellationToken, Action<HttpResponseMessage> onError = null)
        {
            Task<T> SendRequestFunc(HttpRequestMessage message)
            {
                return GetResultAsync<T>(message, cancellationToken, onError);
            }

            return await GetDataAsync(requestMessage, SendRequestFunc);
        }

        /// <summary>
        /// Shared by both cached helpers. If sendRequestFunc throws, the exception propagates and
        /// nothing is stored, so the next call retries the server.
        /// </summary>
        private async Task<T> GetDataAsync<T>(HttpRequestMessage requestMessage, Func<HttpRequestMessage, Task<T>> sendRequestFunc)
        {
            string cacheKey = MakeCacheKey(requestMessage.RequestUri);
            if (TryGetFromCache(cacheKey, out T data))
            {
                return data;
            }
            data = await sendRequestFunc(requestMessage);
            SaveToCache(data, cacheKey);
            return data;
        }

        private static string MakeCacheKey(Uri requestUri)
        {
            // The user id prefix keeps users' entries apart. Spaces become %20, for example
            // "42_api/v2/Machines/AssignedMachines?q=a%20b".
            return $"{ApplicationContext.Instance.UserInfo.Id}_{requestUri.ToString().Replace(" ", "%20")}";
        }

        private void SaveToCache<T>(T data, string cacheKey)
        {
            // The expiry is counted from this save, not from the original request.
            Barrel.Current.Add(cacheKey, data, _expirationPeriod);
        }

        /// <summary>
        /// On a miss, data stays at its default and false is returned. Get&lt;T&gt; reads the entry
        /// back as the type the caller asks for.
        /// </summary>
        private bool TryGetFromCache<T>(string cacheKey, out T data)
        {
            data = default;
            bool exists = Barrel.Current.Exists(cacheKey);
            // Only an existing, unexpired entry is returned.
            bool notExpired = !Barrel.Current.IsExpired(cacheKey);
            if (exists && notExpired)
            {
                data = Barrel.Current.Get<T>(cacheKey);
                return true;
            }
            return false;
        }

        private void InitCache(IApplicationIdService appIdService)
        {
            // Scopes the Barrel store by the id from appIdService, so different application ids
            // keep separate caches.
            Barrel.ApplicationId = "LorsaFen_Native_Connector_" + appIdService.GetApplicationId();
            Barrel.EncryptionKey = "<CACHE_ENCRYPTION_KEY>";

            // Drops entries that expired in earlier runs; unexpired ones survive and can be served
            // straight away.
            Barrel.Current.EmptyExpired();
        }
    }
}
