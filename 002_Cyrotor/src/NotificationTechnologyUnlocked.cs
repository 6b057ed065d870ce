/*
 * Notice for an unlocked technology. After filtering, Bind keeps only the technology's name. The
 * title localizes that technology's own title and puts it into the notice's title. The name is the
 * only serialized field.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationTechnologyUnlocked : GuiNotification
{
	private StaticString technologyUnlockedName;

	/// <summary>
	/// Read-only outside the class; it is set only through the field, in Bind and in
	/// deserialization.
	/// </summary>
	public StaticString TechnologyUnlockedName
	{
		get
		{
			return this.technologyUnlockedName;
		}
		private set
		{
			this.technologyUnlockedName = value;
		}
	}

	public NotificationTechnologyUnlocked()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<TechnologyUnlockedNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventTechnologyUnlocked eventTechnologyUnlocked = gameEvent as EventTechnologyUnlocked;
		if (eventTechnologyUnlocked == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Rejected when the event says not to show it, or when the technology's visibility is
		// Hidden.
		if (!eventTechnologyUnlocked.ShowNotification)
		{
			return false;
		}
		if (eventTechnologyUnlocked.TechnologyDefinition.Visibility == TechnologyDefinitionVisibility.Hidden)
		{
			return false;
		}
		this.technologyUnlockedName = eventTechnologyUnlocked.TechnologyDefinition.Name;
		return true;
	}

	public override string GetTitle()
	{
		// Two localizations: the technology's title key is resolved first, then passed as argument
		// 0 of the notice title.
		string arg = Gui.Localize(Gui.GetTitle(this.technologyUnlockedName));
		return Gui.Localize(base.GetTitle(), new object[]
		{
			arg
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Saved under "TechnologyUnlockedName"; loading restores the only state the title needs.
		this.technologyUnlockedName = serializer.SerializeElement<StaticString>("TechnologyUnlockedName", this.technologyUnlockedName);
	}
}
