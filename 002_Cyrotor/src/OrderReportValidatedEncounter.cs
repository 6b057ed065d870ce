/*
 * Reports a validated encounter and can list fleets to create, grouped by group index.
 * RegisterFleetToCreateForGroup builds the list lazily and finds or adds the entry for a group.
 * Each nested GroupFleetsGUID holds its group's fleet GUIDs and serializes them. The order writes
 * the encounter GUID, a group count, and then each group.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReportValidatedEncounter : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Stream layout: group index, fleet count, then each fleet GUID as a ulong.
	/// </summary>
	public class GroupFleetsGUID
	{
		private int groupIndex;
		private List<GameEntityGUID> fleetGUIDs;
		
		public int GroupIndex
		{
			get
			{
				return this.groupIndex;
			}
		}

		public List<GameEntityGUID> FleetGUIDs
		{
			get
			{
				return this.fleetGUIDs;
			}
		}

		public GroupFleetsGUID()
		{
		    this.fleetGUIDs = new List<GameEntityGUID>();
		}

		public GroupFleetsGUID(int groupIndex, GameEntityGUID fleetGUID) : this()
		{
			this.groupIndex = groupIndex;
			this.fleetGUIDs.Add(fleetGUID);
		}

		/// <summary>
		/// Ignores a GUID that is already in the list, so a group never holds the same fleet twice.
		/// </summary>
		public void RegisterFleetGUID(GameEntityGUID fleetGUID)
		{
			if (!this.fleetGUIDs.Contains(fleetGUID))
			{
				this.fleetGUIDs.Add(fleetGUID);
			}
		}
		
		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.groupIndex);
			if (this.fleetGUIDs != null)
			{
				writer.Write(this.fleetGUIDs.Count);
				for (int i = 0; i < this.fleetGUIDs.Count; i++)
				{
					writer.Write((ulong)this.fleetGUIDs[i]);
				}
			}
			else
			{
				// A null list is written as zero fleets.
				writer.Write(0);
			}
		}

		public void Unpack(BinaryReader reader)
		{
			this.groupIndex = reader.ReadInt32();
			int fleetCount = reader.ReadInt32();
			// With a count of 0, the existing list is left as it is and only the group index
			// changes.
			if (fleetCount > 0)
			{
				if (this.fleetGUIDs != null)
				{
					this.fleetGUIDs.Clear();
				}
				else
				{
					this.fleetGUIDs = new List<GameEntityGUID>();
				}
				for (int i = 0; i < fleetCount; i++)
				{
					this.fleetGUIDs.Add(reader.ReadUInt64());
				}
			}
		}
	}

	public static StaticString AuthenticationPath = "GameServer/OrderReportValidatedEncounter";

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

	[Order.Flow(Order.Control.Serialization)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Order.Control.Player)]
	public List<OrderReportValidatedEncounter.GroupFleetsGUID> FleetsToCreate { get; private set; }

    public OrderReportValidatedEncounter(GameEntityGUID encounterGUID)
    {
        this.EncounterGUID = encounterGUID;
    }

	/// <summary>
	/// Groups fleets by index. For example, registering (1,A), (1,B) and (2,C) gives two entries:
	/// group 1 with A and B, and group 2 with C.
	/// </summary>
	public void RegisterFleetToCreateForGroup(int groupIndex, GameEntityGUID fleetGUID)
	{
		if (this.FleetsToCreate == null)
		{
			this.FleetsToCreate = new List<OrderReportValidatedEncounter.GroupFleetsGUID>();
		}
		// Must run after the null check above, because the search walks FleetsToCreate.
		OrderReportValidatedEncounter.GroupFleetsGUID groupFleetsGUID = this.GetFleetsFromGroup(groupIndex);
		if (groupFleetsGUID == null)
		{
			groupFleetsGUID = new OrderReportValidatedEncounter.GroupFleetsGUID(groupIndex, fleetGUID);
			this.FleetsToCreate.Add(groupFleetsGUID);
		}
		else
		{
			groupFleetsGUID.RegisterFleetGUID(fleetGUID);
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		if (this.FleetsToCreate != null)
		{
			writer.Write(this.FleetsToCreate.Count);
			for (int i = 0; i < this.FleetsToCreate.Count; i++)
			{
				this.FleetsToCreate[i].Pack(writer);
			}
		}
		else
		{
			// A null list is written as zero groups.
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		int groupCount = reader.ReadInt32();
		// With a count of 0, FleetsToCreate keeps its current value, which may be null.
		if (groupCount > 0)
		{
			if (this.FleetsToCreate != null)
			{
				this.FleetsToCreate.Clear();
			}
			else
			{
				this.FleetsToCreate = new List<OrderReportValidatedEncounter.GroupFleetsGUID>();
			}
			for (int i = 0; i < groupCount; i++)
			{
				OrderReportValidatedEncounter.GroupFleetsGUID groupFleetsGUID = new OrderReportValidatedEncounter.GroupFleetsGUID();
				groupFleetsGUID.Unpack(reader);
				this.FleetsToCreate.Add(groupFleetsGUID);
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first group with a matching index, or null when there is
	/// none.
	/// </summary>
	private OrderReportValidatedEncounter.GroupFleetsGUID GetFleetsFromGroup(int groupIndex)
	{
		for (int i = 0; i < this.FleetsToCreate.Count; i++)
		{
			if (this.FleetsToCreate[i].GroupIndex == groupIndex)
			{
				return this.FleetsToCreate[i];
			}
		}
		return null;
	}
}
