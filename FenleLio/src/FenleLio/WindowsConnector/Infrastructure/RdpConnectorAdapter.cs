/*
 * Opens a relay tunnel for the connection through TunnelConnector, starts mstsc against the
 * tunnel's loopback port, and waits for the client to exit. For a desktop, mstsc gets a /v:
 * address argument. For a published app, it gets instead the path of a .rdp file written to the
 * temp folder, filled from the extracted template with the app parameters fetched for the tunnel's
 * machine. The client's standard output is copied to the injected writer. The tunnel is terminated
 * in finally, whether or not the client started and exited normally.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Application.Rdp;
using Application.Services.RdpSessionConfigurationApi;
using Domain.Rdp;
using EVDEFEN.Connector.Application.Rdp.RdpFile;
using FenleLio.Connector.Common.Interfaces;
using FenleLio.Connector.Tunnel.Core;
using FenleLio.Connector.Tunnel.Core.Dto;
using NLog;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// Opens the relay tunnel for the connection, then runs the RDP client (mstsc) against the
    /// tunnel's local port until it exits, printing what it prints, and closes the tunnel.
    /// </summary>
    public class RdpConnectorAdapter : IRdpConnectorAdapter
    {
        public const string RdpClient = "mstsc";

        private readonly IRdpFileTemplateExtractionService _templateExtractionService;
        private readonly IRdpSessionConfigurationApiService _sessionConfigurationApiService;
        private readonly TextWriter _output;

        public RdpConnectorAdapter(
            IRdpFileTemplateExtractionService templateExtractionService,
            IRdpSessionConfigurationApiService sessionConfigurationApiService,
            TextWriter output)
        {
            _templateExtractionService = templateExtractionService;
            _sessionConfigurationApiService = sessionConfigurationApiService;
            _output = output;
        }

        public async Task EstablishConnectionAsync(RdpConnectionParameters connectionParameters)
        {
            var tunnel = await TunnelConnector.CreateInstance(new TunnelConnectorSettings(), LogManager.LogFactory)
                .CreateTunnel(new ConnectionRequest
                {
                    ConnectionId = connectionParameters.ConnectionId,
                    DecryptionKey = connectionParameters.DecryptionKey,
                    TgWebSiteDomain = connectionParameters.WebSiteHost
                });

            try
            {
                var address = $"127.0.0.1:{tunnel.LocalPort}";
                var arguments = "/v:" + address;

                if (!string.IsNullOrEmpty(connectionParameters.PublishedAppName))
                {
                    var parameters = await _sessionConfigurationApiService.GetApplicationParametersAsync(
                        connectionParameters.WebSiteHost, tunnel.MachineId, connectionParameters.PublishedAppName);
                    // From here, arguments holds the .rdp file path (temp folder plus ConnectionId
                    // plus .rdp). mstsc takes that path as its only argument in place of /v:.
                    arguments = Path.Combine(Path.GetTempPath(), connectionParameters.ConnectionId + ".rdp");
                    // Each {placeholder} in the template is replaced by its value. When parameters
                    // is null, {program} and {cmdline} get null, and string.Replace then simply
                    // removes those placeholders. {azurejoined} becomes 1 or 0.
                    await File.WriteAllTextAsync(arguments, _templateExtractionService.ExtractTemplate()
                        .Replace("{address}", address)
                        .Replace("{program}", parameters?.ApplicationPath)
                        .Replace("{cmdline}", parameters?.ApplicationCmdParams)
                        .Replace("{name}", connectionParameters.PublishedAppName)
                        .Replace("{azurejoined}", connectionParameters.IsAzureJoined ? "1" : "0"));
                }

                using var process = Process.Start(new ProcessStartInfo(RdpClient, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
                // Standard output is read to the end before waiting for exit, so the redirected
                // pipe is drained while the client runs rather than filling up.
                await _output.WriteAsync(await process.StandardOutput.ReadToEndAsync());
                await process.WaitForExitAsync();
            }
            finally
            {
                (tunnel.RelayTunnel as IRelayTerminatable)?.Terminate();
            }
        }
    }
}
