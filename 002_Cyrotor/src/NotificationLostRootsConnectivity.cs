/*
 * Carries the system IDs from a lost-roots-connectivity event to its own window. The IDs are saved
 * as a list element whose items are named SystemID.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.Collections.Generic;

public class NotificationLostRootsConnectivity : GuiNotification
{
	public List<GameEntityGUID> SystemIDs { get; private set; }

	public NotificationLostRootsConnectivity()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<LostRootsConnectivityNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventLostRootsConnectivity eventLostRootsToConnectivity = gameEvent as EventLostRootsConnectivity;
		if (eventLostRootsToConnectivity == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// An event with no system IDs fails the bind, so a bound notification holds at least one
		// ID.
		if (eventLostRootsToConnectivity.SystemIDs.Count == 0)
		{
			return false;
		}
		// Keeps the event's list object itself rather than a copy.
		this.SystemIDs = eventLostRootsToConnectivity.SystemIDs;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.SystemIDs = serializer.SerializeElement<GameEntityGUID>("SystemIDs", this.SystemIDs, "SystemID");
	}
}
