/*
 * Copies machine DTOs field by field into the domain Machine, with one overload for each DTO
 * shape.
 */
using Application.Dto;
using Domain.Machine;

namespace Application.Machines.Helpers
{
    public static class MachineMap
    {
        /// <summary>
        /// The user view has no server flag or assignment counts, so this overload leaves those
        /// Machine properties unset.
        /// </summary>
        public static Machine MapToDomain(UserMachineDto dto)
        {
            return new Machine
            {
                Id = dto.Id,
                Hostname = dto.Hostname,
                Ip = dto.Ip,
                DNSDomainName = dto.DNSDomainName,
                IsActive = dto.IsActive,
                IsPooled = dto.IsPooled,
                IsAzureJoined = dto.IsAzureJoined,
                ReportedBy = dto.ReportedBy
            };
        }

        /// <summary>
        /// Only this overload fills IsServer and the user and group counts. The DTO's IP property
        /// feeds Machine.Ip.
        /// </summary>
        public static Machine MapToDomain(CustomerMachineDto dto)
        {
            return new Machine
            {
                Id = dto.Id,
                Hostname = dto.Hostname,
                Ip = dto.IP,
                DNSDomainName = dto.DNSDomainName,
                IsServer = dto.IsServer,
                AssignedUserCount = dto.AssignedUserCount,
                AssignedGroupCount = dto.AssignedGroupCount,
                IsActive = dto.IsActive,
                IsPooled = dto.IsPooled,
                IsAzureJoined = dto.IsAzureJoined,
                ReportedBy = dto.ReportedBy
            };
        }
    }
}
