/*
 * Builds an order that delivers population carried by a fleet to a system. Each delivery entry
 * names a ship, a growth stock value and the populations in transit, and the order calls each
 * entry's own Pack and Unpack from inside its own. The stream holds the fleet and system GUIDs and
 * a count of entries. Each entry then holds its ship GUID, growth stock, population count and the
 * populations, which TransitingPopulation writes itself.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderDeliverPopulation : Order
{
	public OrderDeliverPopulation(int empireIndex, GameEntityGUID fleetGUID, GameEntityGUID systemGUID) : base(empireIndex)
	{
		this.FleetGUID = fleetGUID;
		this.SystemGUID = systemGUID;
		// Starts as an empty array, so Pack writes a count of zero when no entries have been
		// assigned.
		this.DeliveryInfos = new OrderDeliverPopulation.DeliveryInfo[0];
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderDeliverPopulation.AuthenticationPath;
		}
	}

	[Flow(Order.Control.CatastrophicSession)]
	public GameEntityGUID FleetGUID { get; private set; }

	[Flow(Order.Control.CatastrophicSession)]
	public GameEntityGUID SystemGUID { get; private set; }

	[Flow(Order.Control.Information | Order.Control.CatastrophicSession)]
	public OrderDeliverPopulation.DeliveryInfo[] DeliveryInfos { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.FleetGUID);
		writer.Write((ulong)this.SystemGUID);
		writer.Write(this.DeliveryInfos.Length);
		for (int i = 0; i < this.DeliveryInfos.Length; i++)
		{
			this.DeliveryInfos[i].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGUID = reader.ReadUInt64();
		this.SystemGUID = reader.ReadUInt64();
		int deliveryCount = reader.ReadInt32();
		// Entries are collected in a list and then turned into an array, so the result has exactly
		// deliveryCount entries, or none when deliveryCount is 0.
		List<OrderDeliverPopulation.DeliveryInfo> deliveryInfos = new List<OrderDeliverPopulation.DeliveryInfo>();
		for (int i = 0; i < deliveryCount; i++)
		{
			OrderDeliverPopulation.DeliveryInfo deliveryInfo = new OrderDeliverPopulation.DeliveryInfo();
			deliveryInfo.Unpack(reader);
			deliveryInfos.Add(deliveryInfo);
		}
		this.DeliveryInfos = deliveryInfos.ToArray();
	}

	public static Cyrotor.StaticString AuthenticationPath = new Cyrotor.StaticString("DeparmentOfTheInterior/OrderDeliverPopulation");

	/// <summary>
	/// Holds one ship's part of a delivery. The default constructor leaves Populations unset until
	/// a caller or Unpack fills it in.
	/// </summary>
	public class DeliveryInfo
	{
		public DeliveryInfo()
		{
		}

		public GameEntityGUID ShipGUID { get; set; }

		public float GrowthStock { get; set; }

		/// <summary>
		/// Pack reads the array's Length, so this must be assigned before an entry is packed.
		/// Unpack always sets it, to an empty array when the count read is 0.
		/// </summary>
		public TransitingPopulation[] Populations { get; set; }

		public void Pack(BinaryWriter writer)
		{
			writer.Write((ulong)this.ShipGUID);
			writer.Write(this.GrowthStock);
			writer.Write(this.Populations.Length);
			for (int i = 0; i < this.Populations.Length; i++)
			{
				this.Populations[i].Pack(writer);
			}
		}

		/// <summary>
		/// Reads the fields in the order Pack wrote them, and each population reads its own bytes
		/// through TransitingPopulation.Unpack.
		/// </summary>
		public void Unpack(BinaryReader reader)
		{
			this.ShipGUID = reader.ReadUInt64();
			this.GrowthStock = reader.ReadSingle();
			int populationCount = reader.ReadInt32();
			List<TransitingPopulation> populations = new List<TransitingPopulation>();
			for (int i = 0; i < populationCount; i++)
			{
				TransitingPopulation population = new TransitingPopulation();
				population.Unpack(reader);
				populations.Add(population);
			}
			this.Populations = populations.ToArray();
		}
	}
}
