/*
 * Describes a bare encounter to create between an attacker and a defender at an orbit, without
 * contender data or group setups. Pack writes the base data, four GUIDs as ulong, the replay bool,
 * the parent GUID and the arena name string. Unpack reads the same fields back in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateEncounter : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Returned by Path for every instance of this order.
	/// </summary>
	public static StaticString AuthenticationPath = "GameServer/OrderCreateEncounter";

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
	public GameEntityGUID ParentEncounterGUID { get; private set; }

	[Order.Flow(Control.Serialization)]
	public bool CanBeReplayed { get; private set; }

	/// <summary>
	/// This and EncounterArenaDefinitionName have public setters, so callers can assign them after
	/// construction.
	/// </summary>
	[Order.Flow(Control.Appendix)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Control.Appendix)]
	public StaticString EncounterArenaDefinitionName { get; set; }

    /// <summary>
    /// Delegates with GameEntityGUID.Zero as the encounter GUID and the default parent value of 0.
    /// </summary>
    public OrderCreateEncounter(Garrison attacker, Garrison defender, GameNode orbit, bool canBeReplayed = false)
        : this(attacker, defender, orbit, GameEntityGUID.Zero, canBeReplayed)
    {
    }

    public OrderCreateEncounter(Garrison attacker, 
                                Garrison defender, 
                                GameNode orbit, 
                                GameEntityGUID encounterGUID,
                                bool canBeReplayed = false, 
                                ulong parentEncounterGUID = 0UL)
    {
        this.AttackerGUID = attacker.GUID;
        this.DefenderGUID = defender.GUID;
        this.OrbitGUID = orbit.GUID;
        this.EncounterGUID = encounterGUID;
        this.CanBeReplayed = canBeReplayed;
        this.ParentEncounterGUID = parentEncounterGUID;
    }

	
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.AttackerGUID);
		writer.Write((ulong)this.DefenderGUID);
		writer.Write((ulong)this.OrbitGUID);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.CanBeReplayed);
		writer.Write((ulong)this.ParentEncounterGUID);
		// A null name is written as an empty string. On read, an empty string leaves the name as
		// it was.
		if (this.EncounterArenaDefinitionName != null)
		{
			writer.Write(this.EncounterArenaDefinitionName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
	}

	
	/// <summary>
	/// The order of reads must match Pack field for field.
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
		if (!string.IsNullOrEmpty(text))
		{
			this.EncounterArenaDefinitionName = text;
		}
	}
}
