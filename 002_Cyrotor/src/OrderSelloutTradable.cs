/*
 * Abstract base for selling a tradable. It sets the currency to the empire money resource and
 * carries price, owner share and UID results. Subclasses call base.Pack and base.Unpack first, so
 * these four values come before their own fields in the stream.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public abstract class OrderSelloutTradable : Order
{
  public OrderSelloutTradable(int empireIndex)
    : base(empireIndex)
  {
    this.CurrencyName = DepartmentOfTheTreasury.Resources.EmpireMoney;
  }

  [Order.Flow(Order.Control.Repercussion)]
  public float Price { get; set; }

  [Order.Flow(Order.Control.Repercussion)]
  public float PriceShareForOwner { get; set; }

  [Order.Flow(Order.Control.Mandatory)]
  public StaticString CurrencyName { get; private set; }

  [Order.Flow(Order.Control.Repercussion)]
  public ulong UID { get; set; }

  public override void Pack(BinaryWriter writer)
  {
    base.Pack(writer);
    // The order here (currency, price, share, UID) must stay identical in Unpack.
    writer.Write((string)this.CurrencyName);
    writer.Write(this.Price);
    writer.Write(this.PriceShareForOwner);
    writer.Write(this.UID);
  }

  public override void Unpack(BinaryReader reader)
  {
    base.Unpack(reader);
    this.CurrencyName = (StaticString)reader.ReadString();
    this.Price = reader.ReadSingle();
    this.PriceShareForOwner = reader.ReadSingle();
    this.UID = reader.ReadUInt64();
  }
}
