/*
 * Loads configuration once into static properties, so `SetupSettings` must run before `BaseUrl`,
 * `Environment`, `AzureAd` or `RdpSigningUrl` are read; until then they hold null or default
 * values. An appsettings.json beside the app wins over one in the settings directory. When neither
 * exists, JSON resources embedded in the assembly are used instead. Any failure is logged and
 * rethrown, so startup sees the original exception.
 */
using System;
using System.IO;
using System.Reflection;
using Application.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using NLog;

namespace Application
{
    public static class AppSettings
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(AppSettings));
        
        private static IConfigurationRoot _configuration;
        public static string BaseUrl { get; private set; }
        public static AppEnvironment Environment { get; private set; }
        public static AzureAd AzureAd { get; private set; }
        public static string RdpSigningUrl { get; private set; }

        public static void SetupSettings(string appSettingsDirectory, string appLocation)
        {
            GetValuesFormConfig(appSettingsDirectory, appLocation);
        }

        private static void GetValuesFormConfig(string appSettingsDirectory, string appLocation)
        {
            var type = typeof(AppSettings);
            try
            {
                var appLocationSettingsPath = Path.Combine(appLocation, "appsettings.json");
                var appSettingsPath = Path.Combine(appSettingsDirectory, "appsettings.json");
                // Lookup order: the app location first, then the settings directory, and an empty
                // path when neither file exists.
                var jsonPath = File.Exists(appLocationSettingsPath)
                    ? appLocationSettingsPath
                    : File.Exists(appSettingsPath)
                        ? appSettingsPath
                        : string.Empty;

                var builder = new ConfigurationBuilder();
                if (!string.IsNullOrEmpty(jsonPath))
                {
                    builder.AddJsonFile(jsonPath);
                }
                else
                {
                    // Resources are looked up under the type's namespace in this assembly. Every
                    // file is optional, and later sources override earlier keys, so if several are
                    // embedded, TestQA values beat Staging, which beat Production.
                    builder.SetFileProvider(new EmbeddedFileProvider(type.Assembly, type.Namespace))
                        .AddJsonFile("appsettings.Production.json", optional: true, reloadOnChange: true)
                        .AddJsonFile("appsettings.Staging.json", optional: true, reloadOnChange: true)
                        .AddJsonFile("appsettings.TestQA.json", optional: true, reloadOnChange: true);
                }

                _configuration = builder.Build();

                BaseUrl = _configuration["BaseUrl"];
                RdpSigningUrl = _configuration["RdpSigningUrl"];

                // A missing value, or one that does not match a member name exactly (the parse is
                // case-sensitive, so "staging" fails), falls back to Staging.
                Environment = Enum.TryParse(_configuration["Environment"], out AppEnvironment result) ? result : AppEnvironment.Staging;

                // Reads the keys "AzureAd:ClientId", "AzureAd:RedirectUri" and
                // "AzureAd:Authority"; a blank key leaves its property null.
                var azureAd = GetData<AzureAd>();
                AzureAd = new AzureAd
                {
                    ClientId = azureAd.ClientId,
                    RedirectUri = azureAd.RedirectUri,
                    Authority = azureAd.Authority
                };
            }
            catch (Exception ex)
            {
                LogHelper.LogError(logger, nameof(GetValuesFormConfig), ex);
                // A bare `throw` keeps the original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Builds a T from the configuration section named after the type. For each public property
        /// it reads "TypeName:PropertyName" and assigns the value only when it is not blank.
        /// Because a raw string is assigned, every property of T must be a string, or `SetValue`
        /// throws.
        /// </summary>
        private static T GetData<T>() where T : class, new()
        {
            var result = new T();

            foreach (var propInfo in result.GetType().GetProperties())
            {
                string value = _configuration[result.GetType().Name + ":" + propInfo.Name];

                if (!string.IsNullOrWhiteSpace(value))
                {
                    propInfo.SetValue(result, value);
                }
            }

            return result;
        }
    }

    public class AzureAd
    {
        /// <summary>
        /// The setters are internal, so code outside this assembly can read these values but not
        /// assign them.
        /// </summary>
        public string ClientId { get; internal set; }
        public string RedirectUri { get; internal set; }
        public string Authority { get; internal set; }
    }
}
