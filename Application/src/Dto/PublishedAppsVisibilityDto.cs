/*
 * Two flags: whether the user's own published apps and the customer's are shown.
 */
namespace Application.Dto
{
	public class PublishedAppsVisibilityDto
	{
		public bool IsMyAppsVisible { get; set; }
		public bool IsCustomerAppsVisible { get; set; }
	}
}
