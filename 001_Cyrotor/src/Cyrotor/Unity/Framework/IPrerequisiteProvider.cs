namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Something whose prerequisites PrerequisiteHelper checks against a simulation object or context.
	/// </summary>
	public interface IPrerequisiteProvider
	{
		Prerequisite[] Prerequisites { get; }
	}
}
