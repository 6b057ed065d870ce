/*
 * An order that attaches a GroundBattleBattleReport to a ground battle GUID, with the report
 * serializing itself after the GUID.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderGroundBattleReport : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderGroundBattleReport";

	public OrderGroundBattleReport(GameEntityGUID groundBattleGUID, GroundBattleBattleReport battleReport)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.BattleReport = battleReport;
	}

	public GroundBattleBattleReport BattleReport { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderGroundBattleReport.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		// The report writes its own bytes after the GUID. Unpack creates a fresh report and lets
		// it read the same span, so the report's Pack and Unpack must match each other.
		this.BattleReport.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.BattleReport = new GroundBattleBattleReport();
		this.BattleReport.Unpack(reader);
	}
}
