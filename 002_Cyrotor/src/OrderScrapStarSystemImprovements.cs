/*
 * Asks to scrap improvements in one star system for one empire. Pack writes the system GUID, then
 * a count-prefixed array of improvement GUIDs. Unpack reads them back, checking the count against
 * 8 bytes per GUID, and ToString reports only the base order text.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderScrapStarSystemImprovements : Order
{
  public OrderScrapStarSystemImprovements(int empireIndex, GameEntityGUID starSystemGuid, GameEntityGUID[] improvementGUIDs)
    : base(empireIndex)
  {
    // Only the improvement array is checked. Its setter is public, so a later null assignment
    // would make Pack throw on Length.
    if (improvementGUIDs == null)
      throw new NullReferenceException("improvementGUIDs");
    this.StarSystemGUID = starSystemGuid;
    this.ImprovementGUIDs = improvementGUIDs;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID StarSystemGUID { get; set; }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID[] ImprovementGUIDs { get; set; }

  /// <summary>
  /// This path string does not repeat the class name, and it is what Path reports.
  /// </summary>
  public static StaticString AuthenticationPath = (StaticString)"DepartmentOfIndustry/OrderScrapImprovement";

  public override StaticString Path
  {
    get { return OrderScrapStarSystemImprovements.AuthenticationPath; }
  }

  public override void Pack(System.IO.BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write((UInt64)this.StarSystemGUID);
    writer.Write(this.ImprovementGUIDs.Length);
    for (int index = 0; index < this.ImprovementGUIDs.Length; ++index)
      writer.Write((ulong)this.ImprovementGUIDs[index]);
  }

  public override void Unpack(System.IO.BinaryReader reader)
  {
    base.Unpack(reader);
    this.StarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
    this.ImprovementGUIDs = new GameEntityGUID[ReadLength(reader, 8)];
    for (int index = 0; index < this.ImprovementGUIDs.Length; ++index)
      this.ImprovementGUIDs[index] = (GameEntityGUID)reader.ReadUInt64();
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

  public override string ToString()
  {
    return string.Format("{0}", base.ToString());
  }
}
