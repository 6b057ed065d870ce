/*
 * Asks for a rebellion in one star system on behalf of an empire. Beyond the base order fields,
 * the only payload is the star system GUID, which is written and read as a UInt64 after those
 * fields.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderTriggerStarSystemRebellion : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderTriggerStarSystemRebellion");

	public override StaticString Path
	{
		get
		{
			return OrderTriggerStarSystemRebellion.AuthenticationPath;
		}
	}

	public OrderTriggerStarSystemRebellion(int empireIndex, GameEntityGUID starSystemGUID)
		: base(empireIndex)
	{
		this.StarSystemGUID = starSystemGUID;
	}

    [Flow(Control.ClientReadOnly)]
	public GameEntityGUID StarSystemGUID { get; private set; }
	

	/// <summary>
	/// Base fields go first, and Unpack reads them first as well, so the GUID's position in the
	/// stream depends on that order.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)this.StarSystemGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
