/*
 * Describes a published application and exposes it through IRemoteResource by explicit members,
 * mapping ResourceId to Id and always reporting itself as an application.
 */
using System;

namespace Domain.PublishedApp;

public class PublishedApp : IRemoteResource
{
    public Guid ResourceId { get; set; }
    public string Name { get; set; }
    public string PooledGroupName { get; set; }
    public ImageResource Icon { get; set; }
    public bool IsActive { get; set; }
    public bool CanCreateShortcut { get; set; }

    string IRemoteResource.Name => this.Name;
    Guid IRemoteResource.Id => this.ResourceId;
    bool IRemoteResource.IsApplication => true;
}
