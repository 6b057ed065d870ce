/*
 * Turns a quest tree node into a server-side order that groups a list of empires into a named team
 * for a minigame entity. The three input arguments are read and written during serialization.
 * Initialize then rebinds each one to the quest variable of the same name, and ApplyAction relies
 * on that binding. ApplyAction reads the values, checks them and posts an OrderBuildMinigameTeam
 * through the player controller registered as "server". An unreadable input or an empire listed
 * twice fails the node before any order is sent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_BuildMinigameTeam : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_BuildMinigameTeam()
    {

    }

    /// <summary>
    /// Names the quest variable that holds the minigame entity's GUID as a ulong; ApplyAction casts
    /// it to GameEntityGUID when building the order.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinigameGUID")]
    public QuestInputArgument InputMinigameGUID { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TeamName")]
    public QuestInputArgument InputTeamName { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
    public QuestInputArgument InputEmpires { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.InputMinigameGUID = serializer.SerializeElement("InputMinigameGUID", this.InputMinigameGUID);
        this.InputTeamName = serializer.SerializeElement("InputTeamName", this.InputTeamName);
        this.InputEmpires = serializer.SerializeElement("InputEmpires", this.InputEmpires);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // The deserialized argument carries only a variable name, so it is replaced with one bound
        // to the live quest variable; the first input left invalid stops initialization and the
        // later ones are not bound.
        this.InputMinigameGUID = new QuestInputArgument(this.InputMinigameGUID.VarName,
            context.RetrieveQuestVariableByName(this.InputMinigameGUID.VarName));
        if (this.InputMinigameGUID.IsValid == false)
        {
            return false;
        }

        this.InputTeamName = new QuestInputArgument(this.InputTeamName.VarName,
            context.RetrieveQuestVariableByName(this.InputTeamName.VarName));
        if (this.InputTeamName.IsValid == false)
        {
            return false;
        }

        this.InputEmpires = new QuestInputArgument(this.InputEmpires.VarName,
            context.RetrieveQuestVariableByName(this.InputEmpires.VarName));
        if (this.InputEmpires.IsValid == false)
        {
            return false;
        }
        return true;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        ulong minigameGUID;
        if (InputMinigameGUID.TryGetValue(out minigameGUID) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minigame GUID!",
                context.QuestDefinition.Name,
                GetType().ToString());
            return QuestExecutionState.Failure;
        }

        string teamName = null;
        if (InputTeamName.TryGetValue(out teamName) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid team name!",
                context.QuestDefinition.Name,
                GetType().ToString());
            return QuestExecutionState.Failure;
        }

        IEnumerable<Empire> empires = null;
        if (InputEmpires.TryGetEnumerableValue(out empires) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has invalid empires!",
                context.QuestDefinition.Name,
                GetType().ToString());
            return QuestExecutionState.Failure;
        }

        // Indices are collected in the order the empires are enumerated, and the array handed to
        // the order keeps that order.
        List<int> empireIndices = new List<int>();

        foreach (Empire empire in empires)
        {
            // A repeated empire fails the whole node. With empire indices 0, 2, 0, the third entry
            // is found already listed and nothing is posted.
            if (empireIndices.Contains(empire.Index))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has the same empire ({2}) multiple times!",
                    context.QuestDefinition.Name,
                    GetType().ToString(),
                    empire.Index);
                return QuestExecutionState.Failure;
            }

            empireIndices.Add(empire.Index);
        }

        OrderBuildMinigameTeam order = new OrderBuildMinigameTeam(empireIndices.ToArray(),
            (GameEntityGUID)minigameGUID,
            (StaticString)teamName);
        // The order goes through the controller registered under the id "server", looked up via
        // the repository's control interface; the asserts treat both the control interface and
        // that controller as required.
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        IPlayerControllerRepositoryControl control = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Game.AssertNotNull(control);

        PlayerController pc = control.GetPlayerControllerById((StaticString)"server");
        Game.AssertNotNull(pc);
        
        pc.PostOrder(order);

        // Success is returned right after posting; the outcome of the order is not checked here.
        return QuestExecutionState.Success;
    }
}
