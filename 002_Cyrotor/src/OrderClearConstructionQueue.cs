/*
 * Builds the order that empties one star system's construction queue; only the system's GUID is
 * kept and written after the base order fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Empties a colonized star system's construction queue.
/// </summary>
public class OrderClearConstructionQueue : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderClearConstructionQueue";

	public OrderClearConstructionQueue(int empireIndex, ColonizedStarSystem colonizedStarSystem) : base(empireIndex)
	{
		// Only the GUID is kept, so the system object is not needed after construction.
		this.ColonizedStarSystemGUID = colonizedStarSystem.GUID;
	}

	public override StaticString Path
	{
		get { return OrderClearConstructionQueue.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ColonizedStarSystemGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The GUID is read back as an unsigned 64-bit value and assigned to the GameEntityGUID
		// property.
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}: star system {1}", base.ToString(), this.ColonizedStarSystemGUID);
	}
}
