/*
 * Curiosity-discovered event that also records the fleet involved and exposes it through the
 * fleet-event interface. Everything else is inherited.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

public class EventCuriosityDiscoveredWithFleet : EventCuriosityDiscovered, IEventOnFleet
{
	public Fleet Fleet { get; private set; }

	public EventCuriosityDiscoveredWithFleet(Empire empire, Curiosity curiosity, List<CuriosityEffectInfo> curiositiesEffectInfos, bool triggerPopulationEvents, Fleet fleet)
		: base(empire, curiosity, curiositiesEffectInfos, triggerPopulationEvents)
	{
		Fleet = fleet;
	}
}
