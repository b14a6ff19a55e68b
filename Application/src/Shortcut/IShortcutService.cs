using System.Threading.Tasks;
using Domain;
using Domain.Shortcut;

namespace Application.Shortcut
{
    public interface IShortcutService
    {
        /// <summary>
        /// Creates a shortcut file for the given remote resource, such as a machine or a published
        /// app.
        /// </summary>
        Task CreateShortcutAsync(IRemoteResource resource);

        /// <summary>
        /// Tries to delete the specified file ignoring all specified exceptions.
        /// </summary>
        /// <param name="filePath">
        /// A path to the file which should be deleted.
        /// </param>
        void DeleteShortcut(string filePath);

        /// <summary>
        /// Read and decrypt shortcut file on path
        /// </summary>
        /// <param name="path">
        /// Path to shortcut file.
        /// </param>
        /// <returns>
        /// Shortcut file information.
        /// </returns>
        Task<ShortcutData> ReadShortcutAsync(string path);

        /// <summary>
        /// Starts an RDP session from data read by ReadShortcutAsync using the given credentials;
        /// the result tells whether the session was started.
        /// </summary>
        Task<bool> StartRdpFromShortcut(ShortcutData data, Credentials credentials);

        /// <summary>
        /// Saving credentials in trusted storage
        /// </summary>
        /// <param name="username">
        /// Username.
        /// </param>
        /// <param name="password">
        /// Password.
        /// </param>
        bool TrySaveCredentials(string username, string password);
    }
}
