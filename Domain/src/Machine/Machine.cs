/*
 * Describes a remote desktop's identity, network address, assignment counts and origin, exposed as
 * an IRemoteResource that never counts as an application; IsConnected can only be set from inside,
 * through Connect.
 */
using System;
using Common.Enums;

namespace Domain.Machine;

/// <summary>
/// A remote desktop, built from the machine DTOs; its Hostname is its resource name.
/// </summary>
public class Machine : IRemoteResource
{
    public Guid Id { get; set; }
    public string Hostname { get; set; }
    public string Ip { get; set; }
    public string DNSDomainName { get; set; }
    public bool IsServer { get; set; }
    public int AssignedUserCount { get; set; }
    public int AssignedGroupCount { get; set; }
    public bool IsActive { get; set; }
    public bool IsPooled { get; set; }
    public bool IsAzureJoined { get; set; }
    public MachineOrigin ReportedBy { get; set; }
    public bool IsConnected { get; private set; }

    string IRemoteResource.Name => this.Hostname;
    bool IRemoteResource.IsApplication => false;

    /// <summary>
    /// IsConnected starts false, and nothing in this class sets it back once Connect has turned it
    /// on.
    /// </summary>
    public void Connect()
    {
        this.IsConnected = true;
    }
}
