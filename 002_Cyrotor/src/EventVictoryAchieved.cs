/*
 * Unlike the empire events, it derives from GameEvent and stores its own empire, alongside the
 * victory type name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventVictoryAchieved : GameEvent, IEmpireEvent
{
	public EventVictoryAchieved(Cyrotor.Unity.Game.Empire empire, StaticString victoryType)
	{
		Empire = empire;
		VictoryType = victoryType;
	}

	public Cyrotor.Unity.Game.Empire Empire { get; private set; }
	public StaticString VictoryType { get; private set; }
}
