/*
 * An order that records one empire's replay status for a ground battle, keeping the status as a
 * plain int. Pack and Unpack move the GUID, the empire index and the status, in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetGroundBattleReplayStatus : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderSetGroundBattleReplayStatus";

	/// <summary>
	/// The enum is cast to int here, so ReplayStatus holds its numeric value.
	/// </summary>
	public OrderSetGroundBattleReplayStatus(GameEntityGUID groundBattleGUID, int empireIndex, GroundBattleReplayStatusType status)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.EmpireIndex = empireIndex;
		this.ReplayStatus = (int)status;
	}

	/// <summary>
	/// Takes a raw ulong GUID and a raw int status, so unlike the other constructor it does not tie
	/// the value to GroundBattleReplayStatusType.
	/// </summary>
	public OrderSetGroundBattleReplayStatus(ulong groundBattleGUID, int empireIndex, int status)
	{
		this.GroundBattleGUID = groundBattleGUID;
		this.EmpireIndex = empireIndex;
		this.ReplayStatus = status;
	}

	public override StaticString Path
	{
		get
		{
			return OrderSetGroundBattleReplayStatus.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID GroundBattleGUID { get; set; }

	[Order.Flow(Order.Control.Both)]
	public int EmpireIndex { get; set; }

	[Order.Flow(Order.Control.Both)]
	public int ReplayStatus { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GroundBattleGUID);
		writer.Write(this.EmpireIndex);
		writer.Write(this.ReplayStatus);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GroundBattleGUID = reader.ReadUInt64();
		this.EmpireIndex = reader.ReadInt32();
		this.ReplayStatus = reader.ReadInt32();
	}
}
