/*
 * Defines network orders that serialize themselves to a binary stream. The abstract Order adds an
 * empire index to the framework order, written after the base fields in network byte order.
 * OrderApplySimplifiedEncounter derives straight from the framework order instead, and carries an
 * encounter GUID plus two per-ship damage tables. In both, Unpack must read fields in exactly the
 * order Pack wrote them, base fields first, or every later field is misread.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public abstract class Order : global::Cyrotor.Unity.Game.Orders.Order
{
    /// <summary>
    /// Diagnostic flag set combining the Galaxy and Authority categories, for log calls about these
    /// orders.
    /// </summary>
    public static readonly global::Cyrotor.Diagnostics.Flags LogFlags = global::Cyrotor.Diagnostics.Flags.Galaxy | global::Cyrotor.Diagnostics.Flags.Authority;
    protected Order(int empireIndex)
    {
		EmpireIndex = empireIndex;
	}

	/// <summary>
	/// Kept out of JSON; the index travels only through Pack and Unpack.
	/// </summary>
	[JsonIgnore]
	[Flow(Control.None)]
	public int EmpireIndex { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// BinaryWriter writes little-endian, so on a little-endian host the swap puts index 1 on
		// the stream as bytes 00 00 00 01 instead of 01 00 00 00.
		writer.Write(System.Net.IPAddress.HostToNetworkOrder(EmpireIndex));
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Reverses the swap done in Pack, so writer and reader must use this same pair.
		EmpireIndex = System.Net.IPAddress.NetworkToHostOrder(reader.ReadInt32());
	}

	public override string ToString()
	{
		return string.Format("{0}, [Empire{1}]", base.ToString(), EmpireIndex);
	}
}

/// <summary>
/// Does not inherit the empire-indexed Order above, so its stream has no EmpireIndex field.
/// </summary>
public class OrderApplySimplifiedEncounter : global::Cyrotor.Unity.Game.Orders.Order
{
    public static Cyrotor.StaticString AuthenticationPath = "GameClient/OrderApplySimplifiedEncounter";

    public static Cyrotor.StaticString EndBattleStatusDrawDescriptorName = "EndBattleStatusDraw";

    public static Cyrotor.StaticString EndBattleStatusCarnageDescriptorName = "EndBattleStatusCarnage";

    public static Cyrotor.StaticString EndBattleStatusMinorVictoryDescriptorName = "EndBattleStatusMinorVictory";

    public static Cyrotor.StaticString EndBattleStatusMajorVictoryDescriptorName = "EndBattleStatusMajorVictory";

    public static Cyrotor.StaticString EndBattleStatusDecisiveVictoryDescriptorName = "EndBattleStatusDecisiveVictory";

    public static Cyrotor.StaticString EndBattleStatusMinorDefeatDescriptorName = "EndBattleStatusMinorDefeat";

    public static Cyrotor.StaticString EndBattleStatusMajorDefeatDescriptorName = "EndBattleStatusMajorDefeat";

    public static Cyrotor.StaticString EndBattleStatusDecisiveDefeatDescriptorName = "EndBattleStatusDecisiveDefeat";

    public static Cyrotor.StaticString EndBattleStatusRetreatDescriptorName = "EndBattleStatusRetreat";

    public OrderApplySimplifiedEncounter(GameEntityGUID encounterGUID, System.Collections.Generic.Dictionary<GameEntityGUID, float> attackerDamagePerShip, System.Collections.Generic.Dictionary<GameEntityGUID, float> defenderDamagePerShip)
    {
        this.EncounterGUID = encounterGUID;
        this.AttackerDamagePerShip = attackerDamagePerShip;
        this.DefenderDamagePerShip = defenderDamagePerShip;
    }

    public override Cyrotor.StaticString Path
    {
        get
        {
            return OrderApplySimplifiedEncounter.AuthenticationPath;
        }
    }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Persistent)]
    public GameEntityGUID EncounterGUID { get; set; }

    // damage done by the attackers to the defender
    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Persistent)]
    public System.Collections.Generic.Dictionary<GameEntityGUID, float> AttackerDamagePerShip { get; set; }

    // damage done by the defenders to the attacker
    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Persistent)]
    public System.Collections.Generic.Dictionary<GameEntityGUID, float> DefenderDamagePerShip { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
        // Layout after the base fields is the GUID as 8 bytes, then for each table a 4-byte count
        // followed by 12-byte pairs (8-byte key, 4-byte float). A table of 2 ships takes 4 + 2 ×
        // 12 = 28 bytes. Counts and GUIDs use BinaryWriter's byte order, not the network order
        // used for EmpireIndex. Both tables must be non-null here.
        writer.Write((UInt64)this.EncounterGUID);
        writer.Write(this.AttackerDamagePerShip.Count);
        foreach (KeyValuePair<GameEntityGUID, float> kvp in this.AttackerDamagePerShip)
        {
            writer.Write((UInt64)kvp.Key);
            writer.Write((Single)kvp.Value);
        }

        writer.Write(this.DefenderDamagePerShip.Count);
        foreach (KeyValuePair<GameEntityGUID, float> kvp in this.DefenderDamagePerShip)
        {
            writer.Write((UInt64)kvp.Key);
            writer.Write((Single)kvp.Value);
        }
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        // Each table is rebuilt fresh, replacing whatever the property held, and a repeated key in
        // the stream makes Dictionary.Add throw.
        int nb = ReadEntryCount(reader);
        this.AttackerDamagePerShip = new Dictionary<GameEntityGUID,float>();
        for (int i = 0; i < nb; i++)
        {
            GameEntityGUID key = (GameEntityGUID)reader.ReadUInt64();
            float value = reader.ReadSingle();
            this.AttackerDamagePerShip.Add(key, value);
        }

        nb = ReadEntryCount(reader);
        this.DefenderDamagePerShip = new Dictionary<GameEntityGUID, float>();
        for (int i = 0; i < nb; i++)
        {
            GameEntityGUID key = (GameEntityGUID)reader.ReadUInt64();
            float value = reader.ReadSingle();
            this.DefenderDamagePerShip.Add(key, value);
        }
	}

    /// <summary>
    /// Reads a table's entry count and rejects negatives with InvalidDataException before any loop
    /// uses the count; zero yields an empty table.
    /// </summary>
    private static int ReadEntryCount(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Invalid damage entry count: " + count);
        }
        return count;
    }
}
