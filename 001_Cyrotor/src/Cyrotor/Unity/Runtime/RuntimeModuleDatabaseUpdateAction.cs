namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// What changed in the database of the available runtime modules; its listeners only rebuild
	/// their list and read no value of it.
	/// </summary>
	public enum RuntimeModuleDatabaseUpdateAction
	{
		Added,
	}
}
