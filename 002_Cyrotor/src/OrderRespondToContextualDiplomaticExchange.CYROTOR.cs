/*
 * Holds a response to a diplomatic exchange term: the exchange GUID, the term and choice names, a
 * validate flag, a mood text and costs that no constructor sets. Pack writes the scalar fields,
 * then a count-prefixed list of resource name and stock pairs, writing a count of zero when Costs
 * is null. Unpack reads in the same order and always allocates Costs, so a null Costs comes back
 * as an empty array after a round trip.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRespondToContextualDiplomaticExchange : Cyrotor.Unity.Game.Orders.Order
{
  public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderRespondToContextualDiplomaticExchange";
  public override StaticString Path
  {
    get { return OrderRespondToContextualDiplomaticExchange.AuthenticationPath; }
  }

  public OrderRespondToContextualDiplomaticExchange(GameEntityGUID guid, StaticString currentTermName, StaticString choiceName, bool validate, string moodMessageOverride)
  {
    this.GUID = guid;
    this.CurrentTermName = currentTermName;
    this.ChoiceName = choiceName;
    this.Validate = validate;
    this.MoodMessageOverride = moodMessageOverride;
  }

  /// <summary>
  /// Casts raw ulong and string arguments, and unlike the first constructor always sets Validate to
  /// true.
  /// </summary>
  public OrderRespondToContextualDiplomaticExchange(ulong guid, string currentTermName, string choiceName, string moodMessageOverride)
  {
    this.GUID = (GameEntityGUID)guid;
    this.CurrentTermName = (StaticString)currentTermName;
    this.ChoiceName = (StaticString)choiceName;
    this.Validate = true;
    this.MoodMessageOverride = moodMessageOverride;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID GUID { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public StaticString ChoiceName { get; set; }

  [Order.Flow(Order.Control.Mandatory)]
  public StaticString CurrentTermName { get; set; }

  [Order.Flow(Order.Control.Mandatory)]
  public bool Validate { get; set; }

  [Order.Flow(Order.Control.Mandatory)]
  public string MoodMessageOverride { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public ResourceStock[] Costs { get; set; }

  public override void Pack(BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write((UInt64)this.GUID);
    writer.Write((string)this.CurrentTermName);
    writer.Write((string)this.ChoiceName);
    writer.Write(this.Validate);
    // BinaryWriter.Write(string) throws on null, so MoodMessageOverride must be set, even to an
    // empty string, before packing.
    writer.Write(this.MoodMessageOverride);
    if (this.Costs == null)
      writer.Write(0);
    else
    {
      writer.Write(this.Costs.Length);
      for (int index = 0; index < this.Costs.Length; ++index)
      {
        writer.Write((string)this.Costs[index].ResourceName);
        writer.Write(this.Costs[index].Stock);
      }
    }
  }

  public override void Unpack(BinaryReader reader)
  {
    base.Unpack(reader);
    this.GUID = (GameEntityGUID)reader.ReadUInt64();
    this.CurrentTermName = (StaticString)reader.ReadString();
    this.ChoiceName = (StaticString)reader.ReadString();
    this.Validate = reader.ReadBoolean();
    this.MoodMessageOverride = reader.ReadString();
    // Each cost entry takes at least 5 bytes: a one-byte length prefix for an empty name plus a
    // 4-byte float.
    int length = ReadLength(reader, 5);
    this.Costs = new ResourceStock[length];
    for (int index = 0; index < length; ++index)
      this.Costs[index] = new ResourceStock((StaticString)reader.ReadString(), reader.ReadSingle());
  }

  /// <summary>
  /// Throws EndOfStreamException before allocating for a negative count. On a seekable stream it
  /// also throws for a count whose minimum size exceeds the bytes left. Example: count 100 with
  /// elementSize 5 needs 500 bytes, so with 40 bytes left it throws. The long cast keeps the
  /// product from overflowing int.
  /// </summary>
  private static int ReadLength(BinaryReader reader, int elementSize)
  {
    int length = reader.ReadInt32();
    Stream stream = reader.BaseStream;
    if (length < 0 || (stream.CanSeek && (long)length * elementSize > stream.Length - stream.Position))
      throw new EndOfStreamException();
    return length;
  }

  /// <summary>
  /// Costs are left out of this text.
  /// </summary>
  public override string ToString()
  {
    return string.Format("{0}; GUID: {1}; CurrentTermName: {2}; ChoiceName: {3}; Validate: {4}; MoodMessageOverride: {5}", base.ToString(), this.GUID, this.CurrentTermName, this.ChoiceName, this.Validate, this.MoodMessageOverride);
  }
}
