namespace Cyrotor.Unity.Prism
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The analytics service.
	/// </summary>
	public interface IPrismService : IService
	{
	}
}
