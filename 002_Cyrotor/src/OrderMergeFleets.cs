/*
 * Asks an empire to merge a set of fleets, optionally into a named destination fleet. Every
 * constructor rejects a null fleet array. The GameEntityGUID form stores the array as given, while
 * the ulong form copies each value into a new array. Pack writes the destination first and then
 * the count-prefixed fleet list, and Unpack reads them in the same order.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderMergeFleets : Order
{
    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfDefense/OrderMergeFleets";

    public OrderMergeFleets(int empireIndex, GameEntityGUID[] fleetsGuid, GameEntityGUID destinationFleetGuid) : base(empireIndex)
    {
        if (fleetsGuid == null)
        {
            throw new NullReferenceException("fleetsGuid");
        }

        this.DestinationFleetGUID = destinationFleetGuid;
        this.FleetsGUID = fleetsGuid;
    }

    /// <summary>
    /// Uses GameEntityGUID.Zero as the destination when none is given.
    /// </summary>
    public OrderMergeFleets(int empireIndex, GameEntityGUID[] fleetsGuid) : this(empireIndex, fleetsGuid, GameEntityGUID.Zero)
    { }


    public OrderMergeFleets(int empireIndex, ulong[] fleetsGuid, ulong destinationFleetGuid) : base(empireIndex)
    {
        if (fleetsGuid == null)
        {
            throw new NullReferenceException("fleetsGuid");
        }

        this.DestinationFleetGUID = destinationFleetGuid;
        // Each ulong becomes a GameEntityGUID in a new array, so later changes to the caller's
        // array do not reach the order.
        GameEntityGUID[] copiedGuids = new GameEntityGUID[fleetsGuid.Length];
        for (int i = 0; i < fleetsGuid.Length; i++)
        {
            copiedGuids[i] = fleetsGuid[i];
        }
        this.FleetsGUID = copiedGuids;
    }

    public override Cyrotor.StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public GameEntityGUID[] FleetsGUID { get; private set; }

    /// <summary>
    /// Has two Flow attributes, one optional with Return and one mandatory with IsOptional set. Its
    /// public setter lets the value be assigned after construction.
    /// </summary>
    [Order.Flow(Order.Control.Optional | Order.Control.Return)]
    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed, IsOptional = true)]
    public GameEntityGUID DestinationFleetGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.DestinationFleetGUID);
        writer.Write(this.FleetsGUID.Length);
        for (int i = 0; i < this.FleetsGUID.Length; i++)
        {
            writer.Write(this.FleetsGUID[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.DestinationFleetGUID = reader.ReadUInt64();
        // Validated at 8 bytes per GUID; for example, 16 bytes left after the destination allows
        // at most 2 fleets.
        int length = ReadCount(reader, sizeof(ulong));
        this.FleetsGUID = new GameEntityGUID[length];
        for (int i = 0; i < this.FleetsGUID.Length; i++)
        {
            this.FleetsGUID[i] = reader.ReadUInt64();
        }
    }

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

    /// <summary>
    /// Joins the fleet GUIDs with commas and no spaces, so fleets A and B give "A,B" and an empty
    /// array gives an empty string.
    /// </summary>
    public override string ToString()
    {
        string fleetGuidsText = string.Empty;
        for (int i = 0; i < this.FleetsGUID.Length; i++)
        {
            fleetGuidsText = fleetGuidsText + ((i != 0) ? "," : string.Empty) + this.FleetsGUID[i];
        }
        return string.Format("{0}, DestinationFleet: {1}, FleetsGUID: {2}", base.ToString(), this.DestinationFleetGUID, fleetGuidsText);
    }
}
