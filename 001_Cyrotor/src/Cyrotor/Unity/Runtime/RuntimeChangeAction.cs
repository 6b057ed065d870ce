namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// What happened to the runtime, as the runtime service tells its listeners.
	/// </summary>
	public enum RuntimeChangeAction
	{
		Created,

		Loaded,

		Reload,

		Reset,

		Unload,

		Database,

		ModelChanged,

		Added,

		Removed,
	}
}
