/*
 * Queues a named constructible element for an empire within a context entity, at the head or tail
 * of its queue, and can aim it at a target entity. Every constructor reduces to the first one,
 * which zeroes the construction and target GUIDs, and the shorter forms default to Tail. The
 * construction GUID, extra GUIDs and resource stocks are left for later assignment through public
 * setters, and all of them travel in the packed data.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderQueueConstruction : Order
{
	public OrderQueueConstruction(int empireIndex, GameEntityGUID contextGUID, string constructibleElementName, OrderQueueConstruction.QueuePosition position) : base(empireIndex)
	{
		this.ContextGUID = contextGUID;
		this.ConstructibleElementName = constructibleElementName;
		this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
		this.TargetGameEntityGUID = GameEntityGUID.Zero;
		this.Position = position;
	}

	public OrderQueueConstruction(int empireIndex, GameEntityGUID contextGUID, IConstructible constructibleElement) : this(empireIndex, contextGUID, constructibleElement.Name, OrderQueueConstruction.QueuePosition.Tail)
	{
	}

	public OrderQueueConstruction(int empireIndex, ulong contextGUID, string constructibleElementName) : this(empireIndex, contextGUID, constructibleElementName, OrderQueueConstruction.QueuePosition.Tail)
	{
	}

	/// <summary>
	/// The chained constructor first sets the target to Zero, and this body then overwrites it with
	/// the given target GUID.
	/// </summary>
	public OrderQueueConstruction(int empireIndex, ulong contextGUID, string constructibleElementName, ulong targetGuid) : this(empireIndex, contextGUID, constructibleElementName, OrderQueueConstruction.QueuePosition.Tail)
	{
		this.TargetGameEntityGUID = targetGuid;
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfIndustry/OrderQueueConstruction";

	public override StaticString Path
	{
		get
		{
			return OrderQueueConstruction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID ContextGUID { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString ConstructibleElementName { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public OrderQueueConstruction.QueuePosition Position { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public GameEntityGUID TargetGameEntityGUID { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID[] AdditionalGUIDs { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public ConstructionResourceStock[] ResourceStocks { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ContextGUID);
		writer.Write(this.ConstructionGameEntityGUID);
		writer.Write(this.ConstructibleElementName);
		// The enum travels as an int, so Tail is 0 and Head is 1. Unpack casts the int back to the
		// enum.
		writer.Write((int)this.Position);
		// Each stock packs as its property name followed by its Stock float. A null array packs as
		// count 0, the same as an empty one, and either unpacks to an empty array.
		if (this.ResourceStocks != null)
		{
			writer.Write(this.ResourceStocks.Length);
			for (int i = 0; i < this.ResourceStocks.Length; i++)
			{
				writer.Write(this.ResourceStocks[i].PropertyName);
				writer.Write(this.ResourceStocks[i].Stock);
			}
		}
		else
		{
			writer.Write(0);
		}
		if (this.AdditionalGUIDs != null)
		{
			writer.Write(this.AdditionalGUIDs.Length);
			for (int j = 0; j < this.AdditionalGUIDs.Length; j++)
			{
				writer.Write(this.AdditionalGUIDs[j]);
			}
		}
		else
		{
			writer.Write(0);
		}
		// The target GUID is written last, after both variable-length arrays, so Unpack reaches it
		// only after consuming every stock and additional GUID.
		writer.Write(this.TargetGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = reader.ReadUInt64();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		this.Position = (OrderQueueConstruction.QueuePosition)reader.ReadInt32();
		int count = reader.ReadInt32();
		List<ConstructionResourceStock> resourceStocks = new List<ConstructionResourceStock>();
		for (int i = 0; i < count; i++)
		{
			// Each stock is rebuilt from its name, with null as the second constructor argument.
			// Only PropertyName and Stock survive the round trip.
			resourceStocks.Add(new ConstructionResourceStock(reader.ReadString(), null)
			{
				Stock = reader.ReadSingle()
			});
		}
		this.ResourceStocks = resourceStocks.ToArray();
		count = reader.ReadInt32();
		List<GameEntityGUID> additionalGUIDs = new List<GameEntityGUID>();
		for (int j = 0; j < count; j++)
		{
			additionalGUIDs.Add(reader.ReadUInt64());
		}
		this.AdditionalGUIDs = additionalGUIDs.ToArray();
		this.TargetGameEntityGUID = reader.ReadUInt64();
	}

	/// <summary>
	/// Position is packed as the member's int value, so reordering these members would change the
	/// meaning of orders already packed.
	/// </summary>
	public enum QueuePosition
	{
		Tail,
		Head
	}
}
