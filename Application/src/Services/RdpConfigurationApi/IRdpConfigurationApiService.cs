/*
 * Declares asynchronous operations that read, update and reset RdpConfiguration values per user or
 * per domain, and that list the domains those values can apply to.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Dto;
using Domain.Rdp;

namespace Application.Services.RdpConfigurationApi
{
    public interface IRdpConfigurationApiService
    {
        Task UpdateUserRdpConfigurationAsync(RdpConfiguration configuration);
        Task UpdateDomainsRdpConfigurationAsync(RdpConfiguration configuration, IEnumerable<Guid> domainIds);
        Task ResetRdpConfigurationAsync(Guid domainId);
        /// <summary>
        /// Takes a set of domain ids in one call; the overload above takes a single domain id.
        /// </summary>
        Task ResetRdpConfigurationAsync(IEnumerable<Guid> domainIds);
        Task<DomainShortDataDto> GetAssignedDomainAsync();
        Task<IEnumerable<DomainShortDataDto>> GetCustomerDomainsAsync();
        Task<RdpConfiguration> GetRdpConfigurationForDomainAsync(Guid domainId);
        Task<RdpConfiguration> ReceiveConfigurationForUserAsync(Guid userId);
        Task<RdpConfiguration> ReceiveConfigurationForUserOrDefaultAsync(Guid userId);
    }
}
