/*
 * Empire event carrying the encounter for a battle report, which is also handed to the base event
 * constructor.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventBattleReport : EmpireEvent
{
	public Encounter Encounter { get; private set; }

	public EventBattleReport(Empire empire, Encounter encounter)
		: base(empire, encounter)
	{
		Encounter = encounter;
	}
}
