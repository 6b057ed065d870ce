/*
 * Builds a bailiff warning that lists the resources named by the event as one readable phrase.
 * Bind builds ConcernedResources once. GetDescription inserts it into the base description, and
 * SerializeElements writes it and reads it back.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;

public class NotificationBailiffImminent : GuiNotification
{
	public NotificationBailiffImminent()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public string ConcernedResources { get; private set; }

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventBailiffImminent eventBailiffImminent = gameEvent as EventBailiffImminent;
		if (eventBailiffImminent == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// An empty list leaves ConcernedResources as an empty string; a single entry gets no
		// separator.
		Gui.AssertNotNull(eventBailiffImminent.ConcernedResources);
		this.ConcernedResources = string.Empty;
		for (int i = 0; i < eventBailiffImminent.ConcernedResources.Count; i++)
		{
			// Worked example with resources a, b, c: i=0 adds a, i=1 adds ", " then b, i=2 adds
			// the localized %And then c. With only two entries, i=1 is already the last, so only
			// %And is used.
			if (i > 0 && i < eventBailiffImminent.ConcernedResources.Count - 1)
			{
				this.ConcernedResources += ", ";
			}
			else if (i > 0 && i == eventBailiffImminent.ConcernedResources.Count - 1)
			{
				this.ConcernedResources += Gui.Localize("%And");
			}
			this.ConcernedResources += Gui.GetSymbolString(eventBailiffImminent.ConcernedResources[i], true, false);
		}
		return true;
	}

	public override string GetDescription()
	{
		// The base description acts as the template, and the joined resource phrase is its only
		// argument.
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.ConcernedResources
		});
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.ConcernedResources = serializer.SerializeElement<string>("ConcernedResources", this.ConcernedResources);
	}
}
