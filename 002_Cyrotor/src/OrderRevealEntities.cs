/*
 * Asks to set an exploration state on a set of target entities for a set of empires. Pack writes a
 * count-prefixed int array of empire indexes, the state as an int, then a count-prefixed GUID
 * array. Unpack reads in the same order, checking each count against 4 and 8 bytes per element.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game;

public class OrderRevealEntities : Cyrotor.Unity.Game.Orders.Order
{
  /// <summary>
  /// Neither array is checked here, but Pack reads both Length values, so both must be non-null
  /// before packing.
  /// </summary>
  public OrderRevealEntities(int[] empireIndexes, EntityExploration.State explorationState, GameEntityGUID[] targets)
  {
    this.EmpireIndexes = empireIndexes;
    this.Targets = targets;
    this.ExplorationState = explorationState;
  }

  [Order.Flow(Order.Control.Optional)]
  public int[] EmpireIndexes { get; private set; }

  [Order.Flow(Order.Control.Optional)]
  public GameEntityGUID[] Targets { get; private set; }

  [Order.Flow(Order.Control.Optional)]
  public EntityExploration.State ExplorationState { get; private set; }

  public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRevealEntities";

  public override StaticString Path
  {
    get { return OrderRevealEntities.AuthenticationPath; }
  }

  public override void Pack(BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write(this.EmpireIndexes.Length);
    for (int index = 0; index < this.EmpireIndexes.Length; ++index)
      writer.Write(this.EmpireIndexes[index]);
    // The enum is stored as its int value, and Unpack casts the int it reads back directly.
    writer.Write((int)this.ExplorationState);
    writer.Write(this.Targets.Length);
    for (int index = 0; index < this.Targets.Length; ++index)
      writer.Write((ulong)this.Targets[index]);
  }

  public override void Unpack(BinaryReader reader)
  {
    base.Unpack(reader);
    int empireIndexCount = ReadLength(reader, 4);
    this.EmpireIndexes = new int[empireIndexCount];
    for (int index = 0; index < this.EmpireIndexes.Length; ++index)
      this.EmpireIndexes[index] = reader.ReadInt32();
    this.ExplorationState = (EntityExploration.State) reader.ReadInt32();
    int targetCount = ReadLength(reader, 8);
    this.Targets = new GameEntityGUID[targetCount];
    for (int index = 0; index < this.Targets.Length; ++index)
      this.Targets[index] = (GameEntityGUID) reader.ReadUInt64();
  }

  /// <summary>
  /// Throws EndOfStreamException for a negative count, or on a seekable stream for a count whose
  /// minimum byte size exceeds what remains.
  /// </summary>
  private static int ReadLength(BinaryReader reader, int elementSize)
  {
    int length = reader.ReadInt32();
    Stream stream = reader.BaseStream;
    if (length < 0 || (stream.CanSeek && (long)length * elementSize > stream.Length - stream.Position))
      throw new EndOfStreamException();
    return length;
  }
}
