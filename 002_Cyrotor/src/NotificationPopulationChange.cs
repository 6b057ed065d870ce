/*
 * Base for notifications that gather population changes in star systems into one stackable notice.
 * Each bound EventOnPopulationStarSystem appends a PopulationChange holding the star system GUID
 * and the affinity as a string. Clear empties the list, and SerializeElements saves it as repeated
 * PopulationChange elements. Subclasses filter which event type may reach this Bind.
 */
using System.Collections.Generic;

public abstract class NotificationPopulationChange : GuiNotification, IStackableNotification
{
	/// <summary>
	/// One saved change. The parameterless constructor leaves both fields empty for
	/// SerializeAttributes to fill, and the entry writes no child elements.
	/// </summary>
	public class PopulationChange : Cyrotor.Serialization.ISerializable
	{
		public GameEntityGUID StarSystemGUID;

		public string PopulationAffinity;

		public PopulationChange(EventOnPopulationStarSystem gameEvent)
		{
			this.StarSystemGUID = gameEvent.ColonizedStarSystem.GUID;
			this.PopulationAffinity = (string)gameEvent.PopulationStarSystem.Affinity;
		}

		protected PopulationChange()
		{
		}

		public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			this.StarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("StarSystemGUID", this.StarSystemGUID);
			this.PopulationAffinity = serializer.SerializeAttribute<string>("PopulationAffinity", this.PopulationAffinity);
		}

		public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
		}
	}

	public List<PopulationChange> PopulationChanges = new List<PopulationChange>();

	#region Serialization

	public NotificationPopulationChange()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PopulationChangeNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnPopulationStarSystem eventOnPopulationStarSystem = null;
		if (gameEvent is EventOnPopulationStarSystem)
		{
			eventOnPopulationStarSystem = (gameEvent as EventOnPopulationStarSystem);
		}
		if (eventOnPopulationStarSystem == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString()
                , gameEvent.GetType().ToString()
            });
			return false;
		}
		Game.AssertNotNull(this.PopulationChanges);
		// Each successful bind adds an entry rather than replacing one, so binding three events
		// gives three entries until Clear is called.
		this.PopulationChanges.Add(new PopulationChange(eventOnPopulationStarSystem));
		return true;
	}

	/// <summary>
	/// Answers true for every event it is given.
	/// </summary>
	public bool IsRelated(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		return true;
	}

	public void Clear()
	{
		this.PopulationChanges.Clear();
	}


	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The list is reassigned from the serializer, so loading replaces it. Each entry is stored
		// under the element name PopulationChange.
		this.PopulationChanges = serializer.SerializeElement<PopulationChange>("PopulationChanges", this.PopulationChanges, "PopulationChange");
	}

	#endregion
}
