/*
 * A game event that carries one integer level, set at construction.
 */
using Cyrotor.Unity.Event;

public class EventAcademyLevelup : GameEvent
{
	public EventAcademyLevelup(int level)
	{
		this.Level = level;
	}

	public int Level { get; private set; }
}
