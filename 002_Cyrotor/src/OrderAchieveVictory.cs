/*
 * An order that pairs empire indexes with victory types. It is built either from two parallel
 * arrays or from a single index and type. Pack writes the base fields, then a length-prefixed
 * block of Int32 indexes, then a length-prefixed block of strings. Unpack reads the same layout
 * back and checks each count through ReadCount before allocating.
 */
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderAchieveVictory : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderAchieveVictory";

	public OrderAchieveVictory(int[] empireIndexes, StaticString[] victoryTypes)
	{
		this.EmpireIndexes = empireIndexes;
		this.VictoryTypes = victoryTypes;
	}

	public OrderAchieveVictory(int empireIndex, StaticString victoryType)
	{
		this.EmpireIndexes = new int[] { empireIndex };
		this.VictoryTypes = new StaticString[] { victoryType };
	}

	public override StaticString Path
	{
		get
		{
			return OrderAchieveVictory.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public int[] EmpireIndexes { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public StaticString[] VictoryTypes { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndexes.Length);
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			writer.Write(this.EmpireIndexes[i]);
		}
		writer.Write(this.VictoryTypes.Length);
		for (int j = 0; j < this.VictoryTypes.Length; j++)
		{
			writer.Write(this.VictoryTypes[j]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Each index takes four bytes, so a count of 10 needs at least 40 bytes left in a seekable
		// stream.
		int count = OrderAchieveVictory.ReadCount(reader, 4);
		this.EmpireIndexes = new int[count];
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			this.EmpireIndexes[i] = reader.ReadInt32();
		}
		// One byte is the smallest a length-prefixed string can take, so this check only rejects
		// counts that could not possibly fit.
		count = OrderAchieveVictory.ReadCount(reader, 1);
		this.VictoryTypes = new StaticString[count];
		for (int j = 0; j < this.VictoryTypes.Length; j++)
		{
			this.VictoryTypes[j] = reader.ReadString();
		}
	}

	/// <summary>
	/// Rejects negative counts and, on seekable streams, counts claiming more bytes than remain.
	/// The product is computed as long, so a count near int.MaxValue cannot overflow.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		Stream baseStream = reader.BaseStream;
		if (count < 0 || (baseStream.CanSeek && (long)count * elementSize > baseStream.Length - baseStream.Position))
		{
			throw new InvalidDataException();
		}
		return count;
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(base.ToString());
		// Entries are paired by position, so VictoryTypes needs at least as many entries as
		// EmpireIndexes or the indexing throws.
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			stringBuilder.Append(", EmpireIndex: ");
			stringBuilder.Append(this.EmpireIndexes[i].ToString());
			stringBuilder.Append(", VictoryType: ");
			stringBuilder.Append(this.VictoryTypes[i].ToString());
		}
		return stringBuilder.ToString();
	}
}
