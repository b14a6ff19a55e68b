/*
 * Signs a named user in or out through Azure AD, and reports whether a silent sign-in succeeded.
 */
using System.Threading.Tasks;

namespace Application.Services.AzureAd
{
	public interface IAzureAdAuthenticationService
	{
		Task AuthenticateAsync(string username);

		Task SignOutAsync(string username);

		Task<bool> TryAuthenticateInSilentModeAsync(string username);
	}
}
