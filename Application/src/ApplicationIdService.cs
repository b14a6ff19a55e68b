/*
 * Returns a stable installation id. On first use it creates one and stores it through the
 * credentials manager, and later calls return the stored value.
 */
using System;
using Application.Services.Credentials;

namespace Application
{
    public class ApplicationIdService : IApplicationIdService
    {
        private readonly ICredentialsManager _credentialsManager;

        public ApplicationIdService(ICredentialsManager credentialsManager)
        {
            _credentialsManager = credentialsManager;
        }

        string IApplicationIdService.GetApplicationId()
        {
            string installationId = _credentialsManager.GetInstallationId();

            if (string.IsNullOrEmpty(installationId))
            {
                // Format "N" gives 32 hex digits with no hyphens.
                installationId = Guid.NewGuid().ToString("N");
                _credentialsManager.SetInstallationId(installationId);
            }

            return installationId;
        }
    }
}
