/*
 * Carries quest GUIDs and quest instructions to the game server as a packed order. Pack writes a
 * GUID count and the raw GUIDs. It then writes an instruction count and, for each instruction, its
 * type's full name followed by its own packed data. Unpack reads the same layout in the same order
 * and rebuilds each instruction from that name.
 */
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Cyrotor;

public class OrderUpdateQuests : Cyrotor.Unity.Game.Orders.Order
{
    public static new StaticString AuthenticationPath = "GameServer/OrderUpdateQuests";

    public OrderUpdateQuests(Quest[] quests, IEnumerable<QuestInstruction> questInstructions)
    {
        Game.AssertNotNull(quests);
        Game.AssertNotNull(questInstructions);

        // Only the GUIDs are kept, so the quest objects themselves are never serialized.
        this.QuestGUIDs = new GameEntityGUID[quests.Length];
        for (int i = 0; i < quests.Length; i++)
        {
            this.QuestGUIDs[i] = quests[i].GUID;
        }

        this.QuestInstructions = questInstructions.ToArray();
    }

    public override StaticString Path
    {
        get { return OrderUpdateQuests.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Required)]
    public GameEntityGUID[] QuestGUIDs { get; set; }

    [Order.Flow(Order.Control.Required)]
    public QuestInstruction[] QuestInstructions { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.QuestGUIDs.Length);
        for (int i = 0; i < this.QuestGUIDs.Length; i++)
        {
            writer.Write((ulong)this.QuestGUIDs[i]);
        }

        // A null instruction list is written as a count of zero, which Unpack reads back as an
        // empty array.
        if (this.QuestInstructions != null)
        {
            writer.Write(this.QuestInstructions.Length);
            for (int i = 0; i < this.QuestInstructions.Length; i++)
            {
                // The full type name lets Unpack find the concrete instruction class before it
                // reads that instruction's data.
                writer.Write(this.QuestInstructions[i].GetType().FullName);
                this.QuestInstructions[i].Pack(writer);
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

        int count = reader.ReadInt32();
        this.QuestGUIDs = new GameEntityGUID[count];
        for (int i = 0; i < this.QuestGUIDs.Length; i++)
        {
            this.QuestGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }

        int questInstructionsCount = reader.ReadInt32();
        List<QuestInstruction> questInstructions = new List<QuestInstruction>();
        for (int i = 0; i < questInstructionsCount; i++)
        {
            string fullName = reader.ReadString();
            try
            {
                // Only a name that resolves to a QuestInstruction subtype produces an instruction.
                Type instructionClass = Type.GetType(fullName);
                if (instructionClass != null && typeof(QuestInstruction).IsAssignableFrom(instructionClass))
                {
                    // GetUninitializedObject creates the instance without running any constructor,
                    // so every field has to come from the instruction's own Unpack.
                    QuestInstruction instruction = FormatterServices.GetUninitializedObject(instructionClass) as QuestInstruction;
                    if (instruction != null)
                    {
                        instruction.Unpack(reader);
                        questInstructions.Add(instruction);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and then rethrown, so the whole order fails to unpack.
                Diagnostics.Log(e.Message);
                throw;
            }
        }

        this.QuestInstructions = questInstructions.ToArray();
    }
}
