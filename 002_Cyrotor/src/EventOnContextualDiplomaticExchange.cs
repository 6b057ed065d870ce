/*
 * Base empire event that stores the contextual diplomatic exchange it concerns.
 */
using Cyrotor.Unity.Event;

public abstract class EventOnContextualDiplomaticExchange : EmpireEvent
{
	public EventOnContextualDiplomaticExchange(Cyrotor.Unity.Game.Empire empire, ContextualDiplomaticExchange exchange) : base(empire)
	{
		this.Exchange = exchange;
	}

	public ContextualDiplomaticExchange Exchange { get; private set; }
}
