/*
 * Requests an anomaly of a named definition on an array of target entities. Pack writes the
 * definition name, a target count and each GUID. Unpack reads them back, checking the count inline
 * the same way the ReadCount helpers in other orders do.
 */
namespace Base.Simulation.Game.Orders.GameServer
{
	using System.IO;
	using Cyrotor;

	public class OrderSpawnAnomaly : Cyrotor.Unity.Game.Orders.Order
	{
		public static StaticString AuthenticationPath = "GameServer/OrderSpawnAnomaly";

		public OrderSpawnAnomaly(StaticString anomalyDefinitionName, GameEntityGUID[] targets)
		{
			this.Targets = targets;
			this.AnomalyDefinitionName = anomalyDefinitionName;
		}

		[Order.Flow(Order.Control.Gateway)]
		public StaticString AnomalyDefinitionName { get; private set; }

		[Order.Flow(Order.Control.Gateway)]
		public GameEntityGUID[] Targets { get; private set; }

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
			writer.Write(this.AnomalyDefinitionName);
			// Targets must be non-null, since its Length is read without a check.
			writer.Write(this.Targets.Length);
			for (int i = 0; i < this.Targets.Length; i++)
				writer.Write(this.Targets[i]);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.AnomalyDefinitionName = reader.ReadString();
			int count = reader.ReadInt32();
			// A negative count throws InvalidDataException. On a seekable stream a count above the
			// remaining bytes divided by 8 throws EndOfStreamException, so 30 bytes left allow at
			// most 3 targets.
			if (count < 0)
			{
				throw new InvalidDataException("Negative element count.");
			}
			Stream stream = reader.BaseStream;
			if (stream.CanSeek && count > (stream.Length - stream.Position) / sizeof(ulong))
			{
				throw new EndOfStreamException();
			}
			this.Targets = new GameEntityGUID[count];
			for (int i = 0; i < this.Targets.Length; i++)
				this.Targets[i] = (GameEntityGUID)reader.ReadUInt64();
		}
		#endregion
	}
}
