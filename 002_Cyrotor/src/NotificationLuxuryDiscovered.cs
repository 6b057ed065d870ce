/*
 * Turns a luxury-discovered game event into a GUI notification. Bind copies the resource name from
 * the event, and GetDescription fills the base description template with that name's localized
 * title and symbol. SerializeElements saves and restores the name, so a reloaded notification can
 * rebuild its text without the event.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationLuxuryDiscovered : GuiNotification
{
	public NotificationLuxuryDiscovered()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<LuxuryDiscoveredNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public StaticString LuxuryName { get; private set; }

	/// <summary>
	/// Base binding must succeed first; an event of any other type is logged and rejected, and
	/// LuxuryName stays unset.
	/// </summary>
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventLuxuryDiscovered eventLuxuryDiscovered = gameEvent as EventLuxuryDiscovered;
		if (eventLuxuryDiscovered == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		this.LuxuryName = eventLuxuryDiscovered.ResourceName;
		return true;
	}

	public override string GetDescription()
	{
		string description = Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GetLocalizedTitle(this.LuxuryName),
			Gui.GetSymbolString(this.LuxuryName, true, false)
		});
		return description;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.LuxuryName = serializer.SerializeElement<StaticString>("LuxuryName", this.LuxuryName);
	}
}
