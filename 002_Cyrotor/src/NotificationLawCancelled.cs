/*
 * Collects cancelled laws into one stackable notification. Bind appends the law from each
 * cancellation event to CancelledLaws, IsRelated accepts every event, and Clear empties the list.
 * Saving writes only the law names. Reading looks each name up in the law definition database to
 * rebuild the list.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NotificationLawCancelled : GuiNotification, IStackableNotification
{
	public List<LawDefinition> CancelledLaws = new List<LawDefinition>();

	public NotificationLawCancelled()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<LawCancelledNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventLawCancelled eventLawCancelled = gameEvent as EventLawCancelled;
		if (eventLawCancelled == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		Game.AssertNotNull(this.CancelledLaws);
		// Appends instead of replacing, so repeated binds on the same instance accumulate laws.
		this.CancelledLaws.Add(eventLawCancelled.LawDefinition);
		return true;
	}

	public bool IsRelated(GameEvent gameEvent)
	{
		// Returns true for any event, whatever its type.
		return true;
	}

	public void Clear()
	{
		this.CancelledLaws.Clear();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		List<StaticString> list = (from l in this.CancelledLaws
		select l.Name).ToList<StaticString>();
		list = serializer.SerializeElement<StaticString>("CancelledLaws", list);
		// On read, the list is rebuilt from the names. For a name missing from the database, the
		// lookup result is null, and it is added after the assertion.
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
		{
			this.CancelledLaws.Clear();
			IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>(false);
			for (int i = 0; i < list.Count; i++)
			{
				LawDefinition lawDefinition = null;
				database.TryGetValue(list[i], out lawDefinition);
				Game.AssertNotNull(lawDefinition);
				this.CancelledLaws.Add(lawDefinition);
			}
		}
	}
}
