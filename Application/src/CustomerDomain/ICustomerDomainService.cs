/*
 * Contract for loading one page of customer domains by search attributes, returning domain objects
 * with pagination info and accepting cancellation.
 */
using Application.Dto;
using Domain;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CustomerDomain
{
    public interface ICustomerDomainService
    {
        Task<PaginationResult<Domain.CustomerDomain.CustomerDomain>> LoadCustomerDomains(string searchAttributes, CancellationToken cancellationToken);
    }
}
