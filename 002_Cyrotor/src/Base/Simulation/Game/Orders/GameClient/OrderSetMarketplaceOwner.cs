/*
 * Names the empire that owns the marketplace, carrying only that empire index, which Pack and
 * Unpack move as one Int32 after the base order data.
 */
namespace Base.Simulation.Game.Orders.GameClient
{
	using System.IO;
	using Cyrotor;

	public class OrderSetMarketplaceOwner : Cyrotor.Unity.Game.Orders.Order
	{
		public OrderSetMarketplaceOwner(int empireIndex)
		{
			this.EmpireIndex = empireIndex;
		}

		[Flow(Control.Server)]
		public int EmpireIndex { get; protected set; }

		#region Overrides

		public override StaticString Path
		{
			get { return AuthenticationPath; }
		}

		#endregion

		#region Serialization

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.EmpireIndex);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.EmpireIndex = reader.ReadInt32();
		}

		#endregion

		/// <summary>
		/// Declared last, yet Path can use it, because static initializers run before the field is
		/// first read.
		/// </summary>
		public static StaticString AuthenticationPath = "GameClient/OrderSetMarketplaceOwner";
	}
}
