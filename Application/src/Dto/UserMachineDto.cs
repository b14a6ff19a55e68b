/*
 * A machine of the user's, like CustomerMachineDto but without the server flag and assignment
 * counts; names bind by default matching.
 */
using Common.Enums;
using Newtonsoft.Json;
using System;

namespace Application.Dto
{
    public class UserMachineDto
    {
        public Guid Id { get; set; }
        public string Hostname { get; set; }
        public string Ip { get; set; }

        public string DNSDomainName { get; set; }
        public bool IsActive { get; set; }
        public bool IsPooled { get; set; }
        public bool IsAzureJoined { get; set; }
        public MachineOrigin ReportedBy { get; set; }
    }
}
