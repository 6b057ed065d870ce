/*
 * Sets an empire's marketplace tax rate. The empire index and rate come from the constructor,
 * while Cost has a public setter and a different flow control. Pack and Unpack move the index, the
 * rate and the cost, in that order.
 */
namespace Base.Simulation.Game.Orders.GameClient
{
	using System.IO;
	using Cyrotor;

	public class OrderSetMarketplaceTaxRate : Cyrotor.Unity.Game.Orders.Order
	{
		public OrderSetMarketplaceTaxRate(int empireIndex, float taxRate)
		{
			this.EmpireIndex = empireIndex;
			this.TaxRate = taxRate;
		}

		[Flow(Control.Server)]
		public int EmpireIndex { get; protected set; }

		[Flow(Control.Server)]
		public float TaxRate { get; protected set; }

		/// <summary>
		/// The constructor does not set this, so it is packed as 0 unless assigned first.
		/// </summary>
		[Flow(Control.ServerOnly)]
		public float Cost { get; set; }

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
			writer.Write(this.TaxRate);
			writer.Write(this.Cost);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.EmpireIndex = reader.ReadInt32();
			this.TaxRate = reader.ReadSingle();
			this.Cost = reader.ReadSingle();
		}

		#endregion
		
		public static StaticString AuthenticationPath = "GameClient/OrderSetMarketplaceTaxRate";
	}
}
