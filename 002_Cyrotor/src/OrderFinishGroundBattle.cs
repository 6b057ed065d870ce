/*
 * An order that ends a ground battle by pairing its GUID with a final GroundBattleState,
 * serialized after the base order's fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderFinishGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderFinishGroundBattle";

	public OrderFinishGroundBattle(GameEntityGUID groundBattleGUID, GroundBattleState state)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.State = state;
	}

	public override StaticString Path
	{
		get
		{
			return OrderFinishGroundBattle.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Order.Flow(Order.Control.Both)]
	public GroundBattleState State { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		// The state enum is written as a four-byte int and cast back from ReadInt32 in Unpack, so
		// both sides must agree on its numeric values.
		writer.Write((int)this.State);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.State = (GroundBattleState)reader.ReadInt32();
	}
}
