/*
 * Carries a named fleet mission, the fleet it goes to and two lists of targets. Pack writes these
 * fields in one fixed order (name, fleet, target empires, targets, mission GUID), and Unpack reads
 * them back in that same order. Both target arrays pass through WriteGUIDs and ReadGUIDs as a
 * count followed by that many GUIDs. The shorter constructor passes GameEntityGUID.Zero as the
 * mission GUID, and the longer one stores it unchanged.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Gives a fleet a new fleet mission against target empires and targets. The server posts it, so
/// it carries no empire index; the preprocessor generates the mission's GUID when none is given.
/// </summary>
public class OrderCreateFleetMission : global::Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateFleetMission";

	public OrderCreateFleetMission(StaticString fleetMissionName, GameEntityGUID fleetGUID, GameEntityGUID[] targetEmpiresGUIDs, GameEntityGUID[] targetGUIDs) : this(fleetMissionName, fleetGUID, targetEmpiresGUIDs, targetGUIDs, GameEntityGUID.Zero)
	{
	}

	public OrderCreateFleetMission(StaticString fleetMissionName, GameEntityGUID fleetGUID, GameEntityGUID[] targetEmpiresGUIDs, GameEntityGUID[] targetGUIDs, GameEntityGUID missionGUID)
	{
		this.FleetMissionName = fleetMissionName;
		this.FleetGUID = fleetGUID;
		this.TargetEmpiresGUIDs = targetEmpiresGUIDs;
		this.TargetGUIDs = targetGUIDs;
		this.MissionGUID = missionGUID;
	}

	public override StaticString Path
	{
		get { return OrderCreateFleetMission.AuthenticationPath; }
	}

	[Flow(Control.RequiredRead)]
	public StaticString FleetMissionName { get; private set; }

	[Flow(Control.RequiredRead)]
	public GameEntityGUID FleetGUID { get; private set; }

	[Flow(Control.RequiredRead)]
	public GameEntityGUID[] TargetEmpiresGUIDs { get; private set; }

	[Flow(Control.RequiredRead)]
	public GameEntityGUID[] TargetGUIDs { get; private set; }

	/// <summary>
	/// Unlike the RequiredRead inputs above, this is flagged Determinist and CleanRead and has a
	/// public setter; it is the last value packed.
	/// </summary>
	[Flow(Control.Determinist | Control.CleanRead)]
	public GameEntityGUID MissionGUID { get; set; }

	/// <summary>
	/// A null array goes out as -1 and comes back null, which the preprocessor refuses.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null name goes out as StaticString.Empty, so the writer is never handed null.
		writer.Write(this.FleetMissionName ?? StaticString.Empty);
		writer.Write(this.FleetGUID);
		OrderCreateFleetMission.WriteGUIDs(writer, this.TargetEmpiresGUIDs);
		OrderCreateFleetMission.WriteGUIDs(writer, this.TargetGUIDs);
		writer.Write(this.MissionGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetMissionName = reader.ReadString();
		this.FleetGUID = reader.ReadUInt64();
		this.TargetEmpiresGUIDs = OrderCreateFleetMission.ReadGUIDs(reader);
		this.TargetGUIDs = OrderCreateFleetMission.ReadGUIDs(reader);
		this.MissionGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}: mission {1} ({2}) for fleet {3}", base.ToString(), this.FleetMissionName, this.MissionGUID, this.FleetGUID);
	}

	private static void WriteGUIDs(BinaryWriter writer, GameEntityGUID[] guids)
	{
		// The count is written even for an empty array, so an empty array goes out as 0 with
		// nothing after it. For example, {a, b} is written as 2, a, b.
		writer.Write((guids != null) ? guids.Length : -1);
		if (guids != null)
		{
			for (int i = 0; i < guids.Length; i++)
			{
				writer.Write(guids[i]);
			}
		}
	}

	private static GameEntityGUID[] ReadGUIDs(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		// Any negative count gives null, while a count of zero gives an empty array, so null and
		// empty stay distinct through a round trip.
		if (count < 0)
		{
			return null;
		}
		GameEntityGUID[] guids = new GameEntityGUID[count];
		for (int i = 0; i < count; i++)
		{
			// Each GUID is read as a UInt64 and converted, matching the per-GUID Write in
			// WriteGUIDs.
			guids[i] = reader.ReadUInt64();
		}
		return guids;
	}
}
