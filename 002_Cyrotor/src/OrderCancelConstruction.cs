/*
 * Describes a request to cancel a construction, naming the context entity and the construction
 * entity by GUID. Pack writes the base data and then both GUIDs, and Unpack reads them back as
 * 64-bit unsigned values in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCancelConstruction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderCancelConstruction";

	public GameEntityGUID ContextGUID
	{
		get;
		private set;
	}

	public GameEntityGUID ConstructionGameEntityGUID
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCancelConstruction.AuthenticationPath;
		}
	}

	public OrderCancelConstruction(int empireIndex, GameEntityGUID contextGUID, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		this.ConstructionGameEntityGUID = constructionGUID;
		this.ContextGUID = contextGUID;
	}

	/// <summary>
	/// Takes raw 64-bit values and relies on their implicit conversion to GameEntityGUID, so
	/// callers holding plain ids need not wrap them first.
	/// </summary>
	public OrderCancelConstruction(int empireIndex, ulong contextGUID, ulong constructionGUID) : base(empireIndex)
	{
		this.ConstructionGameEntityGUID = constructionGUID;
		this.ContextGUID = contextGUID;
	}

	public override string ToString()
	{
		object[] args = new object[]
		{
			this.ContextGUID,
			this.ConstructionGameEntityGUID
		};
		// Appends both GUIDs to the base text, context first, each with the X8 hexadecimal format.
		return base.ToString() + string.Format(", context guid: {0:X8}, contruction guid: {1:X8}", args);
	}

	/// <summary>
	/// The construction GUID goes first, the reverse of the constructor's parameter order; Unpack
	/// keeps this same order.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ConstructionGameEntityGUID);
		writer.Write(this.ContextGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		this.ContextGUID = reader.ReadUInt64();
	}
}
