using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Apps.Models;
using Application.Dto;
using Application.PublishedApps.Models;

namespace Application.Services.MachinesApi
{
    /// <summary>
    /// Wraps the server endpoints that list machines, domains and published apps for the current
    /// user, and builds connector URIs. Each list method takes a search string and a cancellation
    /// token and returns one page of results in a PaginationResult.
    /// </summary>
    public interface IMachinesApiService
    {
        /// <summary>
        /// Loads machines for the MSP.
        /// </summary>
        /// <returns>
        /// The list of <see cref="UserMachineDto"/> objects.
        /// </returns>
        Task<PaginationResult<UserMachineDto>> LoadMspMachinesAsync(
            string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// Loads machines for the <see cref="UserRoleType.User"/> role.
        /// Machines will be loaded if they are not assigned to any Kerberized application.
        /// </summary>
        Task<PaginationResult<UserMachineDto>> LoadPersonalUserMachinesAsync(
            string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// Tries to find out does current user have any machine.
        /// </summary>
        Task<bool> HasMachinesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Loads user machines for the specified role.
        /// </summary>
        /// <returns>
        /// The list of user machines.
        /// </returns>
        /// <exception cref="HttpRequestException">
        /// The exception which is thrown if the server responds
        /// with a non-success status code.
        /// </exception>
        Task<PaginationResult<UserMachineDto>> LoadUserRoleMachinesAsync(
            string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// Loads machines for the Customer role.
        /// </summary>
        /// <returns>
        /// The list of machines.
        /// </returns>
        /// <exception cref="HttpRequestException">
        /// The exception which is thrown if the server responds
        /// with a non-success status code.
        /// </exception>
        Task<PaginationResult<CustomerMachineDto>> LoadCustomerMachinesAsync(
            string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// Loads domains for the customer.
        /// </summary>
        /// <returns>
        /// The list of domains.
        /// </returns>
        Task<PaginationResult<CustomerDomainDto>> LoadCustomerDomainsAsync(
            string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// Loads published apps assigned to the current user or to the current
        /// user's policies.
        /// </summary>
        /// <returns>
        /// The list of published apps.
        /// </returns>
        Task<PaginationResult<PublishedAppDto>> LoadAssignedPublishedAppsAsync(
            string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// Loads <see cref="CustomerPublishedAppDto"/>.
        /// </summary>
        /// <returns>
        /// Customer's published applications
        /// </returns>
        Task<PaginationResult<CustomerPublishedAppDto>> LoadCustomerPublishedAppsAsync(
            string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// Gets an URI to a connector server with all required parameters
        /// for connecting to the specified machine.
        /// </summary>
        /// <param name="machineId">
        /// An id of the machine to which the user wants to connect.
        /// </param>
        /// <param name="userLogin">
        /// An user login.
        /// </param>
        /// <param name="passwordHash">
        /// A password hash.
        /// </param>
        /// <param name="applicationName">
        /// A name of a Kerberized application to start during a connection.
        /// </param>
        /// <returns>
        /// The <see cref="Uri"/> object.
        /// </returns>
        Task<Uri> GetConnectorUriAsync(Guid machineId,
                                       string userLogin, string passwordHash, string applicationName = null);

        /// <summary>
        /// Kept only so existing callers still compile; the attribute makes every use raise a
        /// compiler warning. New code must call SecureEncryptAsync instead.
        /// </summary>
        [System.Obsolete("This method breaks security and should not be used. Use 'SecureEncrypt' instead")]
        Task<string> EncryptAsync(string text);

        /// <summary>
        /// Encrypts the given text through the server and returns the encrypted form as a string;
        /// this is the replacement named by the obsolete EncryptAsync.
        /// </summary>
        Task<string> SecureEncryptAsync(string text);
    }
}
