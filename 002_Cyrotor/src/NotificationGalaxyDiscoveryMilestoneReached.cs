/*
 * Carries one ratio from a galaxy discovery milestone event into a notification in the information
 * window. Bind copies the ratio from the matching event. The title, description and large image
 * then insert that ratio into text or texture names taken from the base class. Serialization keeps
 * the ratio for data of version 1 and later.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

[SerializationVersion(1u)]
public class NotificationGalaxyDiscoveryMilestoneReached : GuiNotification
{
	public int Ratio
	{
		get;
		private set;
	}

	public NotificationGalaxyDiscoveryMilestoneReached()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
		this.AddLifeIfTurnIsPending();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventGalaxyDiscoveryMilestoneReached eventGalaxyDiscoveryMilestoneReached = gameEvent as EventGalaxyDiscoveryMilestoneReached;
		if (eventGalaxyDiscoveryMilestoneReached == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Ratio is the only state this class adds, and all three display overrides below read it.
		this.Ratio = eventGalaxyDiscoveryMilestoneReached.Ratio;
		return true;
	}

	public override string GetTitle()
	{
		// The base title acts as a format string whose {0} receives the ratio, and the description
		// below works the same way.
		return string.Format(base.GetTitle(), new object[]
		{
			this.Ratio
		});
	}

	public override string GetDescription()
	{
		return string.Format(base.GetDescription(), new object[]
		{
			this.Ratio
		});
	}

	public override Texture2D GetImage()
	{
		// Looks up a texture named after the large icon with the ratio appended, so a ratio of 50
		// appends 50. If no such texture exists, the base image is used.
		Texture2D texture2D = AgeManager.Instance.FindDynamicTexture(this.guiElement.Icons[Gui.ImageSize.Large] + this.Ratio, false, false);
		if (null != texture2D)
		{
			return texture2D;
		}
		return base.GetImage();
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Ratio is read or written only for data of version 1 or later, so older data leaves Ratio
		// at its current value.
		if (versionNumber >= 1u)
		{
			this.Ratio = serializer.SerializeElement<int>("Ratio", this.Ratio);
		}
	}
}
