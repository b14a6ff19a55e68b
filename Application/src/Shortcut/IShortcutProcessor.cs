/*
 * Opens a shortcut file. It first builds a context by reading the file, validating sign-in for the
 * stored username and loading that user's stored credentials. It then offers the context to a
 * fixed, ordered list of handlers, and the first one whose CanHandle returns true handles it.
 * Exceptions raised while building or handling are logged and mapped to a status for the UI
 * loader. The context is a mutable object that each handler reads, and later handlers rely on
 * earlier ones having claimed certain cases.
 */
using Application.Dto;
using Application.Services.AzureAd;
using Application.User;
using Common.Exceptions;
using Domain;
using Domain.Shortcut;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Application.Helpers;
using Application.Shortcut.Handlers;

namespace Application.Shortcut
{
    public interface IShortcutProcessor
    {
        Task ProcessAsync(string filePath);
    }

    public sealed class ShortcutProcessor : IShortcutProcessor
    {
        /// <summary>
        /// The integer keys fix the evaluation order from 0 upward. Handlers assume the cases
        /// claimed before them are gone; for example, ExpiredCredentialsHandler dereferences
        /// SignInValidationResult because index 4 takes the null case.
        /// </summary>
        private readonly IReadOnlyDictionary<int, IShortcutHandler> _handlers;
        private readonly Logger _logger;
        private readonly IUserService _userService;
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IShortcutService _shortcutService;
        private readonly IShortcutUILoader _shortcutUILoader;

        public ShortcutProcessor(
            IShortcutUILoader shortcutUILoader,
            IShortcutService shortcutService,
            IShortcutCredentialsService credentialsService,
            IAzureAdAuthenticationService azureAdAuthenticationService,
            IUserService userService,
            ITrustedDeviceService trustedDeviceService,
            ITrustedDeviceAuthenticationService deviceAuthenticationService)
        {
            _logger = LogManager.GetLogger("Shortcut");
            _userService = userService;
            _credentialsService = credentialsService;
            _shortcutService = shortcutService;
            _shortcutUILoader = shortcutUILoader;

            // The handlers are created once per processor and share the injected services.
            // Reordering the keys changes which handler claims a context; moving 1 before 0, for
            // example, would report missing files as corrupted.
            _handlers = new Dictionary<int, IShortcutHandler>()
            {
                {0, new ShortcutFileNotFoundHandler(shortcutUILoader)},
                {1, new CorruptedShortcutFileHandler(shortcutUILoader, credentialsService, shortcutService, trustedDeviceService)},
                {2, new AzureUserShortcutHandler(shortcutUILoader, azureAdAuthenticationService, credentialsService, shortcutService, deviceAuthenticationService)},
                {3, new CredentialsNotFoundHandler(shortcutUILoader, shortcutService)},
                {4, new UserAuthentificationFailedHandler(shortcutUILoader, shortcutService)},
                {5, new ExpiredCredentialsHandler(shortcutUILoader, credentialsService)},
                {6, new RunRdpSessionHandler(shortcutUILoader, credentialsService, shortcutService, deviceAuthenticationService)}
            };
        }

        public async Task ProcessAsync(string filePath)
        {
            // The context is declared outside the try so the failure path receives whatever was
            // built. It is still null when CreateContextAsync itself throws.
            ShortcutProcessorContext context = null;
            try
            {
                context = await CreateContextAsync(filePath);
                await ProcessAsync(context);
            }
            catch (Exception ex)
            {
                await OnShortcutProcessingFailedAsync(ex, context);
            }
        }

        private async Task<ShortcutProcessorContext> CreateContextAsync(string filePath)
        {
            var context = new ShortcutProcessorContext(filePath);

            // When the file is missing, ShortcutData stays null and so do the sign-in result and
            // the credentials.
            if (File.Exists(filePath))
            {
                context.ShortcutData = await _shortcutService.ReadShortcutAsync(filePath);
            }

            var userName = context?.ShortcutData?.Username;

            // An empty or missing username leaves SignInValidationResult and Credentials null,
            // which sends the context to the null-data or no-credentials handlers.
            if (!string.IsNullOrEmpty(userName))
            {
                // This can return null, or rethrow LimitedAccessException; the rethrow aborts
                // context creation and ends as the Blocked status.
                context.SignInValidationResult = await SignInUserAsync(userName);
                // The boolean result is not checked; the out value is stored as is.
                _credentialsService.TryReadCredentials(out var credentials, userName);

                context.Credentials = credentials;
            }

            return context;
        }

        private async Task OnShortcutProcessingFailedAsync(Exception exception, ShortcutProcessorContext context)
        {
            LogHelper.LogError(_logger, "OnShortcutProcessingFailedAsync", LogHelper.ConstructLogMessage(exception).ToString());

            // The exception type picks the status: PasswordExpiredException gives Expired,
            // LimitedAccessException gives Blocked, OperationCanceledException (including
            // subclasses such as TaskCanceledException) gives Canceled, and anything else gives
            // Failed.
            var processingStatus = exception is PasswordExpiredException
                ? ShortcutProcessingStatus.Expired
                : exception is LimitedAccessException
                    ? ShortcutProcessingStatus.Blocked
                    : exception is OperationCanceledException
                        ? ShortcutProcessingStatus.Canceled
                        : ShortcutProcessingStatus.Failed;

            await _shortcutUILoader.LoadAsync(processingStatus, context);
        }
        
        private async Task ProcessAsync(ShortcutProcessorContext context)
        {
            // The loop stops after the first matching handler. If none matches, nothing is passed
            // to the UI loader. TryGetValue skips any index that has no key.
            for (var i = 0; i < _handlers.Count; i++)
            {
                if (_handlers.TryGetValue(i, out var handler) && handler.CanHandle(context))
                {
                    await handler.HandleAsync(context);
                    break;
                }
            }
        }

        /// <summary>
        /// LimitedAccessException is rethrown so ProcessAsync can report Blocked. Every other
        /// exception is logged and turned into null, so processing continues and
        /// UserAuthentificationFailedHandler claims the context.
        /// </summary>
        private async Task<SigninValidationResultDto> SignInUserAsync(string userName)
        {
            try
            {
                return await _userService.PerformSigninValidationAsync(userName);
            }
            catch (LimitedAccessException exception)
            {
                LogHelper.LogError(_logger, "SignInUserAsync", exception, "User validation failed");

                throw;
            }
            catch (Exception exception)
            {
                LogHelper.LogError(_logger, "SignInUserAsync", exception, "User validation failed");

                return null;
            }
        }
    }

    /// <summary>
    /// FilePath is fixed at construction, and CreateContextAsync fills the other properties, each
    /// of which may remain null.
    /// </summary>
    public class ShortcutProcessorContext
    {
        public ShortcutProcessorContext(string filePath)
        {
            FilePath = filePath;
        }

        public Credentials Credentials { get; set; }
        public string FilePath { get; }
        public ShortcutData ShortcutData { get; set; }
        public SigninValidationResultDto SignInValidationResult { get; set; }
    }
}
