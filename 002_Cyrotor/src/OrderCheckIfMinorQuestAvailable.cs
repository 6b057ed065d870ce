using System.IO;
using Cyrotor;

/// <summary>
/// A major empire asks whether the minor empire has a quest for it. The server's preprocessor
/// answers in QuestAvailable, which travels back to the client with the processed order. The server
/// preprocesses it (GameServer), not the empire, so it derives from the library Order, with its own
/// EmpireIndex.
/// </summary>
public class OrderCheckIfMinorQuestAvailable : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderCheckIfMinorQuestAvailable";

	public override StaticString Path => OrderCheckIfMinorQuestAvailable.AuthenticationPath;

	[Flow(Control.Input)]
	public int EmpireIndex { get; private set; }

	[Flow(Control.Input)]
	public int MinorEmpireIndex { get; set; }

	[Flow(Control.SetByServerPreprocessor)]
	public bool QuestAvailable { get; set; }

	public OrderCheckIfMinorQuestAvailable(int empireIndex, int minorEmpireIndex)
	{
		EmpireIndex = empireIndex;
		MinorEmpireIndex = minorEmpireIndex;
	}

	/// <summary>
	/// The empire's index, the minor empire's, then the answer; Unpack reads them back in the same order.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndex);
		writer.Write(MinorEmpireIndex);
		writer.Write(QuestAvailable);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EmpireIndex = reader.ReadInt32();
		MinorEmpireIndex = reader.ReadInt32();
		QuestAvailable = reader.ReadBoolean();
	}
}
