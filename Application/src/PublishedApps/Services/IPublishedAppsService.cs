/*
 * Loads pages of customer published apps, either those assigned to the user or the customer's, by
 * search attributes with cancellation. It also starts an RDP session for a published app with
 * given credentials.
 */
using Application.Dto;
using Domain;
using Domain.PublishedApp;
using System.Threading;
using System.Threading.Tasks;

namespace Application.PublishedApps.Services
{
	public interface IPublishedAppsService
	{
		Task<PaginationResult<CustomerPublishedApp>> LoadAssignedApplicationsAsync(string searchAttributes, CancellationToken cancellationToken);

		Task<PaginationResult<CustomerPublishedApp>> LoadCustomerApplicationsAsync(string searchAttributes, CancellationToken cancellationToken);

		Task StartRdpSessionAsync(PublishedApp application, Credentials credentials);

	}
}
