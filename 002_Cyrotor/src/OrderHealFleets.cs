/*
 * Asks for a set of fleets to be healed by a given amount, optionally including the hero ship.
 * Pack writes the amount, the flag, then a length-prefixed list of fleet GUIDs. Unpack mirrors
 * that order and checks the list length against the bytes left before it allocates the array.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderHealFleets : Cyrotor.Unity.Game.Orders.Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"GameServer/OrderHealFleets";

    #endregion

    #region Constructors and Destructors

    public OrderHealFleets(GameEntityGUID[] fleetGUIDs, float amount, bool includeHeroShip)
    {
        this.FleetGUIDs = fleetGUIDs;
        this.Amount = amount;
        this.IncludeHeroShip = includeHeroShip;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    /// <summary>
    ///   Represents how much we want to heal a fleet.
    /// </summary>
    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public float Amount { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public GameEntityGUID[] FleetGUIDs { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public bool IncludeHeroShip { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Layout: a 4-byte float, a 1-byte bool, a 4-byte count, then 8 bytes per GUID. FleetGUIDs
    /// must be non-null here.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Amount);
        writer.Write(this.IncludeHeroShip);
        writer.Write(this.FleetGUIDs.Length);
        for (int i = 0; i < this.FleetGUIDs.Length; i++)
        {
            writer.Write(this.FleetGUIDs[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.Amount = reader.ReadSingle();
        this.IncludeHeroShip = reader.ReadBoolean();
        int length = ReadCount(reader, sizeof(ulong));
        this.FleetGUIDs = new GameEntityGUID[length];
        for (int i = 0; i < this.FleetGUIDs.Length; i++)
        {
            this.FleetGUIDs[i] = reader.ReadUInt64();
        }
    }

    /// <summary>
    /// Reads a 4-byte count and, when the stream can seek, rejects it if the remaining bytes cannot
    /// hold that many elements. For example, 20 bytes left with 8-byte GUIDs allows at most 2, so a
    /// count of 3 throws. On a non-seekable stream the count is returned unchecked.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int elementSize)
    {
        int count = reader.ReadInt32();
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
        {
            throw new InvalidDataException("Element count exceeds the remaining data.");
        }

        return count;
    }

    #endregion
}
