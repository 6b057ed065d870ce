/*
 * Announces a newly started government. Bind keeps only the government definition name. That name
 * is localized into the title, highlighted in the description and appended to the large icon name
 * to find a specific image. It is saved as an element, so the text can be rebuilt after reloading
 * without the event.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

public class NotificationGovernmentStarted : GuiNotification
{
	private string newGovernmentDefinitionName;

	public NotificationGovernmentStarted()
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
		EventGovernmentStarted eventGovernmentStarted = gameEvent as EventGovernmentStarted;
		if (eventGovernmentStarted == null)
		{
			// When the event has another type, Bind returns false without logging anything.
			return false;
		}
		this.newGovernmentDefinitionName = eventGovernmentStarted.ActiveGovernment.Definition.Name;
		return true;
	}

	public override string GetTitle()
	{
		// The base title is localized with the localized government title as its argument.
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.Localize(Gui.GetTitle(this.newGovernmentDefinitionName))
		});
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.HighlightText(Gui.Localize(Gui.GetTitle(this.newGovernmentDefinitionName)))
		});
	}

	public override Texture2D GetImage()
	{
		// When no texture exists for the icon name plus the definition name, the base image is
		// used instead.
		Texture2D texture2D = AgeManager.Instance.FindDynamicTexture(this.guiElement.Icons[Gui.ImageSize.Large] + this.newGovernmentDefinitionName, false, false);
		if (null != texture2D)
		{
			return texture2D;
		}
		return base.GetImage();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.newGovernmentDefinitionName = serializer.SerializeElement<string>("NewGovernmentDefinitionName", this.newGovernmentDefinitionName);
	}
}
