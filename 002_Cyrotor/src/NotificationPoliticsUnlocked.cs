/*
 * Announces that a politics has been unlocked and keeps just the politics name. Bind takes the
 * name from the event and SerializeElements saves it. Title, description and image are rebuilt
 * from that name on each request, through the politics GUI wrapper and a dynamic texture lookup.
 */
using UnityEngine;

public class NotificationPoliticsUnlocked : GuiNotification
{
	private Cyrotor.StaticString politicsName;
	
	#region Serialization
	
	public NotificationPoliticsUnlocked()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPoliticsUnlocked eventPoliticsUnlocked = gameEvent as EventPoliticsUnlocked;
		if (eventPoliticsUnlocked == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString()
                , gameEvent.GetType().ToString()
            });
			return false;
		}
		this.politicsName = eventPoliticsUnlocked.Politics.Name;
		return true;
	}
	
	public override string GetTitle()
	{
		GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(this.politicsName);
		// The type's own name is the key for the localized title template, which receives the
		// politics title as its argument. GetDescription works the same way.
		return Gui.Localize(Gui.GetTitle(this.GetType().ToString()), guiPolitics.Title);
	}

	public override string GetDescription()
	{
		GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(this.politicsName);
		return Gui.Localize(Gui.GetDescription(this.GetType().ToString()), guiPolitics.Title);
	}
	
	public override Texture2D GetImage()
	{
		// The texture is looked up by a name formed by appending the politics name directly to the
		// element's Large icon name, with no separator.
		return AgeManager.Instance.FindDynamicTexture(this.guiElement.Icons[Gui.ImageSize.Large] + (string)this.politicsName, false, false);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.politicsName = serializer.SerializeElement<Cyrotor.StaticString>("PoliticsName", this.politicsName);
	}

	#endregion
}
