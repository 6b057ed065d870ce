/*
 * Enrolls manpower for an empire on the DepartmentOfTheInterior path. The constructor sets only
 * the empire; the manpower gain, influence cost and per-system growth costs are filled in
 * afterwards and travel through Pack and Unpack. Pack writes the two floats, then a count, then
 * one GUID–float pair per entry.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.UI;

public class OrderEnroll : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderEnroll");

    public OrderEnroll(int empireIndex)
        : base(empireIndex)
    {
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.DataBase)]
    public float ManpowerGain { get; set; }

    [Flow(Order.Control.DataBase)]
    public float InfluenceCost { get; set; }

    [Flow(Order.Control.DataBase)]
    public Dictionary<GameEntityGUID, float> SystemGrowthCostByGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.ManpowerGain);
        writer.Write(this.InfluenceCost);

        // A null dictionary goes out as count zero and returns early. Unpack always builds a new
        // dictionary, so the receiver sees an empty one rather than null.
        if (this.SystemGrowthCostByGUID == null)
        {
            writer.Write(0);
            return;
        }

        writer.Write(this.SystemGrowthCostByGUID.Count);
        foreach (var pair in this.SystemGrowthCostByGUID)
        {
            writer.Write((ulong)pair.Key);
            writer.Write(pair.Value);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.ManpowerGain = reader.ReadSingle();
        this.InfluenceCost = reader.ReadSingle();

        this.SystemGrowthCostByGUID = new Dictionary<GameEntityGUID, float>();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            GameEntityGUID guid = (GameEntityGUID)reader.ReadUInt64();
            float cost = reader.ReadSingle();
            // Add throws on a repeated GUID; a stream produced by Pack cannot contain one, because
            // its entries come from dictionary keys.
            this.SystemGrowthCostByGUID.Add(guid, cost);
        }
    }
}
