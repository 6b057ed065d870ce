/*
 * Asks the GameServer to discover one or more curiosities for a set of empires, carrying a seed
 * alongside. Pack writes the GUID list, then the seed, then each empire's Index. Unpack reads them
 * in that order and turns each index back into an Empire from the running game, which it reaches
 * through the IGameService registered in Services. Unpacking therefore needs a live game whose
 * Empires collection holds every index that was sent.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class OrderDiscoverCuriosity : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderDiscoverCuriosity");

    public OrderDiscoverCuriosity(GameEntityGUID curiosityGuid, Empire[] empires)
    {
        this.Empires = empires;
        // Wraps the single GUID in a one-element array so that Pack and Unpack treat both
        // constructors the same way.
        this.CuriosityGUIDs = new [] { curiosityGuid };
    }

    public OrderDiscoverCuriosity(GameEntityGUID[] curiosityGuid, Empire[] empires)
    {
        this.Empires = empires;
        this.CuriosityGUIDs = curiosityGuid;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    public Empire[] Empires { get; private set; }

    public GameEntityGUID[] CuriosityGUIDs { get; private set; }

    /// <summary>
    /// Neither constructor sets this, so it packs as 0 unless it is assigned beforehand.
    /// </summary>
    public int CuriositySeed { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.CuriosityGUIDs.Length);
        for (int i = 0; i < this.CuriosityGUIDs.Length; i++)
        {
            writer.Write((ulong)this.CuriosityGUIDs[i]);
        }

        writer.Write(this.CuriositySeed);
        writer.Write(this.Empires.Length);
        for (int i = 0; i < this.Empires.Length; i++)
        {
            writer.Write(this.Empires[i].Index);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);

        this.CuriosityGUIDs = new GameEntityGUID[reader.ReadInt32()];
        for (int i = 0; i < this.CuriosityGUIDs.Length; i++)
        {
            this.CuriosityGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }

        this.CuriositySeed = reader.ReadInt32();
        this.Empires = new Empire[reader.ReadInt32()];
        for (int i = 0; i < this.Empires.Length; i++)
        {
            this.Empires[i] = ((Game)gameService.Game).Empires[reader.ReadInt32()];
        }
    }
}
