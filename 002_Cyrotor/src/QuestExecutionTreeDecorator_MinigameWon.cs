/*
 * Quest node that succeeds when an EventMinigameFinished reports a particular minigame won by a
 * particular team. SerializeElements reads both inputs from the quest data. Initialize rebinds
 * them to live quest variables by name. Execute then reads them on each event and returns Running
 * until the event's GUID matches the GUID input and the first team in the winning order has the
 * TeamName input's name, at which point it returns Success.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
public class QuestExecutionTreeDecorator_MinigameWon : QuestExecutionTreeDecorator<EventMinigameFinished>
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinigameGUID")]
    [DefaultValue(null)]
    public QuestInputArgument GUID
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TeamName")]
    [DefaultValue(null)]
    public QuestInputArgument TeamName
    {
        get;
        set;
    }
    public QuestExecutionTreeDecorator_MinigameWon()
    {
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        GUID = serializer.SerializeElement<QuestInputArgument>("GUID", GUID);
        TeamName = serializer.SerializeElement<QuestInputArgument>("TeamName", TeamName);
    }
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Rebinds the serialized variable name to the quest variable of that name; a variable that
        // does not resolve to a valid argument stops initialization with false.
        GUID = new QuestInputArgument(GUID.VarName, context.RetrieveQuestVariableByName(GUID.VarName));
        if (!GUID.IsValid)
        {
            return false;
        }
        TeamName = new QuestInputArgument(TeamName.VarName, context.RetrieveQuestVariableByName(TeamName.VarName));
        if (!TeamName.IsValid)
        {
            return false;
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMinigameFinished e)
    {
        ulong minigameGUID;
        // An unreadable GUID input is logged, but the node keeps Running instead of failing, so
        // the quest simply keeps waiting.
        if (!GUID.TryGetValue<ulong>(out minigameGUID))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input GUID !", new object[]
            {
            context.QuestDefinition.Name,
            GetType().ToString()
            });
            return QuestExecutionState.Running;
        }
        if ((GameEntityGUID)minigameGUID != e.GUID)
        {
            return QuestExecutionState.Running;
        }
        string teamName;
        if (!TeamName.TryGetValue<string>(out teamName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input TeamName !", new object[]
            {
            context.QuestDefinition.Name,
            GetType().ToString()
            });
            return QuestExecutionState.Running;
        }
        // Only the first entry of TeamsInWinningOrder counts as the winner; an empty list, or a
        // first team whose name differs from the input compared as StaticString, leaves the node
        // Running.
        if (e.TeamsInWinningOrder.Count < 1 || e.TeamsInWinningOrder[0].Name != (StaticString)teamName)
        {
            return QuestExecutionState.Running;
        }
        return QuestExecutionState.Success;
    }
}
