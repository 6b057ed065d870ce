/*
 * Names one curiosity by GUID for removal and serializes it as a single ulong after the base order
 * fields. Pack and Unpack must keep this one-field layout in step.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveCuriosity : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRemoveCuriosity";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.OnlyDistributed)]
	public GameEntityGUID CuriosityGUID { get; private set; }

	public OrderRemoveCuriosity(GameEntityGUID curiosityGUID)
	{
		CuriosityGUID = curiosityGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)CuriosityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CuriosityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
