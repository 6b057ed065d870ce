/*
 * Turns a resource-transfer event into a notice whose text and pictures all come from the event's
 * notification name. Bind copies that name into EventName. The title, description, image and icon
 * all use it as their lookup key. Serialization writes it back, so a reloaded notice finds the
 * same strings and textures.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationResourcesTransferred : NotificationOnGameNode
{
	public static readonly StaticString NotificationAbductionStarted = "NotificationAbductionStarted";

	public static readonly StaticString NotificationAbductionStockEmpty = "NotificationAbductionStockEmpty";

	public StaticString EventName
	{
		get;
		private set;
	}

	public NotificationResourcesTransferred()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnResourcesTransfer eventOnResourcesTransfer = gameEvent as EventOnResourcesTransfer;
		if (eventOnResourcesTransfer == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Everything shown later is keyed on this name, so a notice bound to a different event
		// name shows entirely different text.
		this.EventName = eventOnResourcesTransfer.NotificationEventName;
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(Gui.GetTitle(this.EventName), new object[]
		{
			base.GameNode.LocalizedName
		});
	}

	public override string GetDescription()
	{
		// The stock-empty text takes one argument, the node name; every other name gets the
		// instigator in slot 0 and the node name in slot 1.
		if (this.EventName == NotificationResourcesTransferred.NotificationAbductionStockEmpty)
		{
			return Gui.Localize(Gui.GetDescription(this.EventName), new object[]
			{
				base.GameNode.LocalizedName
			});
		}
		return Gui.Localize(Gui.GetDescription(this.EventName), new object[]
		{
			base.InstigatorToString,
			base.GameNode.LocalizedName
		});
	}

	public override Texture2D GetImage()
	{
		return Gui.GetTexture(this.EventName, Gui.ImageSize.Large, null);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		return Gui.GetTexture(this.EventName, imageSize, null);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.EventName = serializer.SerializeElement<StaticString>("EventName", this.EventName);
	}
}
