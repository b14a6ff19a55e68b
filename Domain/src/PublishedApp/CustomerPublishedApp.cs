/*
 * Extends PublishedApp with a domain name and counts of groups and users.
 */
namespace Domain.PublishedApp;

public class CustomerPublishedApp : PublishedApp
{
    public string DomainName { get; set; }
    public int NumberOfGroups { get; set; }
    public int NumberOfUsers { get; set; }
}
