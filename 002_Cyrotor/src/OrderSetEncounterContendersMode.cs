/*
 * Sets an encounter mode for one or more contenders, each identified by empire and group index.
 * The public constructors take a single pair, a single record or a whole list. The first two go
 * through a private constructor that creates an empty list. Pack writes the GUID, the mode as an
 * int, the count and the records. Unpack reads them back in that order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterContendersMode : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Stream layout: the empire index, then the group index, as two ints.
	/// </summary>
	public class EncounterContenderData
	{
		public int EmpireIndex { get; private set; }

		public int GroupIndex { get; private set; }

		/// <summary>
		/// Both indexes stay -1 until Unpack assigns them.
		/// </summary>
		public EncounterContenderData()
		{
		    this.EmpireIndex = -1;
		    this.GroupIndex = -1;
		}

		public EncounterContenderData(int empireIndex, int groupIndex)
		{
			this.EmpireIndex = empireIndex;
			this.GroupIndex = groupIndex;
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.EmpireIndex);
			writer.Write(this.GroupIndex);
		}

		public void Unpack(BinaryReader reader)
		{
			this.EmpireIndex = reader.ReadInt32();
			this.GroupIndex = reader.ReadInt32();
		}
	}

	/// <summary>
	/// The path string uses the singular "ContenderMode" even though the class name is plural.
	/// </summary>
	public static StaticString AuthenticationPath = "GameClient/OrderSetEncounterContenderMode";

    public override StaticString Path
    {
        get
        {
            return OrderSetEncounterContendersMode.AuthenticationPath;
        }
    }

	[Order.Flow(Order.Control.Serialization)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Serialization)]
	public List<OrderSetEncounterContendersMode.EncounterContenderData> ContendersData { get; private set; }

	[Order.Flow(Order.Control.Serialization)]
	public EncounterMode EncounterMode { get; private set; }

    /// <summary>
    /// Note the argument order: the group index comes before the empire index here, but
    /// EncounterContenderData takes the empire index first.
    /// </summary>
    public OrderSetEncounterContendersMode(GameEntityGUID encounterGUID, 
                                           int groupIndex, 
                                           int empireIndex, 
                                           EncounterMode encounterMode)
        : this(encounterGUID, encounterMode)
    {
		OrderSetEncounterContendersMode.EncounterContenderData item = new OrderSetEncounterContendersMode.EncounterContenderData(empireIndex, groupIndex);
		this.ContendersData.Add(item);
    }

    public OrderSetEncounterContendersMode(GameEntityGUID encounterGUID, 
                                           OrderSetEncounterContendersMode.EncounterContenderData contenderData,                                            
                                           EncounterMode encounterMode) 
        : this(encounterGUID, encounterMode)
    {
		this.ContendersData.Add(contenderData);
    }

    /// <summary>
    /// Keeps the list passed in rather than a copy, so later changes the caller makes to it show up
    /// in the order.
    /// </summary>
    public OrderSetEncounterContendersMode(GameEntityGUID encounterGUID,
                                           List<OrderSetEncounterContendersMode.EncounterContenderData> contendersData,                                           
                                           EncounterMode encounterMode)
    {
        this.EncounterGUID = encounterGUID;
		this.EncounterMode = encounterMode;
		this.ContendersData = contendersData;
    }

	/// <summary>
	/// Gives the other constructors an empty list to add their single record to.
	/// </summary>
	private OrderSetEncounterContendersMode(GameEntityGUID encounterGUID, EncounterMode encounterMode)
	{
		this.EncounterGUID = encounterGUID;
		this.EncounterMode = encounterMode;
		this.ContendersData = new List<OrderSetEncounterContendersMode.EncounterContenderData>();
	}


	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		// The mode travels as its int value and is cast back to EncounterMode on read.
		writer.Write((int)this.EncounterMode);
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
		this.EncounterMode = (EncounterMode)reader.ReadInt32();
		int contenderCount = reader.ReadInt32();
		// Clears a list left from an earlier read, so the result holds exactly the records in the
		// stream.
		if (this.ContendersData == null)
		{
			this.ContendersData = new List<OrderSetEncounterContendersMode.EncounterContenderData>();
		}
		else
		{
			this.ContendersData.Clear();
		}
		for (int i = 0; i < contenderCount; i++)
		{
			OrderSetEncounterContendersMode.EncounterContenderData encounterContenderData = new OrderSetEncounterContendersMode.EncounterContenderData();
			encounterContenderData.Unpack(reader);
			this.ContendersData.Add(encounterContenderData);
		}
	}
}
