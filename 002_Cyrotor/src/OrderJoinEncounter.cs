/*
 * Sends a join request for an encounter together with one record per contender. The nested
 * EncounterContenderJoinData holds each contender's empire, group, role, default state and
 * optional setup, and it packs and unpacks itself. The order writes the encounter GUID and a
 * contender count, then delegates each record. OrderCreateAndInitEncounter reuses this record type
 * for its own contender list.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinEncounter : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Stream layout: empire index, group index, role and state as ints, a setup presence bool with
	/// the optional setup, and finally the displayed empire index.
	/// </summary>
	public class EncounterContenderJoinData
	{
		public int EmpireIndex { get; private set; }

		public int DisplayedEmpireIndex { get; private set; }

		public int GroupIndex { get; private set; }

		public EncounterContenderRole Role { get; private set; }

		public EncounterContenderState DefaultState { get; private set; }

		public EncounterContenderSetup DefaultSetup { get; private set; }

		/// <summary>
		/// Uses -1 for the empire and group indexes until Unpack fills them. DisplayedEmpireIndex
		/// is left at 0.
		/// </summary>
		public EncounterContenderJoinData()
		{
		    this.EmpireIndex = -1;
		    this.GroupIndex = -1;
		    this.Role = EncounterContenderRole.GroupLeader;
		    this.DefaultState = EncounterContenderState.Setup;
		    this.DefaultSetup = null;
		}

		public EncounterContenderJoinData(int empireIndex, int groupIndex, EncounterContenderRole role, EncounterContenderState defaultState, EncounterContenderSetup defaultSetup, int displayedEmpireIndex)
		{
			this.DisplayedEmpireIndex = displayedEmpireIndex;
			this.EmpireIndex = empireIndex;
			this.GroupIndex = groupIndex;
			this.Role = role;
			this.DefaultState = defaultState;
			this.DefaultSetup = defaultSetup;
		}

		public void SetDefaultSetup(EncounterContenderSetup defaultSetup)
		{
			this.DefaultSetup = defaultSetup;
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.EmpireIndex);
			writer.Write(this.GroupIndex);
			writer.Write((int)this.Role);
			writer.Write((int)this.DefaultState);
			// The flag lets Unpack know whether setup bytes follow.
			writer.Write(this.DefaultSetup != null);
			if (this.DefaultSetup != null)
			{
				this.DefaultSetup.Pack(writer);
			}
			// Comes after the optional setup, so Unpack must read it last.
			writer.Write(this.DisplayedEmpireIndex);
		}

		public void Unpack(BinaryReader reader)
		{
			this.EmpireIndex = reader.ReadInt32();
			this.GroupIndex = reader.ReadInt32();
			this.Role = (EncounterContenderRole)reader.ReadInt32();
			this.DefaultState = (EncounterContenderState)reader.ReadInt32();
			// When no setup was written, DefaultSetup keeps its current value, which is null on a
			// new record.
			if (reader.ReadBoolean())
			{
				this.DefaultSetup = new EncounterContenderSetup();
				this.DefaultSetup.Unpack(reader);
			}
			this.DisplayedEmpireIndex = reader.ReadInt32();
		}
	}

	/// <summary>
	/// Unlike the encounter-creation orders, this path is under GameClient.
	/// </summary>
	public static StaticString AuthenticationPath = "GameClient/OrderJoinEncounter";

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

	[Order.Flow(Control.Serialization)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Control.Serialization)]
	public List<OrderJoinEncounter.EncounterContenderJoinData> ContendersData { get; private set; }

    public OrderJoinEncounter(GameEntityGUID encounterGUID, List<OrderJoinEncounter.EncounterContenderJoinData> contendersData)
    {
        this.EncounterGUID = encounterGUID;
        this.ContendersData = contendersData;
    }

	
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		// The count prefix tells Unpack how many records to read.
		writer.Write(this.ContendersData.Count);
		for (int i = 0; i < this.ContendersData.Count; i++)
		{
			this.ContendersData[i].Pack(writer);
		}
	}

	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		int contenderCount = reader.ReadInt32();
		// Records read here are appended to the list, which is created first if needed.
		if (this.ContendersData == null)
		{
			this.ContendersData = new List<OrderJoinEncounter.EncounterContenderJoinData>();
		}
		for (int i = 0; i < contenderCount; i++)
		{
			OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = new OrderJoinEncounter.EncounterContenderJoinData();
			encounterContenderJoinData.Unpack(reader);
			this.ContendersData.Add(encounterContenderJoinData);
		}
	}
}
