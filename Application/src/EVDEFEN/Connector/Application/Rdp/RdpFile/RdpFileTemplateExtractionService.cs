/*
 * Returns the whole text of the RDP template resource that is built into the assembly, as one
 * string.
 */
using System.IO;

namespace EVDEFEN.Connector.Application.Rdp.RdpFile
{
    /// <summary>
    /// Reads the template embedded in this assembly (RemoteAppTemplate.rdp).
    /// </summary>
    public class RdpFileTemplateExtractionService : IRdpFileTemplateExtractionService
    {
        private const string TemplateResourceName = "EVDEFEN.Connector.Application.Rdp.RdpFile.RemoteAppTemplate.rdp";

        public string ExtractTemplate()
        {
            // If the resource name doesn't match, GetManifestResourceStream returns null and the
            // StreamReader constructor throws ArgumentNullException.
            using var stream = typeof(RdpFileTemplateExtractionService).Assembly.GetManifestResourceStream(TemplateResourceName);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
