/*
 * Sells a hero, appending the hero GUID after the fields written by OrderSelloutTradable on both
 * pack and unpack.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSelloutTradableHero : OrderSelloutTradable
{
  public OrderSelloutTradableHero(int empireIndex, Hero hero)
    : base(empireIndex)
  {
    // Only the hero's GUID is kept, and the hero is dereferenced here, so a null hero throws.
    this.HeroGUID = hero.GUID;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public GameEntityGUID HeroGUID { get; private set; }

  public static StaticString AuthenticationPath = (StaticString)"DepartmentOfCommerce/OrderSelloutTradableHero";

  public override StaticString Path
  {
    get { return OrderSelloutTradableHero.AuthenticationPath; }
  }

  public override void Pack(System.IO.BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write((UInt64)this.HeroGUID);
  }

  public override void Unpack(System.IO.BinaryReader reader)
  {
    base.Unpack(reader);
    this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
  }
}
