/*
 * A customer's domain with its user, machine and application counts, its origin, and flags for app
 * publishing and sentries.
 */
using System;
using Common.Enums;

namespace Domain.CustomerDomain;

public class CustomerDomain
{
    public Guid Id { get; set; }
    public string DomainName { get; set; }
    public int UsersCount { get; set; }
    public int MachinesCount { get; set; }
    public int ApplicationsCount { get; set; }
    public bool IsAppPublishingEnabled { get; set; }
    public DomainOrigin DomainOrigin { get; set; }
    public bool HasSentries { get; set; }
}
