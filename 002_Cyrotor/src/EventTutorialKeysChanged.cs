/*
 * Payload-free event. GetKeys reads the active keys from the tutorial service when called, not
 * when the event was raised.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class EventTutorialKeysChanged : GameEvent
{
	public EventTutorialKeysChanged()
	{
	}

	public TutorialKey[] GetKeys()
	{
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Game.AssertNotNull(tutorialManagementService);
		return TutorialKey.ToTutorialKeyArray(tutorialManagementService.ActiveKeys);
	}
}
