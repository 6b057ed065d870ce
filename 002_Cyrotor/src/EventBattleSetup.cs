/*
 * Empire event carrying the encounter being set up, which is also handed to the base event
 * constructor.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventBattleSetup : EmpireEvent
{
	public Encounter Encounter { get; private set; }

	public EventBattleSetup(Empire empire, Encounter encounter)
		: base(empire, encounter)
	{
		Encounter = encounter;
	}
}
