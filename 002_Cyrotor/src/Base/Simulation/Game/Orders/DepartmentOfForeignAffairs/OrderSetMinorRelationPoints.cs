/*
 * Sets the relation points an empire holds with one minor empire, chosen by index. Both values are
 * stored at construction and travel through Pack and Unpack as an Int32 followed by a float, after
 * the base order data.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfForeignAffairs
{
	using System.IO;
	using Cyrotor;

	public class OrderSetMinorRelationPoints : Order
	{
		public static StaticString AuthenticationPath = "DepartmentOfForeignAffairs/OrderSetMinorRelationPoints";

		public OrderSetMinorRelationPoints(int empireIndex, int minorEmpireIndex, float relationPoints)
			: base(empireIndex)
		{
			this.MinorEmpireIndex = minorEmpireIndex;
			this.RelationPoints = relationPoints;
		}

		[Order.Flow(Order.Control.Server)]
		public int MinorEmpireIndex { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public float RelationPoints { get; private set; }

		#region Overrides
		public override StaticString Path
		{
			get
			{
				return AuthenticationPath;
			}
		}
		#endregion

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.MinorEmpireIndex);
			writer.Write(this.RelationPoints);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			// Reads the index, then the points. Both take four bytes, so swapping the reads would
			// decode each value's bytes as the other type without any error.
			this.MinorEmpireIndex = reader.ReadInt32();
			this.RelationPoints = reader.ReadSingle();
		}
		#endregion

		#region Debugging Methods
		public override string ToString()
		{
			return string.Format("{0}, MinorEmpire: {1}, RelationPoints: {2}", base.ToString(), this.MinorEmpireIndex, this.RelationPoints);
		}
		#endregion
	}
}
