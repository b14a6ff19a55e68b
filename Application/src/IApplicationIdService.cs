/*
 * Supplies an identifier string for the running application.
 */
namespace Application
{
	public interface IApplicationIdService
	{
		string GetApplicationId();
	}
}
