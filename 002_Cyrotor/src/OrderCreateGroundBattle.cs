/*
 * An order that opens a ground battle between an attacking fleet and a defending colonized star
 * system, with optional attacker and defender strategy names. Pack writes the two participant
 * GUIDs, the battle GUID, the replay flag and both strategies in a fixed order. Unpack reads them
 * back one for one.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateGroundBattle : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderCreateGroundBattle";

	/// <summary>
	/// Only the system's GUID is kept, so a null defenderColonizedStarSystem throws here. Both
	/// strategies start as StaticString.Empty, so Pack always has a value to write.
	/// </summary>
	public OrderCreateGroundBattle(GameEntityGUID groundBattleGUID, ColonizedStarSystem defenderColonizedStarSystem, GameEntityGUID attackerFleetGUID, bool canBeReplayed = false)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.DefenderColonizedStarSystemGUID = defenderColonizedStarSystem.GUID;
		this.AttackerFleetGUID = attackerFleetGUID;
		this.CanBeReplayed = canBeReplayed;
		this.DefenderStrategy = StaticString.Empty;
		this.AttackerStrategy = StaticString.Empty;
	}

	/// <summary>
	/// Chains to the first constructor with CanBeReplayed false, then overwrites the empty
	/// strategies with the given ones.
	/// </summary>
	public OrderCreateGroundBattle(GameEntityGUID groundBattleGUID, ColonizedStarSystem defenderColonizedStarSystem, GameEntityGUID attackerFleetGUID, StaticString attackerStrategy, StaticString defenderStrategy) : this(groundBattleGUID, defenderColonizedStarSystem, attackerFleetGUID, false)
	{
		this.AttackerStrategy = attackerStrategy;
		this.DefenderStrategy = defenderStrategy;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateGroundBattle.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID DefenderColonizedStarSystemGUID { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID AttackerFleetGUID { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Order.Flow(Order.Control.Both)]
	public bool CanBeReplayed { get; set; }

	[Order.Flow(Order.Control.Hidden)]
	public StaticString AttackerStrategy { get; set; }

	[Order.Flow(Order.Control.Hidden)]
	public StaticString DefenderStrategy { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefenderColonizedStarSystemGUID);
		writer.Write(this.AttackerFleetGUID);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.CanBeReplayed);
		writer.Write(this.AttackerStrategy);
		writer.Write(this.DefenderStrategy);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefenderColonizedStarSystemGUID = reader.ReadUInt64();
		this.AttackerFleetGUID = reader.ReadUInt64();
		this.GroundBattleGUID = reader.ReadUInt64();
		this.CanBeReplayed = reader.ReadBoolean();
		// Both strategies are read as strings in the order Pack wrote them: attacker first, then
		// defender.
		this.AttackerStrategy = reader.ReadString();
		this.DefenderStrategy = reader.ReadString();
	}
}
