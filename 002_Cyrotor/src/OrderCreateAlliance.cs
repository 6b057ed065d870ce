/*
 * Turns a set of empire indices into an alliance-creation order. GUID and AllianceGuiElementName
 * start unset and are packed with the indices, so values set on them later travel with the order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates an alliance of the given empires. The server gives it its GUID and the name of its gui
/// element, and merges the members' wars first.
/// </summary>
public class OrderCreateAlliance : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderCreateAlliance");

	/// <summary>
	/// params lets callers list the indices directly; for example, new OrderCreateAlliance(1, 3)
	/// gives EmpireIndices {1, 3}. The array is stored by reference, not copied, and the
	/// parameterless base constructor is used.
	/// </summary>
	public OrderCreateAlliance(params int[] empireIndices)
	{
		this.EmpireIndices = empireIndices;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateAlliance.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.CatastrophicSession)]
	public int[] EmpireIndices { get; private set; }

	public GameEntityGUID GUID { get; set; }

	public StaticString AllianceGuiElementName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The count is written first so that Unpack can size the array before reading the indices.
		writer.Write(this.EmpireIndices.Length);
		for (int i = 0; i < this.EmpireIndices.Length; i++)
		{
			writer.Write(this.EmpireIndices[i]);
		}
		writer.Write((ulong)this.GUID);
		// A null or empty name is written as an empty string, so Unpack always finds a string to
		// read.
		writer.Write(StaticString.IsNullOrEmpty(this.AllianceGuiElementName) ? string.Empty : this.AllianceGuiElementName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndices = new int[reader.ReadInt32()];
		for (int i = 0; i < this.EmpireIndices.Length; i++)
		{
			this.EmpireIndices[i] = reader.ReadInt32();
		}
		this.GUID = (GameEntityGUID)reader.ReadUInt64();
		this.AllianceGuiElementName = reader.ReadString();
	}

	public override string ToString()
	{
		// Shows the alliance GUID and the number of empires, not their indices.
		return string.Format("{0} #{1} ({2} empires)", base.ToString(), this.GUID, this.EmpireIndices.Length);
	}
}
