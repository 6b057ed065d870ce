/*
 * An empire event for an encounter, which passes the encounter in its base arguments and also
 * keeps it as a property.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventBattleEnded : EmpireEvent
{
	public EventBattleEnded(Empire empire, Encounter encounter) : base(empire, new object[]
	{
		encounter
	})
	{
		this.Encounter = encounter;
	}

	public Encounter Encounter { get; private set; }
}
