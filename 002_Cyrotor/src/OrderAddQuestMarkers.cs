/*
 * Describes quest markers to add for a set of empires: the quest instance, step and marker type
 * they belong to, the target entities they are bound to, the marker GUIDs they use, and whether
 * they reveal a location. The order sets no empire index of its own; the receiving empires travel
 * in EmpireIndexes instead. Pack and Unpack mirror each other field by field, and each array is
 * written as an Int32 length followed by its elements.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using UnityEngine;

public class OrderAddQuestMarkers : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderAddQuestMarkers";

    
    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Control.Server)]
    public int[] EmpireIndexes { get; set; }

    [Flow(Control.Server)]
    public ulong QuestInstanceID { get; set; }

    [Flow(Control.Server)]
    public GameEntityGUID[] BoundTargetGUIDs { get; set; }

    [Flow(Control.Server)]
    public GameEntityGUID[] MarkerGUIDs { get; set; }

    [Flow(Control.Server)]
    public StaticString StepName { get; set; }

    [Flow(Control.Server)]
    public StaticString MarkerType { get; set; }

    [Flow(Control.Server)]
    public bool RevealsLocation { get; set; }

    /// <summary>
    /// The quest instance id arrives as a GameEntityGUID but is stored in a ulong property, which
    /// relies on a conversion between the two types.
    /// </summary>
    public OrderAddQuestMarkers(int[] empireIndexes, GameEntityGUID questInstanceId, GameEntityGUID[] boundTargetGuids, GameEntityGUID[] markerGuids, StaticString stepName, StaticString markerType, bool revealsLocation)
    {
        this.EmpireIndexes = empireIndexes;
        this.QuestInstanceID = questInstanceId;
        this.BoundTargetGUIDs = boundTargetGuids;
        this.MarkerGUIDs = markerGuids;
        this.StepName = stepName;
        this.MarkerType = markerType;
        this.RevealsLocation = revealsLocation;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // The three length-prefixed arrays are written in a fixed order: empires, bound targets,
        // then markers. An empty array still writes its zero length, which keeps Unpack aligned.
        writer.Write(this.EmpireIndexes.Length);
        for (int i = 0; i < this.EmpireIndexes.Length; ++i)
        {
            writer.Write(this.EmpireIndexes[i]);
        }

        writer.Write(this.QuestInstanceID);

        writer.Write(this.BoundTargetGUIDs.Length);
        for (int i = 0; i < this.BoundTargetGUIDs.Length; ++i)
        {
            writer.Write(this.BoundTargetGUIDs[i]);
        }

        writer.Write(this.MarkerGUIDs.Length);
        for (int i = 0; i < this.MarkerGUIDs.Length; ++i)
        {
            writer.Write(this.MarkerGUIDs[i]);
        }

        writer.Write(this.StepName);
        writer.Write(this.MarkerType);
        writer.Write(this.RevealsLocation);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        // Each array is rebuilt from its length prefix. With 2 empires, 1 bound target and 3
        // markers, these sections take 12 + 8 (quest id) + 12 + 28 = 60 bytes before the strings.
        int length = reader.ReadInt32();
        this.EmpireIndexes = new int[length];
        for (int i = 0; i < this.EmpireIndexes.Length; ++i)
        {
            this.EmpireIndexes[i] = reader.ReadInt32();
        }

        this.QuestInstanceID = reader.ReadUInt64();

        length = reader.ReadInt32();
        this.BoundTargetGUIDs = new GameEntityGUID[length];
        for (int i = 0; i < this.BoundTargetGUIDs.Length; ++i)
        {
            this.BoundTargetGUIDs[i] = reader.ReadUInt64();
        }

        length = reader.ReadInt32();
        this.MarkerGUIDs = new GameEntityGUID[length];
        for (int i = 0; i < this.MarkerGUIDs.Length; ++i)
        {
            this.MarkerGUIDs[i] = reader.ReadUInt64();
        }

        this.StepName = reader.ReadString();
        this.MarkerType = reader.ReadString();
        this.RevealsLocation = reader.ReadBoolean();
    }
}
