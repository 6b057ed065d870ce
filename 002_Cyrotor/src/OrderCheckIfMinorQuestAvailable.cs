using System.IO;
using Cyrotor;

/// <summary>
/// A major empire asks whether the minor empire has a quest for it. The server's preprocessor
/// answers in QuestAvailable, which travels back to the client with the processed order.
/// </summary>
public class OrderCheckIfMinorQuestAvailable : Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderCheckIfMinorQuestAvailable";

	public override StaticString Path => OrderCheckIfMinorQuestAvailable.AuthenticationPath;

	[Flow(Control.Input)]
	public int MinorEmpireIndex { get; set; }

	[Flow(Control.SetByServerPreprocessor)]
	public bool QuestAvailable { get; set; }

	public OrderCheckIfMinorQuestAvailable(int empireIndex, int minorEmpireIndex)
		: base(empireIndex)
	{
		MinorEmpireIndex = minorEmpireIndex;
	}

	/// <summary>
	/// The minor empire's index, then the answer; Unpack reads them back in the same order.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(MinorEmpireIndex);
		writer.Write(QuestAvailable);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		MinorEmpireIndex = reader.ReadInt32();
		QuestAvailable = reader.ReadBoolean();
	}
}
