/*
 * An order that submits the defender's chosen strategy name for a ground battle. It carries the
 * battle GUID and the name, in that order, on the wire.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleSelectDefenderStrategy : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderGroundBattleSelectDefenderStrategy";

	public OrderGroundBattleSelectDefenderStrategy(GameEntityGUID groundBattleGUID, StaticString defenderStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.DefenderStrategyName = defenderStrategyName;
	}

	/// <summary>
	/// Takes a raw ulong and string, which are assigned through the properties' conversions to
	/// GameEntityGUID and StaticString.
	/// </summary>
	private OrderGroundBattleSelectDefenderStrategy(ulong groundBattleGUID, string defenderStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.DefenderStrategyName = defenderStrategyName;
	}

	public StaticString DefenderStrategyName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleSelectDefenderStrategy.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		// Unpack reads the GUID as UInt64 and then the name with ReadString, so this order of
		// writes is fixed.
		writer.Write(this.DefenderStrategyName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.DefenderStrategyName = reader.ReadString();
	}
}
