/*
 * Carries a request to move a set of ships, optionally with a hero. The ships go either into a new
 * fleet created at a map position or into an existing garrison. The position-based constructors
 * set MustCreateDestinationFleet to true and the destination to Zero. The garrison-based
 * constructors set Position to NodePosition.Invalid and the flag to false. Pack writes position,
 * garrison, flag, ship count, ships and hero in that order, and Unpack reads them back the same
 * way.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferShips : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderTransferShips";

	[Flow(Control.Server)]
	public NodePosition Position { get; private set; }

	[Flow(Control.Server)]
	public List<GameEntityGUID> ShipGUIDs { get; private set; }

	[Flow(Control.Server)]
	public GameEntityGUID HeroGUID { get; private set; }

	[Flow(Control.Local)]
	public GameEntityGUID DestinationGarrisonGUID { get; set; }

	/// <summary>
	/// True means a new fleet is created at Position. False means the ships go to
	/// DestinationGarrisonGUID.
	/// </summary>
	[Flow(Control.Both)]
	public bool MustCreateDestinationFleet { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, NodePosition position)
		: base(empireIndex)
	{
		Position = position;
		ShipGUIDs = shipGUIDs;
		MustCreateDestinationFleet = true;
		DestinationGarrisonGUID = GameEntityGUID.Zero;
		HeroGUID = GameEntityGUID.Zero;
	}

	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, GameEntityGUID heroGUID, NodePosition position)
		: base(empireIndex)
	{
		Position = position;
		ShipGUIDs = shipGUIDs;
		MustCreateDestinationFleet = true;
		DestinationGarrisonGUID = GameEntityGUID.Zero;
		HeroGUID = heroGUID;
	}

	/// <summary>
	/// The chained constructor sets Position to Invalid and the flag to true. The lines below then
	/// override the flag and the destination.
	/// </summary>
	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, GameEntityGUID destinationGarrisonGUID)
		: this(empireIndex, shipGUIDs, NodePosition.Invalid)
	{
		MustCreateDestinationFleet = false;
		DestinationGarrisonGUID = destinationGarrisonGUID;
		HeroGUID = GameEntityGUID.Zero;
	}

	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, GameEntityGUID heroGUID, GameEntityGUID destinationGarrisonGUID)
		: this(empireIndex, shipGUIDs, NodePosition.Invalid)
	{
		MustCreateDestinationFleet = false;
		DestinationGarrisonGUID = destinationGarrisonGUID;
		HeroGUID = heroGUID;
	}

	/// <summary>
	/// Takes raw ulong GUIDs and an int node index and converts them into the typed values. An
	/// empty array is reported through Game.LogError, but an order with no ships is still built.
	/// </summary>
	private OrderTransferShips(int empireIndex, ulong[] shipGUIDs, int nodePosition)
		: base(empireIndex)
	{
		if (shipGUIDs == null || shipGUIDs.Length == 0)
		{
			Game.LogError("Trying to create invalid OrderTransferShips order.");
		}
		MustCreateDestinationFleet = true;
		Position = (NodePosition)nodePosition;
		ShipGUIDs = new List<GameEntityGUID>();
		for (int i = 0; i < shipGUIDs.Length; i++)
		{
			ShipGUIDs.Add(shipGUIDs[i]);
		}
		DestinationGarrisonGUID = GameEntityGUID.Zero;
	}

	/// <summary>
	/// After chaining, this sets MustCreateDestinationFleet to false, as the public garrison
	/// constructors do, but it does not assign HeroGUID.
	/// </summary>
	private OrderTransferShips(int empireIndex, ulong[] shipGUIDs, ulong destinationGarrisonGUID)
		: this(empireIndex, shipGUIDs, (int)NodePosition.Invalid)
	{
		MustCreateDestinationFleet = false;
		DestinationGarrisonGUID = destinationGarrisonGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(Position.NodeIndex);
		writer.Write(DestinationGarrisonGUID);
		writer.Write(MustCreateDestinationFleet);
		// A null list is sent as count 0, and Unpack then creates an empty list.
		writer.Write((ShipGUIDs != null) ? ShipGUIDs.Count : 0);
		if (ShipGUIDs != null)
		{
			for (int i = 0; i < ShipGUIDs.Count; i++)
			{
				writer.Write(ShipGUIDs[i]);
			}
		}
		writer.Write(HeroGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		Position = new NodePosition(reader.ReadInt16());
		DestinationGarrisonGUID = reader.ReadUInt64();
		MustCreateDestinationFleet = reader.ReadBoolean();
		int shipCount = ReadCount(reader, sizeof(ulong));
		// If a list is already set, it is reused and the GUIDs read here are appended to it. A new
		// list is created only when none exists.
		if (ShipGUIDs == null)
		{
			ShipGUIDs = new List<GameEntityGUID>(shipCount);
		}
		for (int i = 0; i < shipCount; i++)
		{
			ShipGUIDs.Add(reader.ReadUInt64());
		}
		HeroGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		string text = string.Empty;
		// Each GUID is followed by a space; for example, ships 5 and 7 give "5 7 ".
		for (int i = 0; i < ShipGUIDs.Count; i++)
		{
			text = text + ShipGUIDs[i] + " ";
		}
		return $"{base.ToString()}, ShipGUIDs: {text}, HeroGUID: {HeroGUID}, Position: {Position}, FleetGUID: {DestinationGarrisonGUID}";
	}

	/// <summary>
	/// Rejects a negative count, or, on a seekable stream, a count larger than the remaining bytes
	/// divided by minElementSize.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
		return count;
	}
}
