/*
 * Carries everything needed to create an encounter and set it up in one order: the attacker,
 * defender and orbit GUIDs, replay and parent-encounter settings, per-contender join data, and
 * optional setups for the attacking and defending groups. The constructor takes the GUIDs from the
 * live Garrison and GameNode objects. Pack then writes the fields to a BinaryWriter in a fixed
 * order, and Unpack reads them back in that same order. Any field added or moved in one method
 * must be mirrored in the other, or every later read will be misaligned.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateAndInitEncounter : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Returned by Path for every instance of this order.
	/// </summary>
	public static StaticString AuthenticationPath = "GameServer/OrderCreateAndInitEncounter";

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

	[Order.Flow(Control.Serialization)]
	public GameEntityGUID AttackerGUID { get; private set; }

	[Order.Flow(Control.Serialization)]
	public GameEntityGUID DefenderGUID { get; private set; }

	[Order.Flow(Control.Serialization)]
	public GameEntityGUID OrbitGUID { get; private set; }

	[Order.Flow(Control.Serialization)]
	public bool CanBeReplayed { get; private set; }

	[Order.Flow(Control.Serialization)]
	public GameEntityGUID ParentEncounterGUID { get; private set; }

	/// <summary>
	/// Unlike the serialized members, this and EncounterArenaDefinitionName have public setters, so
	/// they can be filled in after construction.
	/// </summary>
	[Order.Flow(Control.Appendix)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Control.Serialization)]
	public List<OrderJoinEncounter.EncounterContenderJoinData> ContendersJoinData { get; private set; }

	[Order.Flow(Control.Serialization)]
	public EncounterGroupSetup AttackingGroupSetup { get; private set; }

	[Order.Flow(Control.Serialization)]
	public EncounterGroupSetup DefendingGroupSetup { get; private set; }

	[Order.Flow(Control.Appendix)]
	public StaticString EncounterArenaDefinitionName { get; set; }

    /// <summary>
    /// Stores only the GUIDs of attacker, defender and orbit, not the objects. The ulong parent
    /// defaults to 0 and is converted to a GameEntityGUID when assigned.
    /// </summary>
    public OrderCreateAndInitEncounter(Garrison attacker, 
                                       Garrison defender, 
                                       GameNode orbit, 
                                       GameEntityGUID encounterGUID,
                                       List<OrderJoinEncounter.EncounterContenderJoinData> contendersJoinData,
                                       EncounterGroupSetup attackingGroupSetup,
                                       EncounterGroupSetup defendingGroupSetup,
                                       bool canBeReplayed = false, 
                                       ulong parentEncounterGUID = 0UL)
    {
        this.AttackerGUID = attacker.GUID;
        this.DefenderGUID = defender.GUID;
        this.OrbitGUID = orbit.GUID;
        this.EncounterGUID = encounterGUID;
        this.ContendersJoinData = contendersJoinData;
        this.AttackingGroupSetup = attackingGroupSetup;
        this.DefendingGroupSetup = defendingGroupSetup;
        this.CanBeReplayed = canBeReplayed;
        this.ParentEncounterGUID = parentEncounterGUID;
    }

	
	/// <summary>
	/// Layout after the base data: four ulong GUIDs, the replay bool, the parent ulong, the arena
	/// name string, a contender count with its records, then a presence flag and optional body for
	/// each group setup.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.AttackerGUID);
		writer.Write((ulong)this.DefenderGUID);
		writer.Write((ulong)this.OrbitGUID);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.CanBeReplayed);
		writer.Write((ulong)this.ParentEncounterGUID);
		// A null name is written as an empty string, so the field always takes up a slot in the
		// stream.
		if (this.EncounterArenaDefinitionName != null)
		{
			writer.Write(this.EncounterArenaDefinitionName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		// A null list is written as a count of 0. With three contenders, for example, the count 3
		// is followed by three packed records.
		if (this.ContendersJoinData == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(this.ContendersJoinData.Count);
			for (int i = 0; i < this.ContendersJoinData.Count; i++)
			{
				this.ContendersJoinData[i].Pack(writer);
			}
		}
		// The bool tells Unpack whether a packed setup follows.
		if (this.AttackingGroupSetup == null)
		{
			writer.Write(false);
		}
		else
		{
			writer.Write(true);
			this.AttackingGroupSetup.Pack(writer);
		}
		if (this.DefendingGroupSetup == null)
		{
			writer.Write(false);
		}
		else
		{
			writer.Write(true);
			this.DefendingGroupSetup.Pack(writer);
		}
	}

	
	/// <summary>
	/// Reads in exactly the order Pack writes.
	/// </summary>
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AttackerGUID = reader.ReadUInt64();
		this.DefenderGUID = reader.ReadUInt64();
		this.OrbitGUID = reader.ReadUInt64();
		this.EncounterGUID = reader.ReadUInt64();
		this.CanBeReplayed = reader.ReadBoolean();
		this.ParentEncounterGUID = reader.ReadUInt64();
		string text = reader.ReadString();
		// An empty string leaves the current name untouched, so a null name stays null on a fresh
		// instance.
		if (!string.IsNullOrEmpty(text))
		{
			this.EncounterArenaDefinitionName = text;
		}
		int contenderCount = reader.ReadInt32();
		// An existing list is cleared and reused, so a second Unpack does not keep entries from an
		// earlier read.
		if (this.ContendersJoinData != null)
		{
			this.ContendersJoinData.Clear();
		}
		else
		{
			this.ContendersJoinData = new List<OrderJoinEncounter.EncounterContenderJoinData>();
		}
		for (int i = 0; i < contenderCount; i++)
		{
			OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = new OrderJoinEncounter.EncounterContenderJoinData();
			encounterContenderJoinData.Unpack(reader);
			this.ContendersJoinData.Add(encounterContenderJoinData);
		}
		// When the flag is false, the setup is set to null rather than kept.
		if (reader.ReadBoolean())
		{
			this.AttackingGroupSetup = new EncounterGroupSetup();
			this.AttackingGroupSetup.Unpack(reader);
		}
		else
		{
			this.AttackingGroupSetup = null;
		}
		if (reader.ReadBoolean())
		{
			this.DefendingGroupSetup = new EncounterGroupSetup();
			this.DefendingGroupSetup.Unpack(reader);
		}
		else
		{
			this.DefendingGroupSetup = null;
		}
	}
}
