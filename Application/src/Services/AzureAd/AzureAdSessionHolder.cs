/*
 * Ties the binding of an MSAL token cache to a local-storage cache helper to a using block. Create
 * binds on construction, and Dispose unbinds and then clears both fields, so a second Dispose does
 * nothing. A default instance has null fields, so the null-conditional calls make binding and
 * unbinding no-ops.
 */
namespace Application.Services.AzureAd
{
    using System;
    using Microsoft.Identity.Client;

    public struct AzureAdSessionHolder : IDisposable
    {
        private MsalTokenLocalStorageCacheHelper _cacheHelper;
        private ITokenCache _tokenCache;

        private AzureAdSessionHolder(MsalTokenLocalStorageCacheHelper cacheHelper, ITokenCache tokenCache)
        {
            _cacheHelper = cacheHelper;
            _tokenCache = tokenCache;
            Init();
        }

        public void Dispose()
        {
            _cacheHelper?.Unbind(_tokenCache);
            _cacheHelper = null;
            _tokenCache = null;
        }

        public static AzureAdSessionHolder Create(MsalTokenLocalStorageCacheHelper cacheHelper, ITokenCache tokenCache)
        {
            return new AzureAdSessionHolder(cacheHelper, tokenCache);
        }

        public static AzureAdSessionHolder CreateDefault()
        {
            return new AzureAdSessionHolder();
        }

        private void Init()
        {
            _cacheHelper?.Bind(_tokenCache);
        }
    }
}
