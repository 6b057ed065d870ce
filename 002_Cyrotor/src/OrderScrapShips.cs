/*
 * Asks to scrap a set of ships for one empire, with flags for refunding dust and for forcing, and
 * carries the resulting dust amount. Pack writes a count-prefixed GUID array, then RefundDust,
 * Force and DustAmount. Unpack reads them in the same order, so the two flags must stay in
 * matching positions on both sides.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderScrapShips : Order
{
  public OrderScrapShips(int empireIndex, GameEntityGUID[] shipsGuid, bool refundDust, bool force)
    : base(empireIndex)
  {
    // Asserts that the array is non-null. Pack and ToString both read its Length.
    Game.AssertNotNull<GameEntityGUID[]>(shipsGuid);
    this.ShipsGUID = shipsGuid;
    this.RefundDust = refundDust;
    this.Force = force;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID[] ShipsGUID { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public bool Force { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public bool RefundDust { get; private set; }

  /// <summary>
  /// The constructor does not set this value, so it packs as 0 until assigned.
  /// </summary>
  [Order.Flow(Order.Control.Repercussion)]
  public float DustAmount { get; set; }

  public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderScrapShips";

  public override StaticString Path
  {
    get { return OrderScrapShips.AuthenticationPath; }
  }

  public override void Pack(System.IO.BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write(this.ShipsGUID.Length);
    for (int index = 0; index < this.ShipsGUID.Length; ++index)
      writer.Write((ulong)this.ShipsGUID[index]);
    writer.Write(this.RefundDust);
    writer.Write(this.Force);
    writer.Write(this.DustAmount);
  }

  public override void Unpack(System.IO.BinaryReader reader)
  {
    base.Unpack(reader);
    // Uses 8 bytes per GUID for the bounds check.
    this.ShipsGUID = new GameEntityGUID[ReadLength(reader, 8)];
    for (int index = 0; index < this.ShipsGUID.Length; ++index)
      this.ShipsGUID[index] = (GameEntityGUID)reader.ReadUInt64();
    this.RefundDust = reader.ReadBoolean();
    this.Force = reader.ReadBoolean();
    this.DustAmount = reader.ReadSingle();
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
    string str = string.Empty;
    // Comma-joins the GUIDs, so two ships give "a,b" and no ships give an empty list.
    for (int index = 0; index < this.ShipsGUID.Length; ++index)
      str = str + (index == 0 ? string.Empty : ",") + this.ShipsGUID[index].ToString();
    return string.Format("{0}, ShipsGUID: {1}", base.ToString(), str);
  }
}
