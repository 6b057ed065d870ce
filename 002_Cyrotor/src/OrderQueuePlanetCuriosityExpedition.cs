/*
 * Queues an expedition construction on a curiosity within a colonized star system for an empire,
 * identified by the element's name. One constructor pulls the GUIDs and name from game objects,
 * and the other takes raw ulong and string values. Pack writes the system GUID, element name,
 * curiosity GUID and construction GUID, then the resource stocks as a count-prefixed list of name
 * and float pairs. Unpack reads them in that order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderQueuePlanetCuriosityExpedition : Order
{
	/// <summary>
	/// Neither constructor sets ConstructionGameEntityGUID or ResourceStocks. They are assigned
	/// through public setters before packing, or are left unassigned.
	/// </summary>
	public OrderQueuePlanetCuriosityExpedition(int empireIndex, ColonizedStarSystem colonizedStarSystem, Curiosity curiosity, IConstructible constructibleElement) : base(empireIndex)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystem.GUID;
		this.CuriosityGUID = curiosity.GUID;
		this.ConstructibleElementName = constructibleElement.Name;
	}

	public OrderQueuePlanetCuriosityExpedition(int empireIndex, ulong colonizedStarSystem, ulong curiosity, string constructibleElement) : base(empireIndex)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystem;
		this.CuriosityGUID = curiosity;
		this.ConstructibleElementName = constructibleElement;
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfIndustry/OrderQueuePlanetCuriosityExpedition";

	public override StaticString Path
	{
		get
		{
			return OrderQueuePlanetCuriosityExpedition.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

	/// <summary>
	/// Unlike the other identifying properties, CuriosityGUID has a public setter, so it can be
	/// changed after construction.
	/// </summary>
	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID CuriosityGUID { get; set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public StaticString ConstructibleElementName { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public ConstructionResourceStock[] ResourceStocks { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ColonizedStarSystemGUID);
		writer.Write(this.ConstructibleElementName);
		writer.Write(this.CuriosityGUID);
		writer.Write(this.ConstructionGameEntityGUID);
		// A null stock array is written as count 0 and comes back from Unpack as an empty array.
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
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		this.CuriosityGUID = reader.ReadUInt64();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		int stockCount = reader.ReadInt32();
		List<ConstructionResourceStock> resourceStocks = new List<ConstructionResourceStock>();
		for (int i = 0; i < stockCount; i++)
		{
			resourceStocks.Add(new ConstructionResourceStock(reader.ReadString(), null)
			{
				Stock = reader.ReadSingle()
			});
		}
		this.ResourceStocks = resourceStocks.ToArray();
	}
}
