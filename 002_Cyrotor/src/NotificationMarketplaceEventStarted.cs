/*
 * Notifies that a marketplace event has started. Bind records the event's name, target and
 * remaining turns; these are serialized as attributes and later passed to the localization
 * templates. The description template comes from the event name's own GUI element rather than from
 * this notification's.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationMarketplaceEventStarted : GuiNotification
{
	public NotificationMarketplaceEventStarted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public StaticString EventName { get; private set; }

	public StaticString Target { get; private set; }

	public string LocalizedTarget
	{
		get
		{
			GuiElement guiElement = Gui.GetGuiElement(this.Target);
			// With no GUI element for the target, the raw StaticString is returned and converted
			// to string.
			if (guiElement == null)
			{
				return Target;
			}

			string text = Gui.Localize(guiElement.Title);
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement == null)
			{
				return text;
			}

			// Extended elements get their symbol string prepended to the localized title.
			return Gui.GetSymbolString(extendedGuiElement, true) + text;
		}
	}

	public int Duration { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventMarketplaceEventStarted eventMarketplaceEventStarted = gameEvent as EventMarketplaceEventStarted;
		if (eventMarketplaceEventStarted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
        }

		this.EventName = eventMarketplaceEventStarted.Event.Name;
		this.Duration = eventMarketplaceEventStarted.Event.RemainingTurns;
		this.Target = eventMarketplaceEventStarted.Event.Target;
		return true;
	}

	public override string GetDescription()
	{
		return Gui.Localize(Gui.GetDescription(this.EventName), new object[]
		{
			this.LocalizedTarget,
			this.Duration
		});
	}

	public override string GetTitle()
	{
		// The event's own title is localized with the target as its argument, and the result
		// becomes the first argument of this notification's title template, with Duration second.
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.Localize(Gui.GetTitle(this.EventName), new object[]
			{
				this.LocalizedTarget
			}),
			this.Duration
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		this.Duration = serializer.SerializeAttribute("Duration", this.Duration);
		// EventName is stored under the attribute name "ItemName"; renaming that attribute would
		// stop saved notifications from reading back their event name.
		this.EventName = serializer.SerializeAttribute("ItemName", this.EventName);
		this.Target = serializer.SerializeAttribute("Target", this.Target);
	}
}
