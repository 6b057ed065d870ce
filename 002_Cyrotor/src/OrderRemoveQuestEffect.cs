/*
 * Carries the GUID of one quest effect to remove. It is written as a ulong after the base fields,
 * and Unpack reads it back from the same position.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveQuestEffect : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRemoveQuestEffect";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.OnlyDistributed)]
	public GameEntityGUID GUID { get; private set; }

	public OrderRemoveQuestEffect(GameEntityGUID guid)
	{
		GUID = guid;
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
