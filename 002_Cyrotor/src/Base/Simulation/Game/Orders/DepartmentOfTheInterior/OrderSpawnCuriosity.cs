/*
 * Asks for a curiosity of a named definition to be spawned through a curiosity controller, keyed
 * by the controller's GUID, with an optional array of authorized empire indices. The second
 * constructor also sets a curiosity GUID, which otherwise keeps its default. Pack writes the
 * controller GUID, the curiosity GUID, the definition name and a count-prefixed array, and Unpack
 * reads them in that order.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfTheInterior
{
	using System.IO;
	using Cyrotor;

	public class OrderSpawnCuriosity : Order
	{
		public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSpawnCuriosity";
		public OrderSpawnCuriosity(int empireIndex, ICuriosityController curiosityController, StaticString curiosityDefinitionName, int[] authorizedEmpires = null)
			: base(empireIndex)
		{
			// Only the controller's GUID is kept, and the controller must be non-null for this
			// read to succeed.
			this.ControllerGUID = curiosityController.GUID;
			this.CuriosityDefinitionName = curiosityDefinitionName;
			this.AuthorizedEmpires = authorizedEmpires;
		}

		public OrderSpawnCuriosity(int empireIndex, ICuriosityController curiosityController, StaticString curiosityDefinitionName, GameEntityGUID curiosityGUID, int[] authorizedEmpires = null)
			: this(empireIndex, curiosityController, curiosityDefinitionName, authorizedEmpires)
		{
			this.CuriosityGUID = curiosityGUID;
		}

		[Order.Flow(Order.Control.Server)]
		public StaticString CuriosityDefinitionName { get; set; }

		[Order.Flow(Order.Control.Server)]
		public GameEntityGUID ControllerGUID { get; set; }

		[Order.Flow(Order.Control.Server)]
		public int[] AuthorizedEmpires { get; set; }

		[Order.Flow(Order.Control.ServerOpponentOnly)]
		public GameEntityGUID CuriosityGUID { get; set; }

		public override StaticString Path
		{
			get
			{
				return AuthenticationPath;
			}
		}

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.ControllerGUID);
			writer.Write(this.CuriosityGUID);
			writer.Write(this.CuriosityDefinitionName);
			// A null array is written as a count of 0, the same bytes an empty array produces.
			if (this.AuthorizedEmpires != null)
			{
				writer.Write(this.AuthorizedEmpires.Length);
				for (int i = 0; i < this.AuthorizedEmpires.Length; i++)
				{
					writer.Write(this.AuthorizedEmpires[i]);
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
			this.ControllerGUID = (GameEntityGUID)reader.ReadUInt64();
			this.CuriosityGUID = (GameEntityGUID)reader.ReadUInt64();
			this.CuriosityDefinitionName = (StaticString)reader.ReadString();
			// A count of zero or below reads nothing more and leaves AuthorizedEmpires as it was,
			// so null and empty arrays look the same after a round trip.
			int empireCount = reader.ReadInt32();
			if (empireCount > 0)
			{
				Stream stream = reader.BaseStream;
				// Each entry takes 4 bytes, so with 12 bytes left at most 3 entries pass this
				// check before the array is allocated.
				if (stream.CanSeek && empireCount > (stream.Length - stream.Position) / sizeof(int))
				{
					throw new EndOfStreamException();
				}
				this.AuthorizedEmpires = new int[empireCount];
				for (int i = 0; i < empireCount; i++)
				{
					this.AuthorizedEmpires[i] = reader.ReadInt32();
				}
			}
		}
		#endregion
	}
}
