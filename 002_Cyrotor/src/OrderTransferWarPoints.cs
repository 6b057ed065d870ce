/*
 * Carries an amount of war points for one empire within a war instance, together with the name of
 * their source.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferWarPoints : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderTransferWarPoints";

	[Flow(Control.Client)]
	public GameEntityGUID WarInstanceGUID { get; private set; }

	[Flow(Control.Client)]
	public int EmpireIndex { get; private set; }

	[Flow(Control.Client)]
	public float WarPoints { get; private set; }

	[Flow(Control.Client)]
	public StaticString Source { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// Uses the base's parameterless constructor and stores the empire index in this class's own
	/// EmpireIndex property, which Pack writes after the war instance GUID.
	/// </summary>
	public OrderTransferWarPoints(GameEntityGUID warInstanceGuid, int empireIndex, float warPoints, StaticString source)
	{
		WarInstanceGUID = warInstanceGuid;
		EmpireIndex = empireIndex;
		WarPoints = warPoints;
		Source = source;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(WarInstanceGUID);
		writer.Write(EmpireIndex);
		writer.Write(WarPoints);
		// The source name is written last and is read last in Unpack, after the single-precision
		// points value.
		writer.Write((string)Source);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		WarInstanceGUID = reader.ReadUInt64();
		EmpireIndex = reader.ReadInt32();
		WarPoints = reader.ReadSingle();
		Source = reader.ReadString();
	}

	public override string ToString()
	{
		// Source is packed, but it does not appear in this text.
		return $"{base.ToString()}: WarInstanceGUID: {WarInstanceGUID}, EmpireIndex: {EmpireIndex}, WarPoints: {WarPoints}";
	}
}
