namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// The kind of a runtime module: one standalone module first, then at most one conversion and
	/// any extensions over it (see Runtime's configuration check).
	/// </summary>
	public enum RuntimeModuleType
	{
		Standalone,

		Conversion,

		Extension,

		GameRules,

		Core,
	}
}
