/*
 * Serves the published-app lists and starts app sessions. Both loaders ask the machines API for a
 * page of apps. They map each DTO to CustomerPublishedApp with a mapper built once in the
 * constructor, and they keep the API's pagination data unchanged. Starting a session first
 * encrypts the password through the API. It then gets a connector URI for the app and hands the
 * parameters parsed from that URI to the RDP connector adapter.
 */
using Application.Apps.Models;
using Application.Dto;
using Application.PublishedApps.Models;
using Application.Rdp;
using Application.Services.MachinesApi;
using AutoMapper;
using Common.Exceptions;
using Domain;
using Domain.PublishedApp;
using Domain.Rdp;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Application.PublishedApps.Services
{
    /// <summary>
    /// Loads assigned and customer apps and maps them to the domain model, as CustomerDomainService
    /// does for domains; starts an app's session like MachinesService starts a desktop.
    /// </summary>
    public class PublishedAppsService : IPublishedAppsService
    {
        private readonly IMapper _mapper;
        private readonly IMachinesApiService _machinesApiService;
        private readonly IRdpConnectorAdapter _connectorAdapter;

        public PublishedAppsService(IMachinesApiService machinesApiService, IRdpConnectorAdapter connectorAdapter)
        {
            _machinesApiService = machinesApiService;
            _connectorAdapter = connectorAdapter;

            // Both maps match properties by name. The customer DTO's domain name and counts reach
            // CustomerPublishedApp only where that class has properties with the same names.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<PublishedAppDto, CustomerPublishedApp>();
                cfg.CreateMap<CustomerPublishedAppDto, CustomerPublishedApp>();
            });

            _mapper = config.CreateMapper();
        }

        public async Task<PaginationResult<CustomerPublishedApp>> LoadAssignedApplicationsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                var apps = await _machinesApiService.LoadAssignedPublishedAppsAsync(searchAttributes, cancellationToken);

                // An API failure arrives as ApiResponseException and is replaced below by a plain
                // Exception with a fixed message. Any other exception passes through unchanged.
                return new PaginationResult<CustomerPublishedApp>(_mapper.Map<List<CustomerPublishedApp>>(apps.Result), apps.Pagination);
            }
            catch (ApiResponseException)
            {
                throw new Exception("Unable to load assigned applications");
            }
        }

        public async Task<PaginationResult<CustomerPublishedApp>> LoadCustomerApplicationsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                var apps = await _machinesApiService.LoadCustomerPublishedAppsAsync(searchAttributes, cancellationToken);

                return new PaginationResult<CustomerPublishedApp>(_mapper.Map<List<CustomerPublishedApp>>(apps.Result), apps.Pagination);
            }
            catch (ApiResponseException)
            {
                throw new Exception("Unable to load customer applications");
            }
        }

        /// <summary>
        /// The app's resource id goes as the machine id and its name as the application name.
        /// </summary>
        public async Task StartRdpSessionAsync(PublishedApp application, Credentials credentials)
        {
            // The order is required: the connector URI request takes the encrypted password that
            // this first call returns. ConfigureAwait(false) lets both continuations run without
            // returning to the caller's synchronization context.
            var hashedPassword = await _machinesApiService.SecureEncryptAsync(credentials.Password).ConfigureAwait(false);
            var connectorUri = await _machinesApiService.GetConnectorUriAsync(application.ResourceId, credentials.Username, hashedPassword, application.Name).ConfigureAwait(false);

            await _connectorAdapter.EstablishConnectionAsync(RdpConnectionParameters.FromUri(connectorUri)).ConfigureAwait(false);
        }
    }
}
