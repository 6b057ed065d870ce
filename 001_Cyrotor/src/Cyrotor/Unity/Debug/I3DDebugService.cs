namespace Cyrotor.Unity.Debug
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Draws debug shapes in the 3D view (gizmos or meshes, depending on the manager that implements it).
	/// </summary>
	public interface I3DDebugService : IService
	{
	}
}
