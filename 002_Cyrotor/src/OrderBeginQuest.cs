/*
 * Announces the start of a quest to a set of empires. It carries quest GUIDs, the definition and
 * GUI element names, an instance id, a context GUID, a turn and a list of quest instructions of
 * varying concrete types. Pack writes the fields in a fixed sequence, and writes each instruction
 * as its type's full name followed by its own packed data. Unpack reads the same sequence and
 * recreates each instruction from that name before letting it read its data. Turn comes last on
 * both sides.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBeginQuest : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderBeginQuest";

	/// <summary>
	/// No empire index is passed on, so the parameterless base constructor runs.
	/// </summary>
	public OrderBeginQuest(int[] empireIndexes, GameEntityGUID[] questGUIDs, StaticString questDefinitionName, StaticString guiElementName, UInt64 questInstanceID, System.Collections.Generic.IEnumerable<QuestInstruction> questInstructions, GameEntityGUID contextGUID, int turn)
	{
		EmpireIndexes = empireIndexes;
		QuestGUIDs = questGUIDs;
		this.QuestDefinition = questDefinitionName;
		GuiElementName = guiElementName;
		QuestInstanceID = questInstanceID;
		// ToArray copies the sequence once, so later changes to the caller's source do not reach
		// the order. A null questInstructions argument throws here.
		QuestInstructions = questInstructions.ToArray();
		ContextGUID = contextGUID;
		Turn = turn;
	}

	[Flow(Control.Default)]
	public int[] EmpireIndexes { get; private set; }

	[Flow(Control.Default)]
	public QuestInstruction[] QuestInstructions { get; set; }

	public override StaticString Path { get { return OrderBeginQuest.AuthenticationPath; } }

	[Flow(Control.Default)]
	public int Turn { get; set; }

	[Flow(Control.Default)]
	public StaticString QuestDefinition { get; set; }

	[Flow(Control.Default)]
	public StaticString GuiElementName { get; set; }

	[Flow(Control.Default)]
	public GameEntityGUID[] QuestGUIDs { get; set; }

	[Flow(Control.Default)]
	public UInt64 QuestInstanceID { get; set; }

	[Flow(Control.Default)]
	public GameEntityGUID ContextGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndexes.Length);
		for (int i = 0; i < EmpireIndexes.Length; i++)
		{
			writer.Write(EmpireIndexes[i]);
		}

		writer.Write(QuestGUIDs.Length);
		for (int i = 0; i < QuestGUIDs.Length; i++)
		{
			writer.Write((ulong)QuestGUIDs[i]);
		}

		writer.Write((string)this.QuestDefinition);
		writer.Write((string) GuiElementName);
		writer.Write(QuestInstanceID);
		writer.Write((ulong)ContextGUID);

		// A null instruction array is written as a zero count, so after a round trip it is an
		// empty array.
		if (QuestInstructions != null)
		{
			writer.Write(QuestInstructions.Length);
			for (int i = 0; i < QuestInstructions.Length; i++)
			{
				// The full type name is written so Unpack can find the concrete subclass. It
				// includes the namespace but not the assembly name.
				writer.Write(QuestInstructions[i].GetType().FullName);
				QuestInstructions[i].Pack(writer);
			}
		}
		else
		{
			writer.Write(0);
		}

		writer.Write(Turn);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int countEmpireIndexes = reader.ReadInt32();
		EmpireIndexes = new int[countEmpireIndexes];
		for (int i = 0; i < EmpireIndexes.Length; i++)
		{
			EmpireIndexes[i] = reader.ReadInt32();
		}
		
		int numOfQuestGUIDs = reader.ReadInt32();
		QuestGUIDs = new GameEntityGUID[numOfQuestGUIDs];
		for (int i = 0; i < QuestGUIDs.Length; i++)
		{
			QuestGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}

		this.QuestDefinition = reader.ReadString();
		GuiElementName = reader.ReadString();
		QuestInstanceID = reader.ReadUInt64();
		ContextGUID = (GameEntityGUID)reader.ReadUInt64();

		int numOfInstructions = reader.ReadInt32();
		System.Collections.Generic.List<QuestInstruction> instructions = new System.Collections.Generic.List<QuestInstruction>();
		for (int i = 0; i < numOfInstructions; i++)
		{
			string instructionName = reader.ReadString();
			try
			{
				// Type.GetType with a name that has no assembly part searches only the calling
				// assembly and the core library, so instruction types must be found that way.
				Type type = Type.GetType(instructionName);
				// The type must be a QuestInstruction before any instance is made.
				if (type != null && typeof(QuestInstruction).IsAssignableFrom(type))
				{
					// GetUninitializedObject creates the instance without running any constructor,
					// so each instruction's Unpack must restore every field it needs.
					QuestInstruction instruction = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type) as QuestInstruction;
					if (instruction != null)
					{
						instruction.Unpack(reader);
						instructions.Add(instruction);
					}
				}
			}
			catch (Exception ex)
			{
				Diagnostics.Log(ex.Message);
				// The message is logged and the exception rethrown with its stack trace kept, so a
				// failed read still aborts the whole Unpack.
				throw;
			}
		}
		QuestInstructions = instructions.ToArray();
		// Turn is read last, after all instruction data, which is where Pack writes it.
		Turn = reader.ReadInt32();
	}
}
