/*
 * Marks a game node as discovered or not for an empire, keyed by the node's GUID. The constructor
 * rejects a null node before taking its GUID. Pack and Unpack move the GUID and then the flag,
 * after the base order data.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfTheInterior
{
	using System;
	using System.IO;
	using Cyrotor;

	public class OrderSetGameNodeDiscoveryStatus : Order
	{
		public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSetGameNodeDiscoveryStatus";

		public OrderSetGameNodeDiscoveryStatus(int empireIndex, GameNode node, bool discovered)
			: base(empireIndex)
		{
			// Without this check, node.GUID would throw NullReferenceException instead of an error
			// that names the argument.
			if (node == null)
				throw new ArgumentNullException("node");
			this.NodeGUID = node.GUID;
			this.Discovered = discovered;
		}

		[Order.Flow(Order.Control.Server)]
		public GameEntityGUID NodeGUID { get; set; }

		[Order.Flow(Order.Control.Server)]
		public bool Discovered { get; private set; }

		#region Overrides
		public override StaticString Path
		{
			get
			{
				return OrderSetGameNodeDiscoveryStatus.AuthenticationPath;
			}
		}
		#endregion

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.NodeGUID);
			writer.Write(this.Discovered);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.NodeGUID = (GameEntityGUID)reader.ReadUInt64();
			this.Discovered = reader.ReadBoolean();
		}
		#endregion

		#region Debugging Methods
		public override string ToString()
		{
			// The value printed after the SetGameNodeDiscoveryStatus label is the Discovered flag.
			return string.Format("{0}, SetGameNodeDiscoveryStatus: {1}, NodeGUID: {2}", base.ToString(), this.Discovered, this.NodeGUID);
		}
		#endregion
	}
}
