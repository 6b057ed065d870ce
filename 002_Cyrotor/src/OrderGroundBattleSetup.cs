/*
 * An order that sets up a ground battle with its GUID, a time limit and a GroundBattleSpawnReport.
 * The spawn report serializes itself after the two scalar fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleSetup : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderGroundBattleSetup";

	public OrderGroundBattleSetup(GameEntityGUID groundBattleGUID, GroundBattleSpawnReport spawnReport)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.SpawnReport = spawnReport;
	}

	public GroundBattleSpawnReport SpawnReport { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleSetup.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	/// <summary>
	/// The constructor does not set this, so it stays 0.0 unless assigned before Pack.
	/// </summary>
	[Order.Flow(Order.Control.Server)]
	public double TimeLimit { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.TimeLimit);
		this.SpawnReport.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.TimeLimit = reader.ReadDouble();
		// A new report is created on every unpack and reads its own fields from the current
		// position, right after TimeLimit.
		this.SpawnReport = new GroundBattleSpawnReport();
		this.SpawnReport.Unpack(reader);
	}
}
