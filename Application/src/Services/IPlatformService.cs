/*
 * Opens a URL and reports the application's version through the host platform.
 */
namespace Application.Services
{
    public interface IPlatformService
	{
		void OpenURL(string url);
		string GetVersion();
	}
}
