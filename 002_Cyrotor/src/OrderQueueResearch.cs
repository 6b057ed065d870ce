/*
 * Carries a request to put one technology, named by ConstructibleElementName, into the research
 * queue. The second constructor takes the constructible itself and keeps only its name. Pack
 * writes the construction GUID, the name, the position as an Int32 and the resource stocks. Unpack
 * reads them back in that order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Queues a technology in the empire's research queue, at its tail or head. The preprocessor
/// fixes the construction's GUID and the stocks it starts with.
/// </summary>
public class OrderQueueResearch : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfScience/OrderQueueResearch";

	public OrderQueueResearch(int empireIndex, StaticString constructibleElementName, OrderQueueResearch.QueuePosition position) : base(empireIndex)
	{
		this.ConstructibleElementName = constructibleElementName;
		// Zero until assigned. ResourceStocks is left null by the constructor and is set only
		// after construction.
		this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
		this.Position = position;
	}

	public OrderQueueResearch(int empireIndex, IConstructible constructibleElement, OrderQueueResearch.QueuePosition position) : this(empireIndex, constructibleElement.Name, position)
	{
	}

	/// <summary>
	/// Tail is 0 and Head is 1, the values Pack writes as an Int32 and Unpack casts back.
	/// </summary>
	public enum QueuePosition
	{
		Tail,
		Head
	}

	public override StaticString Path
	{
		get { return OrderQueueResearch.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString ConstructibleElementName { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public OrderQueueResearch.QueuePosition Position { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public ConstructionResourceStock[] ResourceStocks { get; set; }

	/// <summary>
	/// Stocks go out as a count then name and amount each, as OrderQueueConstruction sends them.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ConstructionGameEntityGUID);
		writer.Write(this.ConstructibleElementName);
		writer.Write((int)this.Position);
		// A null stock array is written as count 0, so after a round trip it becomes an empty
		// array, not null.
		int count = (this.ResourceStocks != null) ? this.ResourceStocks.Length : 0;
		writer.Write(count);
		for (int i = 0; i < count; i++)
		{
			writer.Write(this.ResourceStocks[i].PropertyName);
			writer.Write(this.ResourceStocks[i].Stock);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		this.Position = (OrderQueueResearch.QueuePosition)reader.ReadInt32();
		int count = reader.ReadInt32();
		List<ConstructionResourceStock> resourceStocks = new List<ConstructionResourceStock>();
		for (int i = 0; i < count; i++)
		{
			// The constructor argument is evaluated before the object initializer, so the name is
			// read before the amount, matching Pack's order. The second constructor argument is
			// passed as null.
			resourceStocks.Add(new ConstructionResourceStock(reader.ReadString(), null)
			{
				Stock = reader.ReadSingle()
			});
		}
		// ToArray always gives a non-null array, empty when the count read was 0.
		this.ResourceStocks = resourceStocks.ToArray();
	}

	public override string ToString()
	{
		return string.Format("{0}: {1} at {2}, construction {3}", base.ToString(), this.ConstructibleElementName, this.Position, this.ConstructionGameEntityGUID);
	}
}
