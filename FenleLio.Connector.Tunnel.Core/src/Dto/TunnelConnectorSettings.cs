namespace FenleLio.Connector.Tunnel.Core.Dto
{
    /// <summary>
    /// Applied through CreateInstance into static AppSettings, so it affects every connector in the
    /// process.
    /// </summary>
    public class TunnelConnectorSettings
    {
        /// <summary>
        /// If set, the local tunnel Port is selected in sequence starting when this range start.
        /// Useful when specifying exceptions in firewall
        /// </summary>
        public int? PortsSelectionRangeStart { get; set; }
    }
}
