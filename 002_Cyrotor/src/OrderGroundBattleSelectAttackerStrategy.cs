/*
 * An order that submits the attacker's chosen strategy name for a ground battle. It carries the
 * battle GUID and the name, in that order, on the wire.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleSelectAttackerStrategy : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderGroundBattleSelectAttackerStrategy";

	public OrderGroundBattleSelectAttackerStrategy(GameEntityGUID groundBattleGUID, StaticString attackerStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.AttackerStrategyName = attackerStrategyName;
	}

	/// <summary>
	/// Takes a raw ulong and string, which are assigned through the properties' conversions to
	/// GameEntityGUID and StaticString.
	/// </summary>
	private OrderGroundBattleSelectAttackerStrategy(ulong groundBattleGUID, string attackerStrategyName)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.AttackerStrategyName = attackerStrategyName;
	}

	public StaticString AttackerStrategyName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleSelectAttackerStrategy.AuthenticationPath;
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
		writer.Write(this.AttackerStrategyName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.AttackerStrategyName = reader.ReadString();
	}
}
