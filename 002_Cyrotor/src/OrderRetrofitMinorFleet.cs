/*
 * Asks to retrofit a fleet for one empire, using a list of ship design names and a state name.
 * Pack writes the fleet GUID, a count-prefixed list of design names, then the state. Unpack reads
 * the same sequence, checking the count with ReadLength before allocating.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRetrofitMinorFleet : Order
{
  public OrderRetrofitMinorFleet(int empireIndex, GameEntityGUID fleetGUID, StaticString[] shipDesigns, StaticString state)
    : base(empireIndex)
  {
    this.FleetGUID = fleetGUID;
    this.ShipDesigns = shipDesigns;
    this.State = state;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID FleetGUID { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public StaticString[] ShipDesigns { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public StaticString State { get; private set; }

  public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderRetrofitMinorFleet";

  public override StaticString Path
  {
    get { return OrderRetrofitMinorFleet.AuthenticationPath; }
  }

  public override string ToString()
  {
    // The design list is not included in this text.
    return string.Format("{0}; FleetGUID: {1}; State: {2}", base.ToString(), this.FleetGUID, this.State);
  }

  public override void Pack(System.IO.BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write((UInt64) this.FleetGUID);
    // ShipDesigns must be non-null here, because the constructor stores whatever it is given
    // without checking.
    writer.Write(this.ShipDesigns.Length);
    for (int index = 0; index < this.ShipDesigns.Length; ++index)
      writer.Write((string)this.ShipDesigns[index]);
    writer.Write((string)this.State);
  }

  public override void Unpack(System.IO.BinaryReader reader)
  {
    base.Unpack(reader);
    this.FleetGUID = (GameEntityGUID) reader.ReadUInt64();
    // An element size of 1 is the smallest a serialized string can be, just its one-byte length
    // prefix, so this check is only a lower bound.
    int length = ReadLength(reader, 1);
    this.ShipDesigns = new StaticString[length];
    for (int index = 0; index < length; ++index)
      this.ShipDesigns[index] = (StaticString)reader.ReadString();
    this.State = (StaticString)reader.ReadString();
  }

  /// <summary>
  /// Throws EndOfStreamException for a negative count, or on a seekable stream for a count needing
  /// more bytes than remain.
  /// </summary>
  private static int ReadLength(System.IO.BinaryReader reader, int elementSize)
  {
    int length = reader.ReadInt32();
    System.IO.Stream stream = reader.BaseStream;
    if (length < 0 || (stream.CanSeek && (long)length * elementSize > stream.Length - stream.Position))
      throw new System.IO.EndOfStreamException();
    return length;
  }
}
