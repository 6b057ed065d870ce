namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// A task that runs on a runtime module (its publication, for one).
	/// </summary>
	public interface IRuntimeModuleTask
	{
	}
}
