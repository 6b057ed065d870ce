/*
 * Carries the auction instructions from a bailiff report event to the bailiff report window. Bind
 * takes the event's Infos list, and SerializeElements writes it and reads it back.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;

public class NotificationBailiffReport : GuiNotification
{
	public NotificationBailiffReport()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<BailiffReportNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public List<AuctionInstruction> Instructions { get; private set; }

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventBailiffReport eventBailiffReport = gameEvent as EventBailiffReport;
		if (eventBailiffReport == null)
		{
			Game.LogError("The event must be an EventBailiffReport.", new object[0]);
			// Any other event type is logged and refused, so no report is created.
			return false;
		}
		this.Instructions = eventBailiffReport.Infos;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The serializer's return value is assigned back, which covers both writing and reading
		// with one call.
		this.Instructions = serializer.SerializeElement<AuctionInstruction>("Instructions", this.Instructions);
	}
}
