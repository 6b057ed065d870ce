/*
 * Empire event carrying an election result, which remains publicly settable after the event is
 * created.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventElectionFinished : EmpireEvent
{
	public ElectionResult ElectionResult { get; set; }

	public EventElectionFinished(Cyrotor.Unity.Game.Empire empire, ElectionResult electionResult)
		: base(empire)
	{
		ElectionResult = electionResult;
	}
}
