/*
 * An order that names a server-side ground battle by its GUID. The GUID is the only field written
 * after the base order's data, and Unpack reads it back with ReadUInt64.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderStandByServerGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderStandByServerGroundBattle";

	public OrderStandByServerGroundBattle(GameEntityGUID serverGroundBattleGUID)
	{
		this.ServerGroundBattleGUID = serverGroundBattleGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderStandByServerGroundBattle.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID ServerGroundBattleGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ServerGroundBattleGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ServerGroundBattleGUID = reader.ReadUInt64();
	}
}
