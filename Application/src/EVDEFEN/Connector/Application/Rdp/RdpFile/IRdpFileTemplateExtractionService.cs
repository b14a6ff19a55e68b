namespace EVDEFEN.Connector.Application.Rdp.RdpFile
{
    public interface IRdpFileTemplateExtractionService
    {
        /// <summary>
        /// The .rdp file template for a RemoteApp session, with the placeholders {address},
        /// {program}, {cmdline}, {name} and {azurejoined}.
        /// </summary>
        string ExtractTemplate();
    }
}
