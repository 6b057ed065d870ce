/*
 * Sells a quantity of a named resource, appending an int quantity and then the name string after
 * the shared sellout fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSelloutTradableResource : OrderSelloutTradable
{
  public OrderSelloutTradableResource(int empireIndex, string resourceName, int quantity)
    : base(empireIndex)
  {
    // The name is kept as a plain string, not a StaticString like the base currency.
    this.ResourceName = resourceName;
    this.Quantity = quantity;
  }

  [Order.Flow(Order.Control.Mandatory)]
  public int Quantity { get; protected set; }

  [Order.Flow(Order.Control.Mandatory)]
  public string ResourceName { get; private set; }
  
  public static StaticString AuthenticationPath = (StaticString)"DepartmentOfCommerce/OrderSelloutTradableResource";

  public override StaticString Path
  {
    get { return OrderSelloutTradableResource.AuthenticationPath; }
  }

  public override void Pack(BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write(this.Quantity);
    // BinaryWriter.Write(string) throws on null, so ResourceName must be non-null when packing.
    writer.Write(this.ResourceName);
  }

  public override void Unpack(BinaryReader reader)
  {
    base.Unpack(reader);
    this.Quantity = reader.ReadInt32();
    this.ResourceName = reader.ReadString();
  }
}
