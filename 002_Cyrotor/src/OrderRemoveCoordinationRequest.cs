/*
 * Identifies a coordination request by GUID for removal and serializes it, with an empire index,
 * after the base order fields. It can be built from the request object or from a raw ulong GUID.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveCoordinationRequest : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderRemoveCoordinationRequest";

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// Pack and Unpack write and read this value, but neither constructor assigns it, so it stays 0
	/// until Unpack sets it.
	/// </summary>
	[Flow(Control.Write)]
	public int EmpireIndex { get; private set; }

	[Flow(Control.Write)]
	public GameEntityGUID CoordinationRequestGUID { get; private set; }

	public OrderRemoveCoordinationRequest(CoordinationRequest request)
	{
		Gui.AssertNotNull(request);
		CoordinationRequestGUID = request.GUID;
	}

	public OrderRemoveCoordinationRequest(ulong guid)
	{
		CoordinationRequestGUID = (GameEntityGUID)guid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndex);
		writer.Write((ulong)CoordinationRequestGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EmpireIndex = reader.ReadInt32();
		CoordinationRequestGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return $"{base.ToString()}; RequestGUID {CoordinationRequestGUID};";
	}
}
