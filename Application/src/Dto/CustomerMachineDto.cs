/*
 * A machine in a customer domain as the server describes it: host, address, assignment counts and
 * state flags. With no JsonProperty attributes, names bind through Newtonsoft's default
 * case-insensitive matching.
 */
using Common.Enums;
using Newtonsoft.Json;
using System;

namespace Application.Dto
{
    public class CustomerMachineDto
    {
        public Guid Id { get; set; }
        public string Hostname { get; set; }
        public string IP { get; set; }
        
        public string DNSDomainName { get; set; }
        public bool IsServer { get; set; }
        public int AssignedUserCount { get; set; }
        public int AssignedGroupCount { get; set; }
        public bool IsActive { get; set; }
        public bool IsPooled { get; set; }
        public bool IsAzureJoined { get; set; }
        public MachineOrigin ReportedBy { get; set; }
    }
}
