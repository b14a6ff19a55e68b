/*
 * Maps each service interface the connector uses to its concrete class in a Unity container, so
 * these services can later be resolved by interface with their constructor dependencies supplied
 * by the container. The mappings must be in place before anything resolves one of these
 * interfaces. Most mappings come from imported namespaces, while a few are written with full names
 * to pick one specific class.
 */
using Application;
using Application.CustomerDomain;
using Application.PublishedApps.Services;
using Application.Services.AzureAd;
using Application.Services.BrandingApi;
using Application.Services.LoginApi;
using Application.Services.MachinesApi;
using Application.Services.RdpConfigurationApi;
using Application.Services.RdpSessionConfigurationApi;
using Application.Shortcut;
using Application.User;
using FenleLio.WindowsConnector.Application.Machines.Services;
using Unity;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// Holds no state of its own; everything it does is written into the container passed to it.
    /// </summary>
    public static class DependencyRegistrar
    {
        /// <summary>
        /// Types registered with RegisterType get a new instance on each resolve; only the cached
        /// machines service is shared as a singleton for the container's lifetime.
        /// </summary>
        public static void RegisterDependencies(IUnityContainer container)
        {
            // Each Register call returns the same container, so the chain adds every mapping to
            // it. Their order does not matter, because Unity looks up dependencies only when a
            // type is resolved. The singleton means all consumers share one cached machines
            // instance. In the IMachinesService mapping, global:: makes Application mean the
            // top-level namespace rather than FenleLio.WindowsConnector.Application.
            container
                .RegisterType<IUserService, UserService>()
                .RegisterType<ICustomerDomainService, CustomerDomainService>()
                .RegisterSingleton<ICachedMachinesApiService, CachedMachinesApiService>()
                .RegisterType<IMachinesApiService, FenleLio.WindowsConnector.Application.Services.MachinesApi.MachinesApiService>()
                .RegisterType<IApplicationIdService, ApplicationIdService>()
                .RegisterType<ILoginApiService, LoginApiService>()
                .RegisterType<IBrandingApiService, BrandingApiService>()
                .RegisterType<IPublishedAppsService, PublishedAppsService>()
                .RegisterType<global::Application.Machines.Services.IMachinesService, MachinesService>()
                .RegisterType<EVDEFEN.Connector.Application.Rdp.RdpFile.IRdpFileTemplateExtractionService, EVDEFEN.Connector.Application.Rdp.RdpFile.RdpFileTemplateExtractionService>()
                .RegisterType<ITrustedDeviceApiSevice, TrustedDeviceApiSevice>()
                .RegisterType<ISetupMfaApiService, SetupMfaApiService>()
                .RegisterType<IResetMfaApiService, ResetMfaApiService>()
                .RegisterType<IPasswordManagementApiService, PasswordManagementApiService>()
                .RegisterType<IRdpConfigurationApiService, RdpConfigurationApiService>()
                .RegisterType<IRdpSessionConfigurationApiService, RdpSessionConfigurationApiService>()
                .RegisterType<IAzureAdAuthenticationService, AzureAdAuthenticationService>()
                .RegisterType<IShortcutProcessor, ShortcutProcessor>();
        }
    }
}
