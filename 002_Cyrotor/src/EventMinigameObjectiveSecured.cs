/*
 * A GameEvent that implements IEmpireEvent itself, storing its own Empire along with the secured
 * objective.
 */
using Cyrotor.Unity.Event;

public class EventMinigameObjectiveSecured : GameEvent, IEmpireEvent
{
	public EventMinigameObjectiveSecured(Cyrotor.Unity.Game.Empire empire, MinigameObjective objective) : base()
	{
		this.Empire = empire;
		this.Objective = objective;
	}

	public Cyrotor.Unity.Game.Empire Empire { get; private set; }

	public MinigameObjective Objective { get; private set; }
}
