/*
 * A text console that drives the application services without the windows. The constructor maps
 * each command word to a handler that takes the remaining words as arguments. RunAsync reads lines
 * and passes each one to ExecuteAsync, which looks up the handler, awaits it, and prints either
 * its result or its error. Handlers resolve their services from the Unity container on every call
 * and read the signed-in user from ApplicationContext, so many commands depend on an earlier
 * command such as login having filled that context. RunArgumentsAsync is a separate entry point
 * that handles one program argument instead of an interactive session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Context;
using Application.CustomerDomain;
using Application.Dto;
using Application.Models;
using Application.Machines.Services;
using Application.PublishedApps.Services;
using Application.Rdp;
using Application.Services.AzureAd;
using Application.Services.BrandingApi;
using Application.Services.LoginApi;
using Application.Services.MachinesApi;
using Application.Services.RdpConfigurationApi;
using Application.Services.RdpSessionConfigurationApi;
using Application.Shortcut;
using Application.User;
using Application.User.Phone.Services;
using Common.Enums;
using Common.Exceptions;
using Domain;
using Domain.Machine;
using Domain.Rdp;
using FenleLio.WindowsConnector.Application.Helpers;
using FenleLio.WindowsConnector.Infrastructure;
using FenleLio.WindowsConnector.Infrastructure.SignalR;
using Infrustucture.Mfa;
using Newtonsoft.Json;
using Unity;

namespace FenleLio.WindowsConnector
{
    /// <summary>
    /// Stands in for the windows: each typed command calls the service a window called and prints
    /// its result, or the exception's type and message.
    /// </summary>
    public class ConsolePrompt
    {
        private readonly IUnityContainer _container;
        private readonly TextWriter _output;
        /// <summary>
        /// Keyed by the exact first word typed. Lookups are case-sensitive because the dictionary
        /// uses the default string comparer.
        /// </summary>
        private readonly Dictionary<string, Func<string[], Task<object>>> _commands;
        // The name typed at sign-in, which the MFA reset sends before any password sign-in.
        private string _signinName;

        public ConsolePrompt(IUnityContainer container, TextWriter output)
        {
            _container = container;
            _output = output;
            // Handlers index the argument words they need. Too few words throw
            // IndexOutOfRangeException, and bad text makes int.Parse, Guid.Parse or bool.Parse
            // throw FormatException; ExecuteAsync catches and prints both. Handlers whose call
            // returns nothing return a word such as "sent" so that something is printed. The
            // signin handler stores its name before making the call, so _signinName stays null for
            // mfa-reset until signin has run. The connect handler passes a Machine with only its
            // Id set.
            _commands = new Dictionary<string, Func<string[], Task<object>>>
            {
                ["signin"] = async a => await Get<IUserService>().PerformSigninValidationWithCheckAsync(_signinName = a[0]),
                ["login"] = Login,
                ["mfa-code"] = async a => { await Get<IUserService>().RequestMfaCodeAsync(UserId); return "sent"; },
                ["mfa-push"] = MfaPush,
                ["authenticator"] = async a => await Get<ILoginApiService>().CheckIfMfaSetupWithTGAuthenticatorAsync(a[0]),
                ["trusted-login"] = async a => await Get<ITrustedDeviceAuthenticationService>()
                    .AuthenticateDeviceAsync(new Credentials { Username = a[0], Password = a[1] }, Get<ITrustedDeviceService>().GetId()),
                ["device-id"] = a => Task.FromResult<object>(new[] { Get<ITrustedDeviceService>().GetId(), Get<ITrustedDeviceService>().GetIdCompatible() }),
                ["device-set"] = async a => await Get<ITrustedDeviceApiSevice>().SetTrustedDeviceIdAsync(Get<ITrustedDeviceService>().GetId()),
                ["azure-login"] = async a => { await Get<IAzureAdAuthenticationService>().AuthenticateAsync(a[0]); return ApplicationContext.Instance.UserInfo; },
                ["azure-silent"] = async a => await Get<IAzureAdAuthenticationService>().TryAuthenticateInSilentModeAsync(a[0]),
                ["azure-logout"] = async a => { await Get<IAzureAdAuthenticationService>().SignOutAsync(a[0]); return "signed out"; },
                ["logout"] = a => { Get<IUserService>().LogoutUser(); return Task.FromResult<object>("signed out"); },
                ["eula"] = async a => await Get<IUserService>().AcceptLicenseAgreementAsync(),
                ["reset-options"] = async a => await Password().GetResetPasswordOptionsAsync(UserId),
                ["reset-mfa"] = async a => { await Password().ValidateResetPasswordMfaCodeAsync(UserId, a[0]); return "valid"; },
                ["reset-sms"] = async a => await Password().GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(UserId, a[0]),
                ["reset-sms-code"] = async a => { await Password().ValidateResetPasswordSmsCodeAsync(UserId, a[0], a[1]); return "valid"; },
                ["reset-email"] = async a => { await Password().SendResetPasswordEmailAsync(UserId, a.Length > 0 && bool.Parse(a[0])); return "sent"; },
                ["reset-password"] = async a => await Password().ResetPasswordAsync(UserId, a[0]),
                ["skip-phone-setup"] = async a => { await Password().SkipForeverPhoneSetupForPasswordReset(); return "skipped"; },
                ["change-password"] = async a => { await Password().ChangePasswordAsync(UserId, a[0], a[1]); return "changed"; },
                ["countries"] = async a => await Get<PhoneCodeLoader>().Load(),
                ["mfa-email"] = async a => await Get<ISetupMfaApiService>().RequestVerificationCodeByEmailAsync(Email(a[0]), UserId),
                ["mfa-sms"] = async a => await Get<ISetupMfaApiService>().RequestVerificationCodeByTextMessageAsync(a[0], int.Parse(a[1]), UserId),
                ["verify-sms"] = async a => await Get<ISetupMfaApiService>().VerifySmsPinAsync(
                    new SmsVerificationDto { Username = ApplicationContext.Instance.UserName, Phone = a[0], PhoneCountryCode = int.Parse(a[1]), MfaHash = a[2], MfaPin = a[3] }),
                ["mfa-set"] = async a => await Get<ISetupMfaApiService>().SendNewMfaAsync(
                    new MfaDataDto { MfaType = Enum.Parse<MfaType>(a[0], true), PinHash = a[1], Code = a[2] }),
                ["mfa-setup-wait"] = MfaSetupWait,
                ["mfa-reset-phone"] = async a => await Get<IResetMfaApiService>().VerifyPhoneNumberAsync(a[0]),
                ["mfa-reset"] = async a => { await Get<IResetMfaApiService>().ResetMfaAsync(ResetMfaDto.Create(_signinName, a[0], a[1])); return "reset"; },
                ["desktops"] = async a => await Get<IMachinesService>().LoadMyDesktops(ApplicationContext.Instance.UserRole, Query(a), CancellationToken.None),
                ["customer-desktops"] = async a => await Get<IMachinesService>().LoadCustomerDesktops(Query(a), CancellationToken.None),
                ["domains"] = async a => await Get<ICustomerDomainService>().LoadCustomerDomains(Query(a), CancellationToken.None),
                ["apps"] = async a => await Get<IPublishedAppsService>().LoadAssignedApplicationsAsync(Query(a), CancellationToken.None),
                ["customer-apps"] = async a => await Get<IPublishedAppsService>().LoadCustomerApplicationsAsync(Query(a), CancellationToken.None),
                ["cached"] = Cached,
                ["clear-cache"] = a => { Get<ICachedMachinesApiService>().ClearCache(); return Task.FromResult<object>("cleared"); },
                ["connect"] = async a => { await Get<IMachinesService>().StartRdpSessionAsync(new Machine { Id = Guid.Parse(a[0]) }, SessionCredentials); return "session ended"; },
                ["connect-app"] = async a => { await Get<IPublishedAppsService>().StartRdpSessionAsync(await FindAppAsync(Guid.Parse(a[0])), SessionCredentials); return "session ended"; },
                ["settings"] = async a => await RdpSettings().ReceiveConfigurationForUserOrDefaultAsync(UserId),
                ["settings-set"] = async a => { await RdpSettings().UpdateUserRdpConfigurationAsync(JsonConvert.DeserializeObject<RdpConfiguration>(a[0])); return "saved"; },
                ["domain-settings"] = async a => await RdpSettings().GetRdpConfigurationForDomainAsync(Guid.Parse(a[0])),
                ["domain-settings-set"] = async a => { await RdpSettings().UpdateDomainsRdpConfigurationAsync(JsonConvert.DeserializeObject<RdpConfiguration>(a[0]), Ids(a[1])); return "saved"; },
                ["settings-reset"] = async a => { await RdpSettings().ResetRdpConfigurationAsync(Ids(a[0])); return "reset"; },
                ["assigned-domain"] = async a => await RdpSettings().GetAssignedDomainAsync(),
                ["customer-domains"] = async a => await RdpSettings().GetCustomerDomainsAsync(),
                ["is-admin"] = async a => await RolesHelper.CheckIfUserAdminAsync(RdpSettings(), a.Length > 0 ? Guid.Parse(a[0]) : (Guid?)null),
                ["app-params"] = async a => await Get<IRdpSessionConfigurationApiService>().GetApplicationParametersAsync(new Uri(AppSettings.BaseUrl).Authority, Guid.Parse(a[0]), Query(a.Skip(1).ToArray())),
                ["sign-rdp"] = async a => await Get<IRdpSessionConfigurationApiService>().SignRdpFileContent(File.ReadAllText(a[0]), a[1]),
                ["branding"] = async a => await Get<IBrandingApiService>().GetBrandingAsync(Guid.Parse(a[0])),
                ["shortcut"] = CreateShortcut,
            };
        }

        /// <summary>
        /// Read from ApplicationContext on every use, so commands see the id set by the most recent
        /// login rather than one captured at construction.
        /// </summary>
        private static Guid UserId => ApplicationContext.Instance.UserId;

        /// <summary>
        /// Built fresh on each use from the user name and password currently held in
        /// ApplicationContext. The connect and connect-app handlers send these values.
        /// </summary>
        private static Credentials SessionCredentials =>
            new Credentials { Username = ApplicationContext.Instance.UserName, Password = ApplicationContext.Instance.Password };

        public async Task RunAsync(TextReader input)
        {
            // Lists the dictionary keys in their enumeration order, followed by "exit". The loop
            // handles "exit" itself; it is not a dictionary entry.
            await _output.WriteLineAsync("Commands: " + string.Join(", ", _commands.Keys) + ", exit");
            string line;
            // Stops at the end of input or at a line that reads "exit" after trimming. A failed
            // command prints its error, and the loop continues.
            while ((line = await input.ReadLineAsync()) != null && line.Trim() != "exit")
            {
                await ExecuteAsync(line);
            }
        }

        /// <summary>
        /// Runs one typed command and prints what it returned; returns false when it failed.
        /// </summary>
        public async Task<bool> ExecuteAsync(string line)
        {
            // Because the line is split on single spaces with empty entries dropped, no argument
            // can contain a space. JSON for settings-set must therefore be typed without spaces. A
            // blank line counts as success and does nothing.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }

            if (!_commands.TryGetValue(words[0], out var command))
            {
                await _output.WriteLineAsync($"Unknown command {words[0]}");
                return false;
            }

            try
            {
                var result = await command(words.Skip(1).ToArray());
                // A string result is printed as it is. Any other result, null included, is
                // serialized to JSON with enum values written as their names, so a null result
                // prints as "null".
                await _output.WriteLineAsync(result as string ?? JsonConvert.SerializeObject(result, new Newtonsoft.Json.Converters.StringEnumConverter()));
                return true;
            }
            catch (Exception ex)
            {
                // An AggregateException is reduced to its base exception, so the printed type and
                // message are those of the underlying failure.
                var error = ex is AggregateException aggregate ? aggregate.GetBaseException() : ex;
                await _output.WriteLineAsync($"{error.GetType().Name}: {error.Message}");
                return false;
            }
        }

        /// <summary>
        /// The program's argument: a shortcut file's path, a connector link, or connector
        /// arguments (-connectionId X -decryptionKey Y -tgWebSiteHost Z ...).
        /// </summary>
        public async Task<bool> RunArgumentsAsync(string[] args)
        {
            try
            {
                // The order of the checks decides the route. A leading dash means connector
                // arguments. Otherwise, an absolute non-file URI is treated as a connector link.
                // Anything else goes to the shortcut processor, including an absolute path such as
                // C:\x.rdp, which parses as a file URI. An empty args array throws
                // IndexOutOfRangeException, which is caught and printed.
                if (args[0].StartsWith("-"))
                {
                    await Get<IRdpConnectorAdapter>().EstablishConnectionAsync(RdpConnectionParameters.FromCmdArgs(args));
                }
                else if (Uri.TryCreate(args[0], UriKind.Absolute, out var link) && !link.IsFile)
                {
                    await Get<IRdpConnectorAdapter>().EstablishConnectionAsync(RdpConnectionParameters.FromUri(link));
                }
                else
                {
                    await Get<IShortcutProcessor>().ProcessAsync(args[0]);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Unlike ExecuteAsync, this prints an AggregateException as it is, without
                // unwrapping it.
                await _output.WriteLineAsync($"{ex.GetType().Name}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Resolves from the container on every call; how long each instance lives depends on its
        /// registration.
        /// </summary>
        private T Get<T>() => _container.Resolve<T>();

        private IPasswordManagementApiService Password() => Get<IPasswordManagementApiService>();

        private IRdpConfigurationApiService RdpSettings() => Get<IRdpConfigurationApiService>();

        /// <summary>
        /// Joins the words back with single spaces, so { "ab", "cd" } gives "ab cd". With no words,
        /// the result is null, and null is passed on as the search text.
        /// </summary>
        private static string Query(string[] args) => args.Length > 0 ? string.Join(" ", args) : null;

        /// <summary>
        /// The MFA setup window checks the email it is given before the call.
        /// </summary>
        private static string Email(string email) =>
            ValidationHelper.IsEmailValid(email) ? email : throw new NotValidUserInputException("Entered email address is not valid.");

        /// <summary>
        /// Two GUIDs joined by a comma give a two-item array. ToArray parses every id at once, so a
        /// single bad id throws FormatException before the service is called.
        /// </summary>
        private static IEnumerable<Guid> Ids(string ids) => ids.Split(',').Select(Guid.Parse).ToArray();

        private async Task<object> Login(string[] args)
        {
            // The arguments are positional: user name, password, then an optional MFA code and an
            // optional remember-me flag. Remember-me is false unless a fourth word parses as true.
            // bool.Parse throws on any text other than true or false.
            await Get<IUserService>().LoginUserAsync(new LoginModel
            {
                UserId = UserId,
                UserName = args[0],
                Password = args[1],
                UserMfa = args.Length > 2 ? args[2] : null,
                RememberMe = args.Length > 3 && bool.Parse(args[3])
            });
            // Read after the await, so it shows the user info and role that the login stored.
            return new { ApplicationContext.Instance.UserInfo, ApplicationContext.Instance.ApplicationRole };
        }

        private async Task<object> MfaPush(string[] args)
        {
            string pin = null;
            // The callback copies the PIN into a local variable. The result therefore pairs the
            // final status with the PIN, or with null if the callback never ran.
            var status = await new MfaReceiver(Get<IUserService>()).StartAsync(UserId, code => pin = code, AppConstants.MfaRequestTimeout);
            return new { status, pin };
        }

        private async Task<object> MfaSetupWait(string[] args)
        {
            // The hub handler completes this task. TrySetResult ignores later events, so only the
            // first MFA value is returned.
            var received = new TaskCompletionSource<string>();
            using var hub = await Hub.CreateSetUpMfaAsync();
            // Subscribing before RegisterClient ensures that an event raised right after
            // registration is not missed.
            hub.MfaSetUp += mfa => received.TrySetResult(mfa);
            await hub.RegisterClient(UserId);
            // WaitAsync throws TimeoutException if MfaRequestTimeout passes first. Either way, the
            // using declaration disposes the hub.
            return await received.Task.WaitAsync(AppConstants.MfaRequestTimeout);
        }

        private async Task<object> Cached(string[] args)
        {
            var cached = Get<ICachedMachinesApiService>();
            var query = Query(args.Skip(1).ToArray());
            // The first word picks the cached list, and the remaining words form the search. A
            // missing first word throws IndexOutOfRangeException; an unknown one throws
            // ArgumentException.
            return args[0] switch
            {
                "msp" => await cached.LoadMspMachinesAsync(query, CancellationToken.None),
                "personal" => await cached.LoadPersonalUserMachinesAsync(query, CancellationToken.None),
                "user" => await cached.LoadUserRoleMachinesAsync(query, CancellationToken.None),
                "customer" => await cached.LoadCustomerMachinesAsync(query, CancellationToken.None),
                "domains" => await cached.LoadCustomerDomainsAsync(query, CancellationToken.None),
                "apps" => await cached.LoadAssignedPublishedAppsAsync(query, CancellationToken.None),
                "customer-apps" => await cached.LoadCustomerPublishedAppsAsync(query, CancellationToken.None),
                _ => throw new ArgumentException("List is one of msp, personal, user, customer, domains, apps, customer-apps")
            };
        }

        private async Task<Domain.PublishedApp.PublishedApp> FindAppAsync(Guid appId)
        {
            // Only apps returned by the unfiltered assigned-apps call can be found, and they are
            // matched by ResourceId.
            var apps = await Get<IPublishedAppsService>().LoadAssignedApplicationsAsync(null, CancellationToken.None);
            return apps.Result.FirstOrDefault(app => app.ResourceId == appId) ?? throw new ArgumentException($"No app {appId}");
        }

        /// <summary>
        /// Makes the shortcut of one of the user's desktops or apps and keeps the credentials it
        /// opens with.
        /// </summary>
        private async Task<object> CreateShortcut(string[] args)
        {
            var id = Guid.Parse(args[0]);
            var desktops = await Get<IMachinesService>().LoadMyDesktops(ApplicationContext.Instance.UserRole, null, CancellationToken.None);
            // Desktops are searched first, so an id that matches both a desktop and an app gives
            // the desktop. An id that matches neither ends in FindAppAsync's ArgumentException.
            IRemoteResource resource = desktops.Result.FirstOrDefault(machine => machine.Id == id) ?? (IRemoteResource)await FindAppAsync(id);
            // The handler casts to ShortcutService and calls TrySaveCredentials and
            // GetShortcutPath on it. Any other registered implementation throws
            // InvalidCastException here.
            var shortcutService = (ShortcutService)Get<IShortcutService>();
            await shortcutService.CreateShortcutAsync(resource);
            // Credentials are saved only after the shortcut exists, using the user name and
            // password held in ApplicationContext.
            shortcutService.TrySaveCredentials(ApplicationContext.Instance.UserName, ApplicationContext.Instance.Password);
            return shortcutService.GetShortcutPath(resource);
        }
    }
}
