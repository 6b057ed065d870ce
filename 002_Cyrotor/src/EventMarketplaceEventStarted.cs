/*
 * GameEvent that carries the marketplace event that started.
 */
using Cyrotor.Unity.Event;

public class EventMarketplaceEventStarted : GameEvent
{
	public EventMarketplaceEventStarted(MarketplaceEvent marketplaceEvent) : base()
	{
		this.Event = marketplaceEvent;
	}

	public MarketplaceEvent Event { get; private set; }
}
