/*
 * A published app as a customer sees it, with its domain name and its user and group counts.
 */
using Application.PublishedApps.Models;

namespace Application.Apps.Models
{
    public class CustomerPublishedAppDto : PublishedAppDto
    {
        public string DomainName { get; set; }
        public int NumberOfGroups { get; set; }
        public int NumberOfUsers { get; set; }
    }
}
