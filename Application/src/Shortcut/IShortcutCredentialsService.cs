using Domain;

namespace Application.Shortcut
{
    /// <summary>
    /// Provides credentials management functionality for shortcuts. 
    /// </summary>
    public interface IShortcutCredentialsService
    {
        /// <summary>
        /// Tries to save credentials in secure storage.
        /// </summary>
        /// <param name="tgCreds">
        /// User credentials.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if credentials have been saved;
        /// otherwise <see langword="false"/>.
        /// </returns>
        bool TrySaveCredentials(Credentials tgCreds);

        /// <summary>
        /// Tries to read user credentials from secure storage.
        /// </summary>
        /// <param name="tgCreds">
        /// User credentials if credentials have been read.
        /// </param>
        /// <param name="upn">
        /// User principal name.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if credentials have been read;
        /// otherwise <see langword="false"/>.
        /// </returns>
        bool TryReadCredentials(out Credentials tgCreds, string upn);

        /// <summary>
        /// Determines whether provided credentials are valid.
        /// </summary>
        /// <param name="tgCcreds">
        /// The credentials.
        /// </param>
        /// <param name="expirationPeriod">
        /// Credentials expiration period.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if credentials are valid; otherwise
        /// <see langword="false"/>.
        /// </returns>
        bool IsCredentialsValid(Credentials tgCcreds, int expirationPeriod);

        /// <summary>
        /// Tries to delete provided credentials.
        /// </summary>
        /// <param name="upn">
        /// User principal name whose credentials to delete.
        /// </param>
        bool TryDeleteCredentials(string upn);
    }
}
