/*
 * Concrete client for the machine, published-app, domain and encryption endpoints, built on
 * `BaseApiService`. The list methods append `searchAttributes` raw to a relative path, so callers
 * supply the leading "?" and any encoding; null adds nothing. Requests use relative paths, so they
 * resolve against whatever base address the provider's client has. `GetConnectorUriAsync` maps
 * specific status codes to domain exceptions before the generic error handling runs.
 */
using System;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Application.Services.MachinesApi;
using Common.Network;
using Application.Dto;
using Common.Exceptions;
using Application;
using Application.PublishedApps.Models;
using FenleLio.WindowsConnector.Application.Helpers;
using Application.Context;
using Application.Apps.Models;
using Application.Services;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Web;

namespace FenleLio.WindowsConnector.Application.Services.MachinesApi
{
    public class MachinesApiService : BaseApiService, IMachinesApiService
    {
        public MachinesApiService(HttpClientProvider clientProvider) :base(clientProvider)
        {
        }


        [Obsolete]
        public async Task<string> EncryptAsync(string text)
        {
            // Sends the text in the query string of a GET; `SecureEncryptAsync` sends it in a POST
            // body instead.
            string queryString = $"?text={HttpUtility.UrlEncode(text)}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"api/encryption/encrypt{queryString}");

            return await GetResultAsync<string>(requestMessage, CancellationToken.None);
        }

        public async Task<Uri> GetConnectorUriAsync(Guid machineId, string userLogin, string passwordHash, string applicationName = null)
        {
            // The GUID's default format needs no encoding; login and hash are URL-encoded so
            // characters such as "&" or "+" survive.
            string queryString = $"?machineId={machineId}&userLogin={HttpUtility.UrlEncode(userLogin)}&passwordHash={HttpUtility.UrlEncode(passwordHash)}";

            if (applicationName != null)
            {
                queryString += $"&appName={HttpUtility.UrlEncode(applicationName)}";
            }

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"api/connectors/getconnectoruri{queryString}");

            // The body is deserialized to a Json.NET object, turned back into a string, parsed
            // again, and its "connectorUri" property is read. If that property is missing, the
            // cast yields null and `new Uri` throws `ArgumentNullException`.
            var connectorUri = JObject.Parse((await GetResultAsync<object>(requestMessage, CancellationToken.None, (resp) =>
            {
                // The hook runs only on non-success codes: 403 means not enough licences, 406
                // means clicks came too quickly, and 405 means the machine is offline. Any other
                // code makes `EnsureSuccessStatusCode` throw `HttpRequestException`, so no failed
                // response reaches the parse.
                switch (resp.StatusCode)
                {
                    case HttpStatusCode.Forbidden:
                        throw new NotEnoghLicencesException();
                    case HttpStatusCode.NotAcceptable:
                        throw new RapidClicksNotAcceptableException();
                    case HttpStatusCode.MethodNotAllowed:
                        throw new MachineIsOfflineException();
                    default:
                        resp.EnsureSuccessStatusCode();
                        break;
                }

            })).ToString())["connectorUri"];

            return new Uri((string)connectorUri);
        }

        public async Task<bool> HasMachinesAsync(CancellationToken cancellationToken)
        {
            // Non-personal users are assumed to have machines, and no request is made.
            if (!ApplicationContext.Instance.UserRole.IsPersonalUser())
            {
                return true;
            }

            // A null filter requests the endpoint with no query, and only the returned page is
            // checked.
            var machines = await LoadPersonalUserMachinesAsync(null, cancellationToken).ConfigureAwait(false);

            return machines.Result.Any();
        }

        public async Task<PaginationResult<PublishedAppDto>> LoadAssignedPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = $"api/v2/MachinesApplications/GetAssignedPublishedApplications{searchAttributes}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await GetPaginationResultAsync<PublishedAppDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<CustomerDomainDto>> LoadCustomerDomainsAsync(
            string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = $"api/v2/Domains/GetCustomerDomains{searchAttributes}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await GetPaginationResultAsync<CustomerDomainDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<CustomerMachineDto>> LoadCustomerMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = $"api/v2/machines/CustomerDomainMachines{searchAttributes}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await GetPaginationResultAsync<CustomerMachineDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<CustomerPublishedAppDto>> LoadCustomerPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = $"api/v2/MachinesApplications/GetCustomerPublishedApplications{searchAttributes}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await GetPaginationResultAsync<CustomerPublishedAppDto>(requestMessage, cancellationToken);
        }

        public async Task<PaginationResult<UserMachineDto>> LoadMspMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = $"api/v2/Machines/DomainMachines{searchAttributes}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await GetPaginationResultAsync<UserMachineDto>(requestMessage, cancellationToken);
        }
 
        public async Task<PaginationResult<UserMachineDto>> LoadPersonalUserMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = $"api/v2/Machines/PersonalMachines{searchAttributes}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await GetPaginationResultAsync<UserMachineDto>(requestMessage, cancellationToken);
        }
 
        public async Task<PaginationResult<UserMachineDto>> LoadUserRoleMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = $"api/v2/Machines/AssignedMachines{searchAttributes}";

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await GetPaginationResultAsync<UserMachineDto>(requestMessage, cancellationToken);
        }

        public async Task<string> SecureEncryptAsync(string text)
        {
            // POST body carrying the text as a JSON string literal: abc is sent as "abc" with
            // quotes.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"api/encryption/encrypt");

            requestMessage.Content = new StringContent(JsonConvert.SerializeObject(text), Encoding.UTF8, "application/json");

            // The response body is expected to be a JSON string holding the encrypted value.
            return await GetResultAsync<string>(requestMessage, CancellationToken.None);
        }
    }
}
