/*
 * Fallback notification that shows the raw event: the title is the event's type name and the
 * description is its ToString text. Both strings are saved as elements, so the text stays
 * available after reloading without the event.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

public class NotificationInformation : GuiNotification
{
	private string title;

	private string description;

	public NotificationInformation()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// Any event type is accepted here, with no cast or check beyond the base bind.
		this.title = gameEvent.GetType().ToString();
		this.description = gameEvent.ToString();
		return true;
	}

	public override string GetTitle()
	{
		return this.title;
	}

	public override string GetDescription()
	{
		return this.description;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.title = serializer.SerializeElement<string>("Title", this.title);
		this.description = serializer.SerializeElement<string>("Description", this.description);
	}
}
