/*
 * Turns a pirate mission report event into a notification that keeps a snapshot of the mission's
 * outcome: the interruption cause, ships destroyed and damaged, turns spent blockading, and two
 * resource tables. Bind copies these values once from the event's PirateAction. SerializeElements
 * then writes or reads the same values, so a saved report can be shown without the event. The
 * report window is fetched in the constructor.
 */
using System.Collections.Generic;
using Cyrotor;

public class NotificationPirateMissionReport : NotificationOnGameNode
{
	public System.String InterruptionCause
	{
		get;
		private set;
	}
	
	public System.Int32 DestroyedShipsCount
	{
		get;
		private set;
	}
	
	public System.Int32 DamagedShipsCount
	{
		get;
		private set;
	}
	
	public System.Int32 TurnsSpentBlockading
	{
		get;
		private set;
	}

	public System.Collections.Generic.Dictionary<StaticString, float> RawLeechedResources
	{
		get;
		private set;
	}

	public System.Collections.Generic.Dictionary<StaticString, float> PlayerLeechedResources
	{
		get;
		private set;
	}

	#region Serialization

	public NotificationPirateMissionReport()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PirateMissionReportNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPirateMissionReport eventPirateMissionReport = gameEvent as EventPirateMissionReport;
		if (eventPirateMissionReport == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
		    {
			    base.GetType().ToString(), 
			    gameEvent.GetType().ToString()
		    });
			return false;
		}
		// The interruption cause is kept as its string form, so the saved value is text rather
		// than the cause's own type.
		this.InterruptionCause = eventPirateMissionReport.PirateAction.InterruptionCause.ToString();
		this.DestroyedShipsCount = eventPirateMissionReport.PirateAction.DestroyedShipsCount;
		this.DamagedShipsCount = eventPirateMissionReport.PirateAction.DamagedShipsCount;
		this.TurnsSpentBlockading = eventPirateMissionReport.PirateAction.TurnsSpentBlockading;
		// A new dictionary is filled entry by entry, so the report holds its own table of amounts
		// instead of sharing the event's collection.
		this.RawLeechedResources = new Dictionary<StaticString, float>();
		foreach (KeyValuePair<StaticString, float> resourceEntry in eventPirateMissionReport.PirateAction.RawLeechedResources)
		{
			this.RawLeechedResources.Add(resourceEntry.Key, resourceEntry.Value);
		}
		// PlayerLeechedResources is filled from the action's LeechedResources, while
		// RawLeechedResources above comes from the member of the same name.
		this.PlayerLeechedResources = new Dictionary<StaticString, float>();
		foreach (KeyValuePair<StaticString, float> resourceEntry in eventPirateMissionReport.PirateAction.LeechedResources)
		{
			this.PlayerLeechedResources.Add(resourceEntry.Key, resourceEntry.Value);
		}
		return true;
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Each value is assigned back from SerializeElement, so the same calls write current
		// values when saving and restore them when loading. The element names are the save keys.
		this.InterruptionCause = serializer.SerializeElement<string>("InterruptionCause", this.InterruptionCause);
		this.DestroyedShipsCount = serializer.SerializeElement<int>("DestroyedShipsCount", this.DestroyedShipsCount);
		this.DamagedShipsCount = serializer.SerializeElement<int>("DamagedShipsCount", this.DamagedShipsCount);
		this.TurnsSpentBlockading = serializer.SerializeElement<int>("TurnsSpentBlockading", this.TurnsSpentBlockading);
		this.RawLeechedResources = serializer.SerializeElement<StaticString, float>("RawLeechedResources", this.RawLeechedResources);
		this.PlayerLeechedResources = serializer.SerializeElement<StaticString, float>("PlayerLeechedResources", this.PlayerLeechedResources);
	}

	#endregion
}
