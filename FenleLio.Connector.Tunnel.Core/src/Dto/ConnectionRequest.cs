/*
 * Carries the connection id, decryption key and website domain that credential fetching uses.
 */
namespace FenleLio.Connector.Tunnel.Core.Dto
{
    public class ConnectionRequest
    {
        public string ConnectionId { get; set; }
        public string DecryptionKey { get; set; }
        public string TgWebSiteDomain { get; set; }
    }
}
