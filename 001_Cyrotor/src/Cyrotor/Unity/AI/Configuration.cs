/*
 * Names the configurations for which IAILoaderService registers assembly paths; Release is 0, the
 * default.
 */
namespace Cyrotor.Unity.AI
{
	public enum Configuration : int
	{
		Release = 0,
		Debug = 1,
	}
}
