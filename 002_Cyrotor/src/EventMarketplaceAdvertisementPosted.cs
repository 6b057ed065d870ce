/*
 * GameEvent that carries a posted marketplace advertisement as it was passed in.
 */
using Cyrotor.Unity.Event;

public class EventMarketplaceAdvertisementPosted : GameEvent
{
	public EventMarketplaceAdvertisementPosted(MarketplaceAdvertisement advertisement)  : base()
	{
		this.Advertisement = advertisement;
	}

	public MarketplaceAdvertisement Advertisement { get; private set; }
}
