/*
 * Holds the user, app, device and remote machine identifiers as settable properties.
 */
using System;

namespace Domain.Shortcut
{
    public class ShortcutData
    {
        public string? Username { get; set; }
        public string? AppName { get; set; }
        public Guid RemoteMachineId { get; set; }
        public string? DeviceId { get; set; }
    }
}
