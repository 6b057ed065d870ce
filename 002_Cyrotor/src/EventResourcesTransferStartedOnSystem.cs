/*
 * Marks the start of a resource transfer on a system; all data and the population lookup come from
 * EventResourcesTransferOnSystem.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventResourcesTransferStartedOnSystem : EventResourcesTransferOnSystem
{
	public EventResourcesTransferStartedOnSystem(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem, string notificationEventName, string populationEventName) : base(empire, instigator, colonizedStarSystem, notificationEventName, populationEventName)
	{
	}
}
