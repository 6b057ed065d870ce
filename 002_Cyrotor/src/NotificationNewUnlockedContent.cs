/*
 * Notification for newly unlocked content. It stores the content name from the event, saves it as
 * an element, and builds the description from the content GUI element registered under that name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public class NotificationNewUnlockedContent : GuiNotification
{
	public NotificationNewUnlockedContent()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<NewUnlockedContentNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public string UnlockedContentName { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventNewUnlockedContent eventNewUnlockedContent = gameEvent as EventNewUnlockedContent;
		if (eventNewUnlockedContent == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// The event provides the name directly. That name is the only state this class adds and
		// saves.
		this.UnlockedContentName = eventNewUnlockedContent.UnlockedContentName;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.UnlockedContentName = serializer.SerializeElement<string>("UnlockedContentName", this.UnlockedContentName);
	}

	public override string GetDescription()
	{
		// Lookup by name through the GUI element table; the result is cast to ContentGuiElement
		// for its ContentDescription.
		ContentGuiElement contentGuiElement = Gui.GetGuiElement(this.UnlockedContentName) as ContentGuiElement;
		return Gui.Localize(contentGuiElement.ContentDescription);
	}
}
