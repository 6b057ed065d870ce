/*
 * Builds an order that disbands a set of ships identified by GUID, under the DepartmentOfDefense
 * path. Both constructors throw NullReferenceException on a null array, so ShipsGUID is set from
 * construction on and Pack and ToString can read its Length. Unpack replaces it with a freshly
 * read array.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Order that disbands the given starships.
/// </summary>
public class OrderDisbandShips : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderDisbandShips");

    public OrderDisbandShips(int empireIndex, GameEntityGUID[] shipsGuid)
        : base(empireIndex)
    {
        if (shipsGuid == null)
        {
            throw new NullReferenceException("shipsGuid");
        }

        // The caller's array is kept as is and not copied, so later edits to it change what the
        // order packs.
        this.ShipsGUID = shipsGuid;
    }

    public OrderDisbandShips(int empireIndex, ulong[] shipsGuid)
        : base(empireIndex)
    {
        if (shipsGuid == null)
        {
            throw new NullReferenceException("shipsGuid");
        }

        // Converts element by element into a new array of the same length; an empty input gives an
        // order with no ships.
        GameEntityGUID[] shipsGuidAsGameEntityGUID = new GameEntityGUID[shipsGuid.Length];

        for (int piIndex = 0; piIndex < shipsGuid.Length; piIndex++)
        {
            shipsGuidAsGameEntityGUID[piIndex] = (GameEntityGUID)shipsGuid[piIndex];
        }

        this.ShipsGUID = shipsGuidAsGameEntityGUID;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.Server)]
    public GameEntityGUID[] ShipsGUID { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // Layout after the base data is an Int32 count, then eight bytes per ship, so three ships
        // add 4 + 3 × 8 = 28 bytes.
        writer.Write(this.ShipsGUID.Length);
        for (int i = 0; i < this.ShipsGUID.Length; i++)
        {
            writer.Write((UInt64)this.ShipsGUID[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.ShipsGUID = new GameEntityGUID[reader.ReadInt32()];
        for (int i = 0; i < this.ShipsGUID.Length; i++)
        {
            this.ShipsGUID[i] = (GameEntityGUID)reader.ReadUInt64();
        }
    }

    public override string ToString()
    {
        string guids = string.Empty;
        for (int pi = 0; pi < this.ShipsGUID.Length; ++pi)
        {
            // GUIDs are joined with commas and no spaces. An empty array leaves nothing after
            // "ShipsGUID: ".
            guids = guids + ((pi == 0 ? "" : ",") + this.ShipsGUID[pi]);
        }

        return string.Format("{0}, ShipsGUID: {1}", base.ToString(), guids);
    }
}
