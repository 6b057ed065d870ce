/*
 * Shows a message identified by a single reference key. Bind copies the key from the
 * information-message event. The title, description, large image and icons of any requested size
 * are all looked up from that key through Gui helpers. Only the key is saved.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

public class NotificationInformationMessage : GuiNotification
{
	private StaticString messageReference;

	public NotificationInformationMessage()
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
		EventInformationMessage eventInformationMessage = gameEvent as EventInformationMessage;
		// The event type is checked only by assertion rather than by returning false like the
		// other notifications.
		Gui.AssertNotNull(eventInformationMessage);
		this.messageReference = eventInformationMessage.MessageReference;
		Gui.AssertNotNull(this.messageReference);
		return true;
	}

	public override string GetTitle()
	{
		return Gui.GetTitle(this.messageReference);
	}

	public override string GetDescription()
	{
		return Gui.GetDescription(this.messageReference);
	}

	public override Texture2D GetImage()
	{
		return Gui.GetTexture(this.messageReference, Gui.ImageSize.Large, null);
	}

	/// <summary>
	/// Unlike GetImage, which always uses the large size, this passes the requested size through.
	/// </summary>
	public override Texture2D GetIcon(StaticString imageSize)
	{
		return Gui.GetTexture(this.messageReference, imageSize, null);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.messageReference = serializer.SerializeElement<StaticString>("MessageReference", this.messageReference);
	}
}
