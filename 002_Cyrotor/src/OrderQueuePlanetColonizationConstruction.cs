/*
 * Queues colonization construction of a named element on a planet inside a colonized star system
 * for an empire. The public constructor zeroes the construction GUID; the private one accepts raw
 * ulong and string values and casts them into the same fields. Pack writes the system GUID, the
 * construction GUID and the name, then resource stocks and additional GUIDs as count-prefixed
 * lists, and ends with the planet GUID. Unpack reads them back in that sequence.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderQueuePlanetColonizationConstruction : Order
{
	public OrderQueuePlanetColonizationConstruction(int empireIndex, GameEntityGUID colonizedStarSystemGUID, StaticString constructibleElementName, GameEntityGUID planetGUID) : base(empireIndex)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystemGUID;
		this.ConstructibleElementName = constructibleElementName;
		this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
		this.PlanetGUID = planetGUID;
	}

	/// <summary>
	/// Casts raw values into the field types and then delegates, so the construction GUID is zeroed
	/// here as well.
	/// </summary>
	private OrderQueuePlanetColonizationConstruction(int empireIndex, ulong colonizedStarSystemGUID, string constructibleElementName, ulong planetGUID) : this(empireIndex, (GameEntityGUID)colonizedStarSystemGUID, (StaticString)constructibleElementName, (GameEntityGUID)planetGUID)
	{
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfIndustry/OrderQueuePlanetColonizationConstruction";

	public override StaticString Path
	{
		get
		{
			return OrderQueuePlanetColonizationConstruction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString ConstructibleElementName { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID PlanetGUID { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID[] AdditionalGUIDs { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public ConstructionResourceStock[] ResourceStocks { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ColonizedStarSystemGUID);
		writer.Write(this.ConstructionGameEntityGUID);
		writer.Write(this.ConstructibleElementName);
		// A null array packs as a count of 0 and unpacks as an empty array. Each stock takes a
		// name string followed by a float.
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
		// The planet GUID follows both variable-length lists, so where it sits depends on how many
		// stocks and additional GUIDs came before it.
		writer.Write(this.PlanetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		// count is reused for the additional GUIDs after the stocks loop. With two stocks and one
		// extra GUID, the reader consumes 2, two name-float pairs, 1, one GUID, then the planet
		// GUID.
		int count = reader.ReadInt32();
		List<ConstructionResourceStock> resourceStocks = new List<ConstructionResourceStock>();
		for (int i = 0; i < count; i++)
		{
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
		this.PlanetGUID = reader.ReadUInt64();
	}
}
