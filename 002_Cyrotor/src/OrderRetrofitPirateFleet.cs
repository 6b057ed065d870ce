/*
 * Describes a pirate fleet retrofit: a fleet GUID and a reinforcements stock, plus outcome fields
 * for ship amounts by name, ship GUIDs, descriptor names and a mission. After the two request
 * fields, Pack writes a bool flag. When ShipAmountsByName is null the flag is false and no outcome
 * field is written. Unpack returns right after a false flag, leaving every outcome property at its
 * default.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRetrofitPirateFleet : Cyrotor.Unity.Game.Orders.Order
{
  public OrderRetrofitPirateFleet(GameEntityGUID fleetGUID, float reinforcementsStock)
  {
    this.FleetGUID = fleetGUID;
    this.ReinforcementsStock = reinforcementsStock;
  }

  [Order.Flow(Order.Control.Optional)]
  public GameEntityGUID FleetGUID { get; set; }

  [Order.Flow(Order.Control.Optional)]
  public float ReinforcementsStock { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public System.Collections.Generic.Dictionary<StaticString, int> ShipAmountsByName { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public GameEntityGUID[] ShipGUIDs { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public StaticString[] DescriptorNames { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public StaticString MissionName { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public GameEntityGUID MissionGUID { get; set; }

  public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRetrofitPirateFleet";

  public override StaticString Path
  {
    get { return OrderRetrofitPirateFleet.AuthenticationPath; }
  }

  public override void Pack(System.IO.BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write((UInt64)this.FleetGUID);
    writer.Write(this.ReinforcementsStock);

    // Only the dictionary decides whether the outcome block is written. Once it is set, ShipGUIDs
    // and DescriptorNames must also be non-null, or Pack throws when it reads their Length.
    if (this.ShipAmountsByName == null)
    {
      writer.Write(false);
    }
    else
    {
      writer.Write(true);
      writer.Write(this.ShipAmountsByName.Count);
      // Unpack rebuilds the dictionary by key, so it does not depend on the order this enumeration
      // yields.
      foreach (System.Collections.Generic.KeyValuePair<StaticString, int> keyValuePair in this.ShipAmountsByName)
      {
        writer.Write((string)keyValuePair.Key);
        writer.Write(keyValuePair.Value);
      }

      writer.Write(this.ShipGUIDs.Length);
      for (int index = 0; index < this.ShipGUIDs.Length; ++index)
        writer.Write((ulong)this.ShipGUIDs[index]);

      writer.Write(this.DescriptorNames.Length);
      for (int index = 0; index < this.DescriptorNames.Length; ++index)
        writer.Write((string)this.DescriptorNames[index]);

      writer.Write((string)MissionName);
      writer.Write((ulong)MissionGUID);
    }
  }

  public override void Unpack(System.IO.BinaryReader reader)
  {
    base.Unpack(reader);
    this.FleetGUID = (GameEntityGUID)reader.ReadUInt64();
    this.ReinforcementsStock = reader.ReadSingle();

    if (!reader.ReadBoolean())
      return;

    // Each entry is at least a one-byte string prefix plus a 4-byte int, hence 5.
    int capacity = ReadLength(reader, 5);
    this.ShipAmountsByName = new System.Collections.Generic.Dictionary<StaticString, int>(capacity);
    for (int index = 0; index < capacity; ++index)
    {
      StaticString key = (StaticString)reader.ReadString();
      int shipAmount = reader.ReadInt32();
      // Assigning through the indexer means a key repeated in the stream overwrites the earlier
      // amount instead of throwing, as Add would.
      this.ShipAmountsByName[key] = shipAmount;
    }

    // Each GUID is a fixed 8-byte ulong. The descriptor names below use 1, the minimum size of a
    // string.
    this.ShipGUIDs = new GameEntityGUID[ReadLength(reader, 8)];
    for (int index = 0; index < this.ShipGUIDs.Length; ++index)
      this.ShipGUIDs[index] = (GameEntityGUID)reader.ReadUInt64();

    this.DescriptorNames = new StaticString[ReadLength(reader, 1)];
    for (int index = 0; index < this.DescriptorNames.Length; ++index)
      this.DescriptorNames[index] = (StaticString)reader.ReadString();

    MissionName = (StaticString)reader.ReadString();
    MissionGUID = (GameEntityGUID)reader.ReadUInt64();
  }

  private static int ReadLength(System.IO.BinaryReader reader, int elementSize)
  {
    int length = reader.ReadInt32();
    System.IO.Stream stream = reader.BaseStream;
    if (length < 0 || (stream.CanSeek && (long)length * elementSize > stream.Length - stream.Position))
      throw new System.IO.EndOfStreamException();
    return length;
  }
}
