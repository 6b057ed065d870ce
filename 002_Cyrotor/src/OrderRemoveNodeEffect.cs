/*
 * Carries the GUID of one node effect to remove, packed as a ulong after the base fields. The GUID
 * setter is public, so the value can change after construction.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveNodeEffect : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRemoveNodeEffect";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.Write)]
	public GameEntityGUID GUID { get; set; }

	public OrderRemoveNodeEffect(GameEntityGUID effectGUID)
	{
		GUID = effectGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)GUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		GUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
