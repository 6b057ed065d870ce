/*
 * Requests an automated ship that moves population or growth stock toward a destination star
 * system, with a cost type naming how it is paid for. Three public constructors cover a list of
 * transiting populations, a growth stock with an empty population list, and a free ship starting
 * at a node position with one population. Each of them goes through the private constructor that
 * stores the cost type and both system GUIDs. Ship, fleet and design values are assigned later
 * through public setters. Pack and Unpack move every field in one fixed order.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfLabour
{
	using System;
	using System.IO;
	using Cyrotor;
	using UnityEngine;

	public class OrderSendAutomatedShip : Order
	{

		public static StaticString AuthenticationPath = "DeparmentOfLabour/OrderSendAutomatedShip";

		/// <summary>
		/// Packed as its Int32 value, so member order is part of the stream format.
		/// </summary>
		public enum AutomatedShipCostType
		{
			SystemPopulation,
			SystemGrowth,
			SystemMigrationGrowthAndPopulation,
			SystemOutpostMigrationGrowth,
			SpaceportPopulation,
			Free
		}

		public OrderSendAutomatedShip(int empireIndex, GameEntityGUID originSystemGUID, GameEntityGUID destinationSystemGUID, TransitingPopulation[] transitingPopulation, AutomatedShipCostType paymentType)
			: this(empireIndex, originSystemGUID, destinationSystemGUID, paymentType)
		{
			this.TransitingPopulation = transitingPopulation;
		}

		public OrderSendAutomatedShip(int empireIndex, GameEntityGUID originSystemGUID, GameEntityGUID destinationSystemGUID, float growthStock, AutomatedShipCostType paymentType)
			: this(empireIndex, originSystemGUID, destinationSystemGUID, paymentType)
		{
			this.GrowthStock = growthStock;
			// Set to an empty array rather than null, because Pack reads its Length.
			this.TransitingPopulation = new TransitingPopulation[0];
		}

		/// <summary>
		/// Starts from a node position instead of a system: the origin GUID is GameEntityGUID.Zero
		/// and the cost type is always Free.
		/// </summary>
		public OrderSendAutomatedShip(int empireIndex, NodePosition originNodePosition, GameEntityGUID destinationSystemGUID, TransitingPopulation transitingPopulation)
			: this(empireIndex, GameEntityGUID.Zero, destinationSystemGUID, AutomatedShipCostType.Free)
		{
			this.OriginNodePosition = originNodePosition;
			this.TransitingPopulation = new TransitingPopulation[] { transitingPopulation };
		}

		private OrderSendAutomatedShip(int empireIndex, GameEntityGUID originSystemGUID, GameEntityGUID destinationSystemGUID, AutomatedShipCostType paymentType)
			: base(empireIndex)
		{
			this.CostType = paymentType;
			this.OriginSystemGUID = originSystemGUID;
			this.DestinationSystemGUID = destinationSystemGUID;
		}

		[Order.Flow(Order.Control.Server)]
		public AutomatedShipCostType CostType { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public GameEntityGUID DestinationSystemGUID { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public GameEntityGUID OriginSystemGUID { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public NodePosition OriginNodePosition { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public float GrowthStock { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public TransitingPopulation[] TransitingPopulation { get; private set; }

		/// <summary>
		/// These four values are not taken by any constructor and carry a different flow control
		/// from the fields above. They are packed whether or not they were assigned.
		/// </summary>
		[Order.Flow(Order.Control.ServerOnly)]
		public GameEntityGUID ShipGUID { get; set; }

		[Order.Flow(Order.Control.ServerOnly)]
		public GameEntityGUID FleetGUID { get; set; }

		[Order.Flow(Order.Control.ServerOnly)]
		public GameEntityGUID ShipDesignGUID { get; set; }

		[Order.Flow(Order.Control.ServerOnly)]
		public uint ShipDesignModel { get; set; }

		#region Overrides
		public override StaticString Path
		{
			get
			{
				return OrderSendAutomatedShip.AuthenticationPath;
			}
		}
		#endregion

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write((Int32)this.CostType);
			writer.Write(this.OriginSystemGUID);
			writer.Write(this.DestinationSystemGUID);
			// The node position is always written, so the stream layout does not depend on which
			// constructor built the order.
			NodePosition.Serialize(writer, this.OriginNodePosition);
			writer.Write(this.GrowthStock);
			writer.Write(this.TransitingPopulation.Length);
			for (Int32 i = 0; i < this.TransitingPopulation.Length; i++)
			{
				this.TransitingPopulation[i].Pack(writer);
			}
			writer.Write(this.ShipGUID);
			writer.Write(this.FleetGUID);
			writer.Write(this.ShipDesignGUID);
			writer.Write(this.ShipDesignModel);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.CostType = (AutomatedShipCostType)reader.ReadInt32();
			this.OriginSystemGUID = reader.ReadUInt64();
			this.DestinationSystemGUID = reader.ReadUInt64();
			this.OriginNodePosition = NodePosition.Deserialize(reader);
			this.GrowthStock = reader.ReadSingle();
			// A minimum element size of 1 only rejects counts larger than the remaining bytes. The
			// real size of each entry is whatever TransitingPopulation.Unpack consumes.
			Int32 count = OrderSendAutomatedShip.ReadCount(reader, 1);
			this.TransitingPopulation = new TransitingPopulation[count];
			for (Int32 i = 0; i < count; i++)
			{
				this.TransitingPopulation[i] = new TransitingPopulation();
				this.TransitingPopulation[i].Unpack(reader);
			}
			this.ShipGUID = reader.ReadUInt64();
			this.FleetGUID = reader.ReadUInt64();
			this.ShipDesignGUID = reader.ReadUInt64();
			this.ShipDesignModel = reader.ReadUInt32();
		}

		/// <summary>
		/// Reads an Int32 element count and, before anything is allocated, rejects a negative count
		/// or, on a seekable stream, a count above the remaining bytes divided by minElementSize.
		/// For example, with 40 bytes left and a size of 8 at most 5 are allowed, so a count of 6
		/// throws EndOfStreamException. Non-seekable streams skip the length check.
		/// </summary>
		private static Int32 ReadCount(BinaryReader reader, Int32 minElementSize)
		{
			Int32 count = reader.ReadInt32();
			if (count < 0)
			{
				throw new InvalidDataException("Negative element count.");
			}
			Stream stream = reader.BaseStream;
			if (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize)
			{
				throw new EndOfStreamException();
			}
			return count;
		}
		#endregion
	}
}
