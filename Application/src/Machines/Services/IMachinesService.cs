/*
 * Loads pages of the user's own desktops, filtered by role, and of customer desktops, both with
 * cancellation, and starts an RDP session to a chosen machine with given credentials.
 */
using Application.Dto;
using Common.Enums;
using Domain;
using Domain.Machine;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Machines.Services
{
    public interface IMachinesService
    {
        Task<PaginationResult<Machine>> LoadMyDesktops(Roles role, string searchAttributes, CancellationToken cancellationToken);
        Task<PaginationResult<Machine>> LoadCustomerDesktops(string searchAttributes,CancellationToken cancellationToken);
        Task StartRdpSessionAsync(Machine machine, Credentials credentials);
    }
}
