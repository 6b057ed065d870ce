/*
 * Notice asking for a technology, shown in its own window. Bind records the index of the event's
 * empire in EmpireIndex, which is written and read back as an element. Attribute serialization
 * adds nothing beyond the base.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using System;

public class NotificationTechnologyNeeded : GuiNotification
{
	/// <summary>
	/// Stored as a plain int, the same form in which it is serialized.
	/// </summary>
	public int EmpireIndex;

	public NotificationTechnologyNeeded()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<TechnologyNeededNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventTechnologyNeeded eventTechnologyNeeded = gameEvent as EventTechnologyNeeded;
		if (eventTechnologyNeeded == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.EmpireIndex = eventTechnologyNeeded.Empire.Index;
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Saved notices load only if the element name "EmpireIndex" stays the same.
		this.EmpireIndex = serializer.SerializeElement<int>("EmpireIndex", this.EmpireIndex);
	}
}
