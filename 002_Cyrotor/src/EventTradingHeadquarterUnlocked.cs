/*
 * Empire-scoped event carrying nothing beyond its empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTradingHeadquarterUnlocked : EmpireEvent
{
	public EventTradingHeadquarterUnlocked(Empire empire) : base(empire)
	{
	}
}
