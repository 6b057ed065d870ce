/*
 * Asks to reveal the area within a range of a galaxy position for one empire, packing the empire
 * index, the position's X and Y, and the range as an int followed by three floats.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Newtonsoft.Json;

public class OrderRevealAround : Cyrotor.Unity.Game.Orders.Order
{
  public OrderRevealAround(int empireIndex, GalaxyPosition position, float range)
  {
    this.EmpireIndex = empireIndex;
    this.Position = position;
    this.Range = range;
  }

  /// <summary>
  /// JsonIgnore keeps this index out of Json.NET serialization, but the binary Pack below still
  /// writes it.
  /// </summary>
  [Order.Flow(Order.Control.Mandatory), JsonIgnore]
  public int EmpireIndex { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public GalaxyPosition Position { get; private set; }

  [Order.Flow(Order.Control.Mandatory)]
  public float Range { get; set; }

  public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderRevealAround";

  public override StaticString Path
  {
    get { return OrderRevealAround.AuthenticationPath; }
  }

  public override void Pack(BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write(this.EmpireIndex);
    writer.Write(this.Position.X);
    writer.Write(this.Position.Y);
    writer.Write(this.Range);
  }

  public override void Unpack(BinaryReader reader)
  {
    base.Unpack(reader);
    this.EmpireIndex = reader.ReadInt32();
    // C# evaluates arguments left to right, so the first float read becomes X and the second
    // becomes Y, matching Pack.
    this.Position = new GalaxyPosition(reader.ReadSingle(), reader.ReadSingle());
    this.Range = reader.ReadSingle();
  }
}
