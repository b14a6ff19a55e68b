/*
 * Names the deployment environments code can tell apart: production, test, staging or other.
 */
namespace Application
{
	public enum AppEnvironment
	{
		Production,
		TestQA,
		Staging,
		Other
	}
}
