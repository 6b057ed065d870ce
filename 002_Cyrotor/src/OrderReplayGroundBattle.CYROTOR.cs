/*
 * Carries a ground battle GUID, the initiating empire index and a refusal flag, packed after the
 * base order data as an 8-byte GUID, a 4-byte int and a 1-byte bool.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReplayGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
  /// <summary>
  /// Path returns this shared static, so assigning a new value to it changes the path that every
  /// instance reports.
  /// </summary>
  public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderReplayGroundBattle";
  public override StaticString Path
  {
    get { return OrderReplayGroundBattle.AuthenticationPath; }
  }

  public OrderReplayGroundBattle(GameEntityGUID groundBattleGUID, int initiatorEmpireIndex, bool isReplayRefused)
  {
    this.GroundBattleGUID = groundBattleGUID;
    this.InitiatorEmpireIndex = initiatorEmpireIndex;
    this.IsReplayRefused = isReplayRefused;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID GroundBattleGUID { get; set; }

  [Order.Flow(Order.Control.Mandatory)]
  public int InitiatorEmpireIndex { get; set; }
 
  [Order.Flow(Order.Control.Mandatory)]
  public bool IsReplayRefused { get; set; }

  public override void Pack(BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write((UInt64)this.GroundBattleGUID);
    writer.Write(this.InitiatorEmpireIndex);
    writer.Write(this.IsReplayRefused);
  }

  public override void Unpack(BinaryReader reader)
  {
    base.Unpack(reader);
    // Reads the fields back in exactly the order Pack wrote them: GUID, index, flag. Reordering
    // either side alone would misread the stream.
    this.GroundBattleGUID = (GameEntityGUID)reader.ReadUInt64();
    this.InitiatorEmpireIndex = reader.ReadInt32();
    this.IsReplayRefused = reader.ReadBoolean();
  }
}
