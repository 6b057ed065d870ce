/*
 * Makes a set of target entities visible or invisible for a list of empires. The constructor
 * stores both arrays and the flag. Pack writes the empire count and indices, the flag, then the
 * target count and GUIDs. Unpack reads the same layout and checks each count with ReadCount before
 * allocating.
 */
namespace Base.Simulation.Game.Orders.GameServer
{
	using System.IO;
	using Cyrotor;

	public class OrderSetInvisibility : Cyrotor.Unity.Game.Orders.Order
	{

		public static StaticString AuthenticationPath = "GameServer/OrderSetInvisibility";

		public OrderSetInvisibility(int[] empireIndexes, bool invisible, GameEntityGUID[] targets)
		{
			this.EmpireIndexes = empireIndexes;
			this.Targets = targets;
			this.Invisible = invisible;
		}

		[Order.Flow(Order.Control.Gateway)]
		public int[] EmpireIndexes { get; private set; }

		[Order.Flow(Order.Control.Gateway)]
		public GameEntityGUID[] Targets { get; private set; }

		[Order.Flow(Order.Control.Gateway)]
		public bool Invisible { get; private set; }

		#region Overrides
		public override StaticString Path
		{
			get
			{
				return OrderSetInvisibility.AuthenticationPath;
			}
		}
		#endregion

		#region Serialization Methods
		/// <summary>
		/// Both arrays must be non-null here, since their Length is read without a check.
		/// </summary>
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.EmpireIndexes.Length);
			for (int i = 0; i < this.EmpireIndexes.Length; i++)
			{
				writer.Write(this.EmpireIndexes[i]);
			}
			writer.Write(this.Invisible);
			writer.Write(this.Targets.Length);
			for (int i = 0; i < this.Targets.Length; i++)
			{
				writer.Write(this.Targets[i]);
			}
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			int count = OrderSetInvisibility.ReadCount(reader, sizeof(int));
			this.EmpireIndexes = new int[count];
			for (int i = 0; i < this.EmpireIndexes.Length; i++)
			{
				this.EmpireIndexes[i] = reader.ReadInt32();
			}
			this.Invisible = reader.ReadBoolean();
			// Targets are 8-byte GUIDs, so the size check uses sizeof(ulong). With 20 bytes left,
			// at most 2 targets pass.
			count = OrderSetInvisibility.ReadCount(reader, sizeof(ulong));
			this.Targets = new GameEntityGUID[count];
			for (int i = 0; i < this.Targets.Length; i++)
			{
				this.Targets[i] = (GameEntityGUID)reader.ReadUInt64();
			}
		}

		/// <summary>
		/// Rejects a negative count with InvalidDataException. On a seekable stream it also
		/// rejects, with EndOfStreamException, any count above the remaining bytes divided by
		/// elementSize, so a bad count cannot cause a huge allocation.
		/// </summary>
		private static int ReadCount(BinaryReader reader, int elementSize)
		{
			int count = reader.ReadInt32();
			if (count < 0)
			{
				throw new InvalidDataException("Negative element count.");
			}
			Stream stream = reader.BaseStream;
			if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
			{
				throw new EndOfStreamException();
			}
			return count;
		}
		#endregion
	}
}
