/*
 * A contract for fetching a connection's credentials from a host, given the connection id and a
 * decryption key.
 */
using System.Threading.Tasks;
using FenleLio.Connector.Common.Dto;

namespace FenleLio.Connector.Common.Interfaces
{
    public interface ICredentialsReceiver
    {
        Task<ConnectionCredentials> ReceiveCredentialsAsync(string host, string connectionId, string decryptionKey);
    }
}
