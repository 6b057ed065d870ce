/*
 * Describes a request to cancel a research item, identified by the GUID of its construction
 * entity. Pack writes that GUID after the base data, and Unpack reads it back as a 64-bit unsigned
 * value.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCancelResearch : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfScience/OrderCancelResearch";

	[Flow(Order.Control.Serialize)]
	public GameEntityGUID ConstructionGameEntityGUID
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCancelResearch.AuthenticationPath;
		}
	}

	public OrderCancelResearch(int empireIndex, GameEntityGUID constructionGameEntityGuid) : base(empireIndex)
	{
		this.ConstructionGameEntityGUID = constructionGameEntityGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ConstructionGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		// Shows the GUID through its default string form, unlike sibling orders that use a
		// hexadecimal format.
		return string.Format("{0}, ConstructionGameEntityGUID: {1}", base.ToString(), this.ConstructionGameEntityGUID);
	}
}
