/*
 * Empire event holding the election action definition that was applied; the definition stays
 * publicly settable after construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventElectionActionApplied : EmpireEvent
{
	public ElectionActionDefinition ElectionActionDefinition { get; set; }

	public EventElectionActionApplied(Cyrotor.Unity.Game.Empire empire, ElectionActionDefinition actionDefinition)
		: base(empire)
	{
		ElectionActionDefinition = actionDefinition;
	}
}
