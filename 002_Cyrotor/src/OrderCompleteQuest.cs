using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

/// <summary>
/// Ends a quest instance on every client: each quest of QuestGUIDs takes the state at the same
/// index of QuestStates, and the effects (and the markers, with RemoveMarkers) of the instance are
/// removed. The server stamps Turn with the turn of completion.
/// </summary>
public class OrderCompleteQuest : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderCompleteQuest";

    public OrderCompleteQuest(ulong questInstanceID, GameEntityGUID[] questGUIDs, QuestState[] questStates, bool removeMarkers)
    {
        this.QuestInstanceID = questInstanceID;
        this.QuestGUIDs = questGUIDs;
        this.QuestStates = questStates;
        this.RemoveMarkers = removeMarkers;
    }

    public OrderCompleteQuest(ulong questInstanceID, Quest[] quests, QuestState[] questStates, bool removeMarkers)
        : this(questInstanceID, new GameEntityGUID[quests.Length], questStates, removeMarkers)
    {
        for (int i = 0; i < quests.Length; i++)
        {
            this.QuestGUIDs[i] = quests[i].GUID;
        }
    }

    public override StaticString Path
    {
        get { return OrderCompleteQuest.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory)]
    public ulong QuestInstanceID { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public GameEntityGUID[] QuestGUIDs { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public QuestState[] QuestStates { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public bool RemoveMarkers { get; set; }

    public int Turn { get; set; }

    /// <summary>
    /// Quest ID, the GUIDs, the states (as many), the marker flag, then the turn; Unpack reads them
    /// back in the same order.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.QuestInstanceID);
        writer.Write(this.QuestGUIDs.Length);
        for (int i = 0; i < this.QuestGUIDs.Length; i++)
        {
            writer.Write((ulong)this.QuestGUIDs[i]);
            writer.Write((int)this.QuestStates[i]);
        }
        writer.Write(this.RemoveMarkers);
        writer.Write(this.Turn);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.QuestInstanceID = reader.ReadUInt64();
        int count = reader.ReadInt32();
        this.QuestGUIDs = new GameEntityGUID[count];
        this.QuestStates = new QuestState[count];
        for (int i = 0; i < count; i++)
        {
            this.QuestGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
            this.QuestStates[i] = (QuestState)reader.ReadInt32();
        }
        this.RemoveMarkers = reader.ReadBoolean();
        this.Turn = reader.ReadInt32();
    }
}
