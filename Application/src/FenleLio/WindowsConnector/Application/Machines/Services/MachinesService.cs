/*
 * Loads the desktop lists and starts RDP sessions, choosing the API endpoint by role and mapping
 * DTOs to domain `Machine` objects. Personal users are served from the personal endpoint, with
 * active machines capped by their limit. Other users get an empty result unless their domain is
 * activated and they are either Azure users or have at least one sentry. Starting a session takes
 * four steps: the server encrypts the password, returns a connector URI, the adapter connects with
 * the parameters parsed from it, and only then is the machine marked connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Machines.Helpers;
using Application.Machines.Services;
using Application.Rdp;
using Application.Services.MachinesApi;
using Common.Enums;
using Common.Exceptions;
using Domain;
using Domain.Machine;
using Domain.Rdp;

namespace FenleLio.WindowsConnector.Application.Machines.Services
{
    public class MachinesService : IMachinesService
    {
        private readonly Logger _logger;
        private readonly IMachinesApiService _machinesApiService;
        private readonly IRdpConnectorAdapter _connectorAdapter;

        public MachinesService(IMachinesApiService machinesApiService, IRdpConnectorAdapter connectorAdapter)
        {
            _logger = LogManager.GetLogger("Machines");
            _machinesApiService = machinesApiService;
            _connectorAdapter = connectorAdapter;
        }

        public async Task<PaginationResult<Machine>> LoadMyDesktops(Roles role, string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                IEnumerable<UserMachineDto> machinesData = null;
                PaginationInfo pagination = null;

                // True when all of the role's bits fall within `PersonalUser`.
                if (Roles.PersonalUser.HasFlag(role))
                {
                    var userMachines = await _machinesApiService.LoadPersonalUserMachinesAsync(searchAttributes, cancellationToken);

                    machinesData = userMachines.Result;
                    pagination = userMachines.Pagination;

                    // Runs before mapping, so the capped `IsActive` flags are what the mapped
                    // machines receive.
                    EnsureActiveLimitNotExceeded(machinesData);
                }
                else
                {
                    if (ApplicationContext.Instance.UserInfo.DomainStatus != DomainStatus.Activated)
                        return new PaginationResult<Machine>();

                    if (!ApplicationContext.Instance.IsAzureUser && !ApplicationContext.Instance.UserInfo.Sentries.Any())
                        return new PaginationResult<Machine>();

                    // Roles whose bits lie inside `UserRole` get their assigned machines; every
                    // other non-personal role takes the MSP domain endpoint.
                    if (Roles.UserRole.HasFlag(role))
                    {
                        var machines = await _machinesApiService.LoadUserRoleMachinesAsync(searchAttributes, cancellationToken);

                        machinesData = machines.Result;
                        pagination = machines.Pagination;
                    }
                    else
                    {
                        var machines = await _machinesApiService.LoadMspMachinesAsync(searchAttributes, cancellationToken);

                        machinesData = machines.Result;
                        pagination = machines.Pagination;
                    }
                }

                return new PaginationResult<Machine>(machinesData.Select(x => MachineMap.MapToDomain(x)), pagination);
            }
            catch (ApiResponseException)
            {
                // Only API status failures are wrapped; cancellation and other exceptions
                // propagate unchanged.
                throw new Exception("Unable to load machines");
            }
        }

        public async Task<PaginationResult<Machine>> LoadCustomerDesktops(string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                var machines = await _machinesApiService.LoadCustomerMachinesAsync(searchAttributes, cancellationToken);

                return new PaginationResult<Machine>(machines.Result.Select(x => MachineMap.MapToDomain(x)), machines.Pagination);
            }
            catch (ApiResponseException)
            {
                throw new Exception("Unable to load customer machines");
            }
        }

        public async Task StartRdpSessionAsync(Machine machine, Credentials credentials)
        {
            var tag = "StartRdpSession";
            LogHelper.LogDebug(_logger, tag, JsonConvert.SerializeObject(machine));
            LogHelper.LogInfo(_logger, tag, $"Starting RDP session for machine {machine.Id}");
            // The plain password goes to the server, and its encrypted form is what gets sent as
            // `passwordHash`.
            var hashedPassword = await _machinesApiService.SecureEncryptAsync(credentials.Password).ConfigureAwait(false);
            // Licence, rapid-click and offline status codes surface here as exceptions, before any
            // connection attempt.
            var connectorUri = await _machinesApiService.GetConnectorUriAsync(machine.Id, credentials.Username, hashedPassword).ConfigureAwait(false);
            var connectionParameters = RdpConnectionParameters.FromUri(connectorUri);
                LogHelper.LogInfo(_logger, tag, "Establishing connection", new Dictionary<string, object>{{"connectionId", connectionParameters.ConnectionId}});
                
                await _connectorAdapter.EstablishConnectionAsync(connectionParameters).ConfigureAwait(false);

                // Reached only after `EstablishConnectionAsync` completes, so a failed connection
                // leaves the machine's state unchanged.
                machine.Connect();
                LogHelper.LogInfo(_logger, tag, "Connected to machine", new Dictionary<string, object>{{"Id", machine.Id}});
                
        }

        /// <summary>
        /// Walks the machines in order and keeps the first N active ones, where N is the user's
        /// `PersonalMachineLimit`; every later active machine is set inactive. Example with limit 2
        /// and active flags [T,F,T,T]: the count reaches 1, 2, then 3 at the last element, which is
        /// set to false. A limit of 0 deactivates every active machine.
        /// </summary>
        private void EnsureActiveLimitNotExceeded(IEnumerable<UserMachineDto> machinesData)
        {
            var machines = machinesData as UserMachineDto[] ?? machinesData.ToArray();

            var activeMachines = 0;
            for (var i = 0; i < machines.Count(); i++)
            {
                if (machines[i].IsActive)
                {
                    if (++activeMachines > ApplicationContext.Instance.UserInfo.PersonalMachineLimit)
                    {
                        machines[i].IsActive = false;
                    }
                }
            }
        }
    }
}
