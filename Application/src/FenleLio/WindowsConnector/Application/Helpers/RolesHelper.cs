/*
 * Static permission checks built from role flags, application roles and domain origin.
 * `CheckIfUserAdminAsync` reads the current role from the `ApplicationContext` singleton. For the
 * technician roles it also asks the configuration API whether the user has customer domains. The
 * flag checks differ in direction: some require every bit of the argument to fall inside a fixed
 * mask, while `IsTechRole` needs only one shared bit.
 */
using Application;
using Application.Context;
using Application.Services;
using Application.Services.RdpConfigurationApi;
using Common.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FenleLio.WindowsConnector.Application.Helpers
{
    public static class RolesHelper
    {
        /// <summary>
        /// A public mutable field; assigning it changes the results of both
        /// `CanViewCustomerMachines` and `IsTechRole`.
        /// </summary>
        public static Roles TechRoles = Roles.msptechnician;

        public static bool IsMspAdmin(Roles roles)
        {
            return roles.HasFlag(Roles.mspadmin);
        }

        public static bool CanNavigateToAppsFromWelcomePage(ApplicationRoles applicationRoles)
        {
            return applicationRoles == ApplicationRoles.CustomerUser
                || applicationRoles == ApplicationRoles.FreePersonalUser
                || applicationRoles == ApplicationRoles.SpTechUser
                || applicationRoles == ApplicationRoles.CorpAdmin
                || applicationRoles == ApplicationRoles.CorpTechUser
                || applicationRoles == ApplicationRoles.TechAdmin
                || applicationRoles == ApplicationRoles.CustomerAdmin;
        }

        public static bool CanViewCustomerMachines(Roles userRole)
        {
            // True only when every bit of `userRole` is inside `TechRoles`, so a role that
            // combines msptechnician with another flag returns false, and a zero value returns
            // true.
            return TechRoles.HasFlag(userRole);
        }

        public static bool IsAzureUser(DomainOrigin domainOrigin)
        {
            return domainOrigin.HasFlag(DomainOrigin.Azure);
        }

        public static bool IsOnPremiseUser(DomainOrigin domainOrigin)
        {
            return domainOrigin.HasFlag(DomainOrigin.OnPremise);
        }
        public static bool IsPersonalUser(this Roles role)
        {
            // Same subset direction: true when all of the role's bits lie within `PersonalUser`.
            return Roles.PersonalUser.HasFlag(role);
        }

        public static bool IsRegisteredAdmin(this Roles role)
        {
            // An exact match, so a value that combines either flag with any other flag returns
            // false.
            return role == Roles.CustomerAdmin || role == Roles.mspadmin;
        }
        public static bool IsTechRole(this Roles role)
        {
            // True when any bit is shared with `TechRoles`, unlike `CanViewCustomerMachines`,
            // which needs every bit.
            return (role & TechRoles) != 0;
        }

        public static async Task<bool> CheckIfUserAdminAsync(IRdpConfigurationApiService rdpConfigurationApiService, Guid? domainId = null)
        {

            var userRole = ApplicationContext.Instance.ApplicationRole;

            if (userRole == ApplicationRoles.SpAdmin ||
                userRole == ApplicationRoles.CorpAdmin ||
                userRole == ApplicationRoles.CorpTechAdmin ||
                userRole == ApplicationRoles.SpTechAdmin ||
                userRole == ApplicationRoles.SpAdminNotActivated ||
                userRole == ApplicationRoles.CustomerAdmin)
            {
                return true;
            }
            else if (userRole == ApplicationRoles.TechAdmin || userRole == ApplicationRoles.SpTechUser ||
                userRole == ApplicationRoles.CorpTechUser)
            {
                try
                {
                    var customerDomains =  await rdpConfigurationApiService.GetCustomerDomainsAsync().ConfigureAwait(false);
                    // With no `domainId`, any customer domain is enough; with one, that id must be
                    // in the list. An empty list gives false.
                    return customerDomains.Any(t => domainId == null || t.DomainId == domainId.Value);
                }
                catch
                {
                    // Any failure of the API call counts as not admin, not as an error.
                    return false;
                }
            }

            return false;
        }
    }
}
