/*
 * Subtype of the contextual diplomatic exchange event with no members; only its type tells it
 * apart.
 */
using Cyrotor.Unity.Game;

public class EventContextualDiplomaticExchangeStarted : EventOnContextualDiplomaticExchange
{
	public EventContextualDiplomaticExchangeStarted(Cyrotor.Unity.Game.Empire empire, ContextualDiplomaticExchange exchange)
		: base(empire, exchange)
	{
	}
}
