/*
 * Sets a planet's depletion stock, given as the planet's GUID and a float. Both values are fixed
 * at construction. Pack writes them after the base order data, and Unpack reads them back as an
 * unsigned 64-bit value and a single in the same order.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfTheInterior
{
	using System.IO;
	using Cyrotor;

	public class OrderSetPlanetDepletion : Order
	{
		public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSetPlanetDepletion";

		public OrderSetPlanetDepletion(int empireIndex, GameEntityGUID planetGUID, float stock)
			: base(empireIndex)
		{
			this.PlanetGUID = planetGUID;
			this.Stock = stock;
		}

		[Order.Flow(Order.Control.Server)]
		public GameEntityGUID PlanetGUID { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public float Stock { get; private set; }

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
			writer.Write(this.PlanetGUID);
			writer.Write(this.Stock);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.PlanetGUID = reader.ReadUInt64();
			this.Stock = reader.ReadSingle();
		}
		#endregion
	}
}
