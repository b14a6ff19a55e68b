/*
 * Relative API paths for machine, domain and published-application lists. They have no host and no
 * leading slash, so callers must join them to a base address.
 */
namespace Common
{
    public static class MachinesApiResources
    {
        public const string AssignedMachinesUri = "api/v2/Machines/AssignedMachines";
        /// <summary>
        /// The path casing is kept exactly as written.
        /// </summary>
        public const string CustomerDomainMachinesUrl = "api/v2/machines/CustomerDomainMachines";
        public const string DomainMachinesUri = "api/v2/Machines/DomainMachines";
        public const string PersonalUserMachinesUri = "api/v2/Machines/PersonalMachines";
        public const string CustomerDomainsUri = "api/v2/Domains/GetCustomerDomains";
        public const string AssignedPublishedAppsUri = "api/v2/MachinesApplications/GetAssignedPublishedApplications";
        public const string CustomerPublishedAppsUri = "api/v2/MachinesApplications/GetCustomerPublishedApplications";
    }
}
