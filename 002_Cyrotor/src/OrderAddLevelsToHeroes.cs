/*
 * Carries a list of hero entity GUIDs and one float amount that applies to all of them. No empire
 * index is set, because the constructor relies on the base class's parameterless constructor.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using UnityEngine;

public class OrderAddLevelsToHeroes : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderAddLevelsToHeroes";

    
    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Control.Local)]
    public float Amount { get; private set; }

    [Flow(Control.Local)]
    public GameEntityGUID[] HeroGUIDs { get; private set; }

    public OrderAddLevelsToHeroes(GameEntityGUID[] heroGUIDs, float amount)
    {
        this.HeroGUIDs = heroGUIDs;
        this.Amount = amount;
    }

    /// <summary>
    /// The layout after the base data is amount, element count, then each GUID. For two heroes,
    /// Unpack consumes 4 + 4 + 2 × 8 = 24 bytes.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Amount);
        writer.Write(this.HeroGUIDs.Length);
        for (int i = 0; i < this.HeroGUIDs.Length; ++i)
            writer.Write(this.HeroGUIDs[i]);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.Amount = reader.ReadSingle();
        int length = reader.ReadInt32();
        this.HeroGUIDs = new GameEntityGUID[length];
        for (int i = 0; i < this.HeroGUIDs.Length; ++i)
            this.HeroGUIDs[i] = reader.ReadUInt64();
    }
}
