/*
 * Builds the dependency container and runs the console client. Main places the settings under
 * local application data and resolves ConsolePrompt. With arguments, it runs them and exits with 0
 * on success or 1 on failure; without arguments, it reads commands from standard input and exits
 * with 0. CreateContainer creates the settings folder and loads the settings before building the
 * HTTP handler, because the handler takes AppSettings.BaseUrl.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Application;
using Application.Rdp;
using Application.Services;
using Application.Services.Credentials;
using Application.Shortcut;
using Common.Network;
using FenleLio.WindowsConnector.Infrastructure;
using Unity;
using Unity.Injection;

namespace FenleLio.WindowsConnector
{
    /// <summary>
    /// The start of the client: settings, the HTTP client, the container; then the argument
    /// (shortcut file, connector link or connector arguments) or the prompt.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppConstants.SYSTEM_FOLDERS_NAME);
            var prompt = CreateContainer(settingsFolder, AppContext.BaseDirectory, Console.Out).Resolve<ConsolePrompt>();

            if (args.Length > 0)
            {
                return await prompt.RunArgumentsAsync(args) ? 0 : 1;
            }

            await prompt.RunAsync(Console.In);
            return 0;
        }

        public static IUnityContainer CreateContainer(string settingsFolder, string appLocation, TextWriter output)
        {
            Directory.CreateDirectory(settingsFolder);
            AppSettings.SetupSettings(settingsFolder, appLocation);

            var httpHandler = new TgHttpHandler(AppSettings.BaseUrl);
            var httpClient = new TgHttpClient(httpHandler);
            var encryption = new AesEncryption();

            // The HTTP handler is registered both as itself and as ISessionManager, so both
            // resolve to the one instance. The single AesEncryption instance is shared by both
            // credential stores and by anything that resolves IEncryption. ShortcutService
            // receives its folder, the Shortcuts subfolder of the settings folder, through
            // InjectionConstructor, since the container cannot supply a plain string.
            var container = new UnityContainer()
                .RegisterInstance(httpHandler)
                .RegisterInstance<ISessionManager>(httpHandler)
                .RegisterInstance(httpClient)
                .RegisterInstance(new HttpClientProvider(httpClient, RuntimeInformation.OSDescription))
                .RegisterInstance(output)
                .RegisterInstance<IEncryption>(encryption)
                .RegisterInstance<ICredentialsManager>(new CredentialsManager(settingsFolder, encryption))
                .RegisterInstance<IShortcutCredentialsService>(new ShortcutCredentialsService(settingsFolder, encryption))
                .RegisterType<ITrustedDeviceService, TrustedDeviceService>()
                .RegisterType<ITrustedDeviceAuthenticationService, TrustedDeviceAuthenticationService>()
                .RegisterType<IRdpConnectorAdapter, RdpConnectorAdapter>()
                .RegisterType<IShortcutUILoader, ConsoleShortcutUILoader>()
                .RegisterType<IShortcutService, ShortcutService>(new InjectionConstructor(
                    Path.Combine(settingsFolder, "Shortcuts"), typeof(IEncryption), typeof(ITrustedDeviceService),
                    typeof(IShortcutCredentialsService), typeof(global::Application.Machines.Services.IMachinesService),
                    typeof(global::Application.PublishedApps.Services.IPublishedAppsService)));

            // DependencyRegistrar adds further registrations to the same container after these.
            Infrastructure.DependencyRegistrar.RegisterDependencies(container);
            return container;
        }
    }
}
