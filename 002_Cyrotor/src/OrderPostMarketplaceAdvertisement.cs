/*
 * Carries a request from one empire to post a marketplace advertisement for a number of turns,
 * with anonymity and notification flags, and serializes it to a binary stream. The advertisement
 * is identified by a definition name and an item name. After the base order data, Pack and Unpack
 * handle the same six fields in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPostMarketplaceAdvertisement : Order
{
	public OrderPostMarketplaceAdvertisement(int empireIndex, MarketplaceAdvertisementDefinition definition, StaticString itemName, int turns, bool anonymous, bool withNotification) : base(empireIndex)
	{
		this.DefinitionName = definition.Name;
		this.ItemName = itemName;
		this.Turns = turns;
		this.Anonymous = anonymous;
		this.WithNotification = withNotification;
	}

	/// <summary>
	/// Takes plain strings instead of a definition object and always clears WithNotification, so an
	/// order built here never asks for a notification.
	/// </summary>
	public OrderPostMarketplaceAdvertisement(int empireIndex, string definitionName, string itemName, int turns, bool anonymous) : base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.ItemName = itemName;
		this.Turns = turns;
		this.Anonymous = anonymous;
		this.WithNotification = false;
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfCommerce/OrderPostMarketplaceAdvertisement";

	public override StaticString Path
	{
		get
		{
			return OrderPostMarketplaceAdvertisement.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString DefinitionName { get; protected set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString ItemName { get; protected set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public int Turns { get; protected set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public bool Anonymous { get; protected set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public bool WithNotification { get; protected set; }

	/// <summary>
	/// No constructor sets Price. It is assigned through its public setter after construction and
	/// travels last in the packed data.
	/// </summary>
	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public float Price { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefinitionName);
		writer.Write(this.ItemName);
		writer.Write(this.Turns);
		writer.Write(this.Anonymous);
		writer.Write(this.WithNotification);
		writer.Write(this.Price);
	}

	public override void Unpack(BinaryReader reader)
	{
		// Reads must mirror Pack exactly: two strings, an int, two booleans, then a float.
		// Reordering either side misaligns every later field.
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		this.ItemName = reader.ReadString();
		this.Turns = reader.ReadInt32();
		this.Anonymous = reader.ReadBoolean();
		this.WithNotification = reader.ReadBoolean();
		this.Price = reader.ReadSingle();
	}
}
