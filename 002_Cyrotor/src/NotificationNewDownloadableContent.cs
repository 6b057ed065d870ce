/*
 * Notification for new downloadable content. Bind keeps only the content's name, which is a plain
 * string that SerializeElements saves. GetDescription uses that name to look up a GUI element and
 * shows its localized content description, so the element must be registered under the same name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public class NotificationNewDownloadableContent : GuiNotification
{
	public NotificationNewDownloadableContent()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<NewDownloadableContentNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public string DownloadableContentName { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventNewDownloadableContent eventNewDownloadableContent = gameEvent as EventNewDownloadableContent;
		if (eventNewDownloadableContent == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Only the name is kept, not the content object, so a loaded notification can rebuild its
		// text from the GUI element table.
		this.DownloadableContentName = eventNewDownloadableContent.DownloadableContent.Name;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.DownloadableContentName = serializer.SerializeElement<string>("DownloadableContentName", this.DownloadableContentName);
	}

	public override string GetDescription()
	{
		// The GUI element is looked up by the saved name and cast to DownloadableContentGuiElement
		// to reach its ContentDescription.
		DownloadableContentGuiElement downloadableContentGuiElement = Gui.GetGuiElement(this.DownloadableContentName) as DownloadableContentGuiElement;
		return Gui.Localize(downloadableContentGuiElement.ContentDescription);
	}
}
