/*
 * Describes a change to a minor empire's ownership type and relation state on behalf of an empire.
 * The constructor only stores its arguments. Pack writes them after the base order data, Unpack
 * reads them back in the same order, and ToString gives a readable dump for debugging.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfForeignAffairs
{
	using System;
	using System.IO;
	using Cyrotor;

	public class OrderSetMinorOwnership : Order
	{
		public static StaticString AuthenticationPath = "DepartmentOfForeignAffairs/OrderSetMinorOwnership";

		public OrderSetMinorOwnership(int empireIndex, int minorEmpireIndex, MinorEmpireOwnershipType ownershipType, StaticString relationState)
			: base(empireIndex)
		{
			this.MinorEmpireIndex = minorEmpireIndex;
			this.OwnershipType = ownershipType;
			this.RelationState = relationState;
		}

		[Order.Flow(Order.Control.Gateway)]
		public int MinorEmpireIndex { get; private set; }

		[Order.Flow(Order.Control.Gateway)]
		public MinorEmpireOwnershipType OwnershipType { get; private set; }

		[Order.Flow(Order.Control.Gateway)]
		public StaticString RelationState { get; private set; }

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
			// The enum travels as its Int32 value, so renumbering MinorEmpireOwnershipType members
			// changes what previously packed orders decode to.
			writer.Write((Int32)this.OwnershipType);
			writer.Write(this.RelationState);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.MinorEmpireIndex = reader.ReadInt32();
			this.OwnershipType = (MinorEmpireOwnershipType)reader.ReadInt32();
			// Read as a plain string and stored as a StaticString. It must stay last so the layout
			// matches Pack.
			this.RelationState = reader.ReadString();
		}
		#endregion

		#region Debugging Methods
		public override string ToString()
		{
			return string.Format("{0}, MinorEmpire: {1}, OwnershipType: {2}, RelationState: {3}", base.ToString(), MinorEmpireIndex, OwnershipType, RelationState);
		}
		#endregion
	}
}
