using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;
using UnityEngine;

/// <summary>
/// A notification that is raised when the construction queue becomes empty.
/// </summary>
public class NotificationConstructionQueueEmpty : GuiNotification, IStackableNotification
{
	#region attributes
	/// <summary>
	/// The empire about which the notification is related.
	/// </summary>
	public GameEntityGUID EmpireGUID { get; private set; }

	/// <summary>
	/// The list of star systems containing an empty construction queue.
	/// </summary>
	public List<GameEntityGUID> StarSystemGUIDs = new List<GameEntityGUID>();
	#endregion

	/// <summary>
	/// Each instance fetches the shared ConstructionQueueEmptyNotificationWindow. Bind marks that
	/// window dirty, so the window must exist before any event is bound.
	/// </summary>
	public NotificationConstructionQueueEmpty()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<ConstructionQueueEmptyNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	#region GuiNotification Members
	/// <summary>
	/// Queue an <see cref="EventConstructionQueueEmpty"/> to this notification.
	/// </summary>
	/// <param name="gameEvent">The event.</param>
	/// <returns>true if the event is successfully bound to this notification.</returns>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="gameEvent"/> argument is <c>null</c>.
	/// </exception>
	public override bool Bind(GameEvent gameEvent)
	{
		if (false == base.Bind(gameEvent))
		{
			return false;
		}
		EventConstructionQueueEmpty eventConstructionQueueEmpty = gameEvent as EventConstructionQueueEmpty;
		if (eventConstructionQueueEmpty == null)
		{
			Gui.LogError(
				"Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		Game.AssertNotNull(this.StarSystemGUIDs);

		// EmpireGUID is overwritten on every bind, so a stacked notification keeps only the last
		// event's empire. The star system list keeps growing.
		this.EmpireGUID = (eventConstructionQueueEmpty.Empire as Empire).GUID;
		// Duplicates are not filtered. Two events for the same star system add its GUID twice.
		this.StarSystemGUIDs.Add(eventConstructionQueueEmpty.ColonizedStarSystem.GUID);
		// Marks the window dirty so it rebuilds from the grown list.
		this.NotificationWindow.Dirty = true;
		return true;
	}
	/// <summary>
	/// Determines if this notification is relevant to the given event.
	/// </summary>
	/// <param name="gameEvent"></param>
	/// <returns>True if the event is relevant to this notification.</returns>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="gameEvent"/> argument is <c>null</c>.
	/// </exception>
	/// <remarks>
	/// Always returns true.
	/// </remarks>
	public bool IsRelated(GameEvent gameEvent)
	{
		// Any event may stack onto this notification. Bind then rejects events of the wrong type.
		return true;
	}
	public void Clear()
	{
		// Only the star system list is emptied. EmpireGUID keeps its last value until the next
		// bind.
		this.StarSystemGUIDs.Clear();
	}
	/// <summary>
	/// Serializes the attributes of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// Does nothing.
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}
	/// <summary>
	/// Serializes the elements of this element.
	/// </summary>
	/// <param name="serializer">The object serializer.</param>
	/// <remarks>
	/// * StarSystemGUIDs: Serializes the GUIDs of the star systems the notification is about.
	/// * EmpireGUID: Serializes the GUID of the empire the notification is about.
	/// </remarks>
	/// <exception cref="ArgumentNullException">
	/// Thrown if the <paramref name="serializer"/> argument is <c>null</c>.
	/// </exception>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The serializer returns the list to use, so on load the field is replaced rather than
		// appended to.
		this.StarSystemGUIDs = serializer.SerializeElement<GameEntityGUID>("StarSystemGUIDs", this.StarSystemGUIDs, "StarSystemGUID");
		this.EmpireGUID = serializer.SerializeElement<GameEntityGUID>("EmpireGUID", this.EmpireGUID);
	}
	#endregion
}
