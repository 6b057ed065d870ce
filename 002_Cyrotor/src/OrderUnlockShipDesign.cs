/*
 * Asks to unlock a ship design, named by its definition, for an empire. The design GUID sits in
 * the packet alongside the name, but the constructor does not set it. Both values travel as UInt64
 * and string after the base fields.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUnlockShipDesign : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderUnlockShipDesign");
	
	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	/// <summary>
	/// Marked as server read-write and left unset by the constructor, so Pack sends whatever value
	/// the property holds until it is assigned.
	/// </summary>
	[Order.Flow(Order.Control.ServerReadWrite)]
	public GameEntityGUID ShipDesignGUID { get; set; }
	[Order.Flow(Order.Control.ClientReadWrite)]
	public StaticString ShipDesignDefinitionName { get; set; }

	/// <summary>
	/// Only the definition name is supplied by the caller.
	/// </summary>
	public OrderUnlockShipDesign(int empireIndex, StaticString shipDesignDefinitionName)
		: base(empireIndex)
	{
		this.ShipDesignDefinitionName = shipDesignDefinitionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)this.ShipDesignGUID);
		writer.Write(this.ShipDesignDefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ShipDesignDefinitionName = reader.ReadString();
	}
}
