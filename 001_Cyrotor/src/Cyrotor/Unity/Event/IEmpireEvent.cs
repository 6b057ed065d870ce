namespace Cyrotor.Unity.Event
{
	using Cyrotor.Unity.Game;

	/// <summary>
	/// An event that concerns one empire: the quests read that empire's progress from it.
	/// </summary>
	public interface IEmpireEvent
	{
		Empire Empire { get; }
	}
}
