/*
 * Requests a retrofit of a set of ships for one empire and carries the resulting costs. Each ship
 * becomes a ShipRetrofitData that pairs its GUID with a new design GUID, and both constructors
 * leave that design GUID at GameEntityGUID.Zero. Pack writes a count-prefixed list of GUID pairs,
 * then a count-prefixed list of cost name and value pairs, writing zero when RetrofitCosts is
 * null. Unpack reads them in that order and always creates both lists.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRetrofitShips : Order
{
  public OrderRetrofitShips(int empireIndex, List<Ship> ships)
    : base(empireIndex)
  {
    // Fails early with the parameter name instead of dereferencing a null list in the loop below.
    if (ships == null)
      throw new NullReferenceException("ships");
    // Preallocated to the input size. Input order is kept, so entry i corresponds to ships[i].
    this.ShipsToRetrofit = new List<OrderRetrofitShips.ShipRetrofitData>(ships.Count);
    for (int index = 0; index < ships.Count; ++index)
      this.ShipsToRetrofit.Add(new OrderRetrofitShips.ShipRetrofitData(ships[index].GUID));
  }

  public OrderRetrofitShips(int empireIndex, ulong[] shipsGuid)
    : base(empireIndex)
  {
    if (shipsGuid == null)
      throw new NullReferenceException("shipsGuid");
    this.ShipsToRetrofit = new List<OrderRetrofitShips.ShipRetrofitData>(shipsGuid.Length);
    for (int index = 0; index < shipsGuid.Length; ++index)
      this.ShipsToRetrofit.Add(new OrderRetrofitShips.ShipRetrofitData((GameEntityGUID)shipsGuid[index]));
  }

  [Order.Flow(Order.Control.MandatoryRepercussion)]
  public List<OrderRetrofitShips.ShipRetrofitData> ShipsToRetrofit { get; private set; }

  [Order.Flow(Order.Control.Repercussion)]
  public List<RetrofitCost> RetrofitCosts { get; set; }

  public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderRetrofitShips";

  public override StaticString Path
  {
    get { return OrderRetrofitShips.AuthenticationPath; }
  }

  public override void Pack(System.IO.BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write(this.ShipsToRetrofit.Count);
    for (int index = 0; index < this.ShipsToRetrofit.Count; ++index)
    {
      writer.Write((ulong) this.ShipsToRetrofit[index].ShipGUID);
      writer.Write((ulong) this.ShipsToRetrofit[index].NewShipDesignGUID);
    }
    if (this.RetrofitCosts != null)
    {
      writer.Write(this.RetrofitCosts.Count);
      for (int index = 0; index < this.RetrofitCosts.Count; ++index)
      {
        // The name is written through ToString, and Unpack casts the string it reads back to
        // StaticString.
        writer.Write(this.RetrofitCosts[index].ResourceName.ToString());
        writer.Write(this.RetrofitCosts[index].Value);
      }
    }
    else
      writer.Write(0);
  }

  public override void Unpack(System.IO.BinaryReader reader)
  {
    base.Unpack(reader);
    // Each entry takes 16 bytes: two 8-byte GUIDs.
    int shipCount = ReadLength(reader, 16);
    this.ShipsToRetrofit = new List<OrderRetrofitShips.ShipRetrofitData>(shipCount);
    for (int index = 0; index < shipCount; ++index)
    {
      GameEntityGUID entityGuid = (GameEntityGUID) reader.ReadUInt64();
      GameEntityGUID newVersionOf = (GameEntityGUID) reader.ReadUInt64();
      this.ShipsToRetrofit.Add(new OrderRetrofitShips.ShipRetrofitData(entityGuid, newVersionOf));
    }
    // Each cost is at least a one-byte string prefix plus a 4-byte float.
    int costCount = ReadLength(reader, 5);
    this.RetrofitCosts = new List<RetrofitCost>(costCount);
    for (int index = 0; index < costCount; ++index)
    {
      string name = reader.ReadString();
      float costValue = reader.ReadSingle();
      this.RetrofitCosts.Add(new RetrofitCost((StaticString) name, costValue));
    }
  }

  private static int ReadLength(System.IO.BinaryReader reader, int elementSize)
  {
    int length = reader.ReadInt32();
    System.IO.Stream stream = reader.BaseStream;
    if (length < 0 || (stream.CanSeek && (long)length * elementSize > stream.Length - stream.Position))
      throw new System.IO.EndOfStreamException();
    return length;
  }

  public override string ToString()
  {
    string shipGuids = string.Empty;
    // Builds a comma-joined list: three ships give "g1,g2,g3" with no trailing comma, and an empty
    // list gives an empty string.
    for (int index = 0; index < this.ShipsToRetrofit.Count; ++index)
      shipGuids = shipGuids + (index == 0 ? string.Empty : ",") + this.ShipsToRetrofit[index].ShipGUID;
    return string.Format("{0}, ShipsGUID: {1}", base.ToString(), shipGuids);
  }

  /// <summary>
  /// Pairs a ship with its target design. The one-argument constructor chains to the two-argument
  /// one with GameEntityGUID.Zero.
  /// </summary>
  public struct ShipRetrofitData
  {
    public GameEntityGUID ShipGUID;
    public GameEntityGUID NewShipDesignGUID;

    public ShipRetrofitData(GameEntityGUID shipGUID)
      : this(shipGUID, GameEntityGUID.Zero)
    {
    }

    public ShipRetrofitData(GameEntityGUID shipGUID, GameEntityGUID newShipDesignGUID)
    {
      this.ShipGUID = shipGUID;
      this.NewShipDesignGUID = newShipDesignGUID;
    }
  }
}
