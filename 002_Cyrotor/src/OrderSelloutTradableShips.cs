/*
 * Sells a set of ships for one empire. It derives from Order directly and holds its own currency,
 * with prices, owner shares and UIDs as separate arrays instead of single values. Pack writes the
 * ship GUIDs, the currency, the three result arrays each with its own count, and the force flag.
 * Unpack reads them in that order.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSelloutTradableShips : Order
{
  public OrderSelloutTradableShips(int empireIndex, GameEntityGUID[] shipsGUID)
    : base(empireIndex)
  {
    this.ShipsGUID = shipsGUID;
    this.CurrencyName = DepartmentOfTheTreasury.Resources.EmpireMoney;
    // Starting the result arrays empty lets Pack write a zero count for each before any results
    // are assigned. Assigning null to one later would make Pack throw on Length.
    this.Prices = new float[0];
    this.PriceSharesForOwner = new float[0];
    this.UIDs = new UInt64[0];
  }

  /// <summary>
  /// Chains to the first constructor, so the currency and arrays are set before Force. The first
  /// constructor alone leaves Force false.
  /// </summary>
  public OrderSelloutTradableShips(int empireIndex, GameEntityGUID[] shipsGUID, bool force) : this(empireIndex, shipsGUID)
  {
    this.Force = force;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID[] ShipsGUID { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public StaticString CurrencyName { get; private set; }

  [Order.Flow(Order.Control.Repercussion)]
  public float[] Prices { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public float[] PriceSharesForOwner { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public ulong[] UIDs { get; set; }

  [Order.Flow(Order.Control.Mandatory)]
  public bool Force { get; private set; }

  public static StaticString AuthenticationPath = (StaticString)"DepartmentOfCommerce/OrderSelloutTradableShips";

  public override StaticString Path
  {
    get { return OrderSelloutTradableShips.AuthenticationPath; }
  }

  public override void Pack(System.IO.BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write(this.ShipsGUID.Length);
    for (int index = 0; index < this.ShipsGUID.Length; ++index)
      writer.Write((ulong) this.ShipsGUID[index]);
    writer.Write((string) this.CurrencyName);
    // Each array carries its own count, and nothing here requires the counts to match each other
    // or the ship count.
    writer.Write(this.Prices.Length);
    for (int index = 0; index < this.Prices.Length; ++index)
      writer.Write(this.Prices[index]);
    writer.Write(this.PriceSharesForOwner.Length);
    for (int index = 0; index < this.PriceSharesForOwner.Length; ++index)
      writer.Write(this.PriceSharesForOwner[index]);
    writer.Write(this.UIDs.Length);
    for (int index = 0; index < this.UIDs.Length; ++index)
      writer.Write(this.UIDs[index]);
    writer.Write(this.Force);
  }

  public override void Unpack(System.IO.BinaryReader reader)
  {
    base.Unpack(reader);
    // Uses 8 bytes per GUID and per UID, and 4 per float, for the bounds checks.
    this.ShipsGUID = new GameEntityGUID[ReadLength(reader, 8)];
    for (int index = 0; index < this.ShipsGUID.Length; ++index)
      this.ShipsGUID[index] = (GameEntityGUID) reader.ReadUInt64();
    this.CurrencyName = (StaticString)reader.ReadString();
    this.Prices = new float[ReadLength(reader, 4)];
    for (int index = 0; index < this.Prices.Length; ++index)
      this.Prices[index] = reader.ReadSingle();
    this.PriceSharesForOwner = new float[ReadLength(reader, 4)];
    for (int index = 0; index < this.PriceSharesForOwner.Length; ++index)
      this.PriceSharesForOwner[index] = reader.ReadSingle();
    this.UIDs = new ulong[ReadLength(reader, 8)];
    for (int index = 0; index < this.UIDs.Length; ++index)
      this.UIDs[index] = reader.ReadUInt64();
    this.Force = reader.ReadBoolean();
  }

  /// <summary>
  /// Throws EndOfStreamException for a negative count, or on a seekable stream for a count that
  /// cannot fit in the bytes left. For example, 10 floats need 40 bytes.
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
