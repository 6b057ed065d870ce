/*
 * Records that an empire is planning an encounter at a node, keyed by the node's GUID. The empire
 * index is this order's own property rather than an argument to a base constructor. Pack and
 * Unpack carry the GUID and then the index, after the base order data.
 */
namespace Base.Simulation.Game.Orders.GameClient
{
	using System.IO;
	using Cyrotor;

	public class OrderSetEmpirePlanningEncounter : Cyrotor.Unity.Game.Orders.Order
	{
		public static StaticString AuthenticationPath = "GameClient/OrderSetEmpirePlanningEncounter";

		public OrderSetEmpirePlanningEncounter(GameEntityGUID nodeGUID, int empireIndex)
		{
			this.NodeGUID = nodeGUID;
			this.EmpireIndex = empireIndex;
		}

		[Order.Flow(Order.Control.Server)]
		public GameEntityGUID NodeGUID { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public int EmpireIndex { get; private set; }

		#region Overrides
		public override StaticString Path
		{
			get
			{
				return OrderSetEmpirePlanningEncounter.AuthenticationPath;
			}
		}
		#endregion

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.NodeGUID);
			writer.Write(this.EmpireIndex);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.NodeGUID = (GameEntityGUID)reader.ReadUInt64();
			this.EmpireIndex = reader.ReadInt32();
		}
		#endregion
	}
}
