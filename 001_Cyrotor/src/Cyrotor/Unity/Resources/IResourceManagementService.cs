namespace Cyrotor.Unity.Resources
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The resources and asset bundles, registered by <see cref="ResourceManager"/>.
	/// </summary>
	public interface IResourceManagementService : IService
	{
	}
}
