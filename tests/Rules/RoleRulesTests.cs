/*
 * Checks how ApplicationContext derives the application role from the service role plus the
 * approval and customer-elements flags. Also covers the RolesHelper checks, the async admin check
 * against the user's customer domains, the Azure and on-premise tests on domain origin, and
 * reading role names from JSON. SetUser writes the shared singleton that each test then reads, so
 * every test overwrites whatever the previous one left there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application;
using Application.Context;
using Application.Dto;
using Application.Services.RdpConfigurationApi;
using Common.Enums;
using FenleLio.WindowsConnector.Application.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Rules
{
    /// <summary>
    /// Every test that sets ApplicationContext.Instance lives in this one class, so they never run at once.
    /// </summary>
    public class RoleRulesTests
    {
        /// <summary>
        /// Only the admin and technician roles depend on the flags. mspadmin becomes SpAdmin when
        /// approved and CorpAdmin otherwise. An approved msptechnician becomes TechAdmin with
        /// customer elements and SpTechUser without them, and unapproved it becomes CorpTechUser.
        /// The other roles map one to one whatever the flags say.
        /// </summary>
        [Theory]
        [InlineData(Roles.mspadmin, false, false, ApplicationRoles.CorpAdmin)]
        [InlineData(Roles.mspadmin, true, false, ApplicationRoles.SpAdmin)]
        [InlineData(Roles.SpTechAdmin, true, false, ApplicationRoles.SpTechAdmin)]
        [InlineData(Roles.SpTechAdmin, false, true, ApplicationRoles.CorpTechAdmin)]
        [InlineData(Roles.msptechnician, false, true, ApplicationRoles.CorpTechUser)]
        [InlineData(Roles.msptechnician, true, true, ApplicationRoles.TechAdmin)]
        [InlineData(Roles.msptechnician, true, false, ApplicationRoles.SpTechUser)]
        [InlineData(Roles.spadminnotactivated, true, true, ApplicationRoles.SpAdminNotActivated)]
        [InlineData(Roles.CustomerAdmin, false, false, ApplicationRoles.CustomerAdmin)]
        [InlineData(Roles.CustomerUser, true, true, ApplicationRoles.CustomerUser)]
        [InlineData(Roles.PersonalUser, false, false, ApplicationRoles.PersonalUser)]
        [InlineData(Roles.FreePersonalUser, false, false, ApplicationRoles.FreePersonalUser)]
        public void ServiceRoleAndFlagsGiveTheApplicationRole(Roles role, bool approved, bool customerElements, ApplicationRoles expected)
        {
            SetUser(role, approved, customerElements);

            Assert.Equal(expected, ApplicationContext.Instance.ApplicationRole);
        }

        [Theory]
        [InlineData(Roles.CustomerAdmin | Roles.CustomerUser)]
        [InlineData(Roles.noncorporateuser)]
        public void RolesWithoutAnApplicationRoleThrow(Roles role)
        {
            SetUser(role, true, true);

            // A combination of two roles, or noncorporateuser, has no application role and throws
            // a plain Exception; Assert.Throws requires that exact type.
            Assert.Throws<Exception>(() => ApplicationContext.Instance.ApplicationRole);
        }

        /// <summary>
        /// Admin roles pass without a domain. An approved msptechnician passes only when the domain
        /// id is among the ids the service returns, so id 1111… passes and id 2222… fails. An
        /// unapproved technician passes. A service failure gives false instead of throwing, and
        /// CustomerUser fails.
        /// </summary>
        [Theory]
        [InlineData(Roles.mspadmin, true, null, false, true)]
        [InlineData(Roles.CustomerAdmin, false, null, false, true)]
        [InlineData(Roles.msptechnician, true, "11111111-1111-1111-1111-111111111111", false, true)]
        [InlineData(Roles.msptechnician, true, "22222222-2222-2222-2222-222222222222", false, false)]
        [InlineData(Roles.msptechnician, false, null, false, true)]
        [InlineData(Roles.msptechnician, true, null, true, false)]
        [InlineData(Roles.CustomerUser, true, null, false, false)]
        public async Task AdminRolesPassAndTechRolesNeedAMatchingCustomerDomain(Roles role, bool approved, string domainId, bool serviceFails, bool expected)
        {
            SetUser(role, approved, true);
            // The fake returns one domain, id 1111…, for any call, or throws as soon as it is
            // called when serviceFails is set.
            var service = Fake<IRdpConfigurationApiService>.Create((method, args) => serviceFails
                ? throw new InvalidOperationException()
                : Task.FromResult<IEnumerable<DomainShortDataDto>>(new[] { new DomainShortDataDto { DomainId = new Guid("11111111-1111-1111-1111-111111111111") } }));

            Assert.Equal(expected, await RolesHelper.CheckIfUserAdminAsync(service, domainId == null ? null : new Guid(domainId)));
        }

        [Theory]
        [InlineData(Roles.mspadmin | Roles.SpUser, true, false, false, false)]
        [InlineData(Roles.CustomerAdmin, false, true, false, false)]
        [InlineData(Roles.msptechnician, false, false, true, true)]
        [InlineData(Roles.msptechnician | Roles.CustomerUser, false, false, true, false)]
        [InlineData(Roles.none, false, false, false, true)]
        public void RolesHelperChecksFlags(Roles role, bool mspAdmin, bool registeredAdmin, bool tech, bool canViewCustomerMachines)
        {
            // mspadmin still counts as an MSP admin when combined with SpUser. Customer machines
            // can be viewed for msptechnician alone and for none, but not once CustomerUser or an
            // admin role is present.
            Assert.Equal((mspAdmin, registeredAdmin, tech, canViewCustomerMachines),
                (RolesHelper.IsMspAdmin(role), role.IsRegisteredAdmin(), role.IsTechRole(), RolesHelper.CanViewCustomerMachines(role)));
        }

        [Theory]
        [InlineData(Roles.PersonalUser, true)]
        [InlineData(Roles.none, true)]
        [InlineData(Roles.FreePersonalUser, false)]
        [InlineData(Roles.PersonalUser | Roles.CustomerUser, false)]
        public void OnlyPlainPersonalUserIsPersonal(Roles role, bool expected)
        {
            // Only PersonalUser alone, or none, counts as personal. Any added flag, and
            // FreePersonalUser, do not.
            Assert.Equal(expected, role.IsPersonalUser());
        }

        [Theory]
        [InlineData(ApplicationRoles.FreePersonalUser, true)]
        [InlineData(ApplicationRoles.CorpTechUser, true)]
        [InlineData(ApplicationRoles.SpAdmin, false)]
        [InlineData(ApplicationRoles.PersonalUser, false)]
        public void SomeRolesGoFromWelcomePageToApps(ApplicationRoles role, bool expected)
        {
            Assert.Equal(expected, RolesHelper.CanNavigateToAppsFromWelcomePage(role));
        }

        [Theory]
        [InlineData(DomainOrigin.Hybrid, true, true)]
        [InlineData(DomainOrigin.Azure, true, false)]
        [InlineData(DomainOrigin.None, false, false)]
        public void OriginTellsAzureAndOnPremiseUsers(DomainOrigin origin, bool azure, bool onPremise)
        {
            // Hybrid counts as both Azure and on-premise, and None counts as neither.
            ApplicationContext.Instance.UserInfo = new UserInfoDto { DomainOrigin = origin };

            Assert.Equal((azure, onPremise), (ApplicationContext.Instance.IsAzureUser, ApplicationContext.Instance.IsOnPremiseUser));
        }

        [Fact]
        public void WireRoleNamesReadIntoTheEnum()
        {
            // "customeruser" in lower case still reads as CustomerUser, so role names match
            // regardless of case.
            var dto = JsonConvert.DeserializeObject<SigninValidationResultDto>("{\"Roles\":[\"msptechnician\",\"customeruser\"]}");

            Assert.Equal(Roles.msptechnician | Roles.CustomerUser, dto.Roles);
        }

        /// <summary>
        /// Replaces UserInfo as a whole, so any earlier origin or flags are dropped. Only approval
        /// and customer elements are set.
        /// </summary>
        private static void SetUser(Roles role, bool approved, bool customerElements)
        {
            ApplicationContext.Instance.UserRole = role;
            ApplicationContext.Instance.UserInfo = new UserInfoDto { SpApplicationWasApproved = approved, CanHaveCustomerElements = customerElements };
        }
    }
}
