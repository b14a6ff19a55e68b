/*
 * Saves, reads and removes stored credentials, for the current user or a named one, and keeps an
 * installation id string beside them.
 */
using Domain;

namespace Application.Services.Credentials
{
	public interface ICredentialsManager
    {
        bool CredentialsExists();

        Domain.Credentials GetCredentials();

        Domain.Credentials GetCredentialsForUser(string userName);

        void SetCredentials(Domain.Credentials credentials);

        void RemoveCredentials();

        void SetInstallationId(string id);

        string GetInstallationId();
    }
}
