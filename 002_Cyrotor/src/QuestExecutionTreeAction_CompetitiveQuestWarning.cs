/*
 * Warns the members of the current team of a competitive quest how many turns remain. The count
 * comes straight from Input_RemainingTurns, or is worked out from an Input_Timer string
 * "startTurn:duration" against the current turn. It is sent in an OrderWarnQuestCompetitors pushed
 * through the execution context. PostDeserialization checks the definition once at load and only
 * logs: it flags use in a quest that is not free-for-all, and a node with neither input, which
 * ApplyAction also rejects when it runs.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_CompetitiveQuestWarning : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_CompetitiveQuestWarning()
    {

    }
    
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RemainingTurns")]
    [DefaultValue(null)]
    public QuestInputArgument InputRemainingTurns { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Timer")]
    [DefaultValue(null)]
    public QuestInputArgument InputTimer { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.InputRemainingTurns = serializer.SerializeElement("InputRemainingTurns", this.InputRemainingTurns);
        this.InputTimer = serializer.SerializeElement("InputTimer", this.InputTimer);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // Both inputs are optional here; the rule that at least one is present is enforced only
        // when the node runs, and is logged after deserialization.
        if (InputRemainingTurns != null)
        {
            InputRemainingTurns = new QuestInputArgument(InputRemainingTurns.VarName,
                context.RetrieveQuestVariableByName(InputRemainingTurns.VarName));
            if (InputRemainingTurns.IsValid == false)
            {
                return false;
            }
        }

        if (InputTimer != null)
        {
            InputTimer = new QuestInputArgument(InputTimer.VarName,
                context.RetrieveQuestVariableByName(InputTimer.VarName));
            if (InputTimer.IsValid == false)
            {
                return false;
            }
        }
        return true;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        int remainingTurns = 0;
        // Input_RemainingTurns takes precedence: when it is set, Input_Timer is ignored.
        if (InputRemainingTurns != null)
        {
            if (InputRemainingTurns.TryGetValue(out remainingTurns) == false)
            {
                Quest.LogError("[Quests] in quest {0} objective {1}, a {2} node has an invalid Input_RemainingTurns.",
                    context.QuestDefinition.Name,
                    context.CurrentObjective.Name,
                    GetType().ToString());
                return QuestExecutionState.Failure;
            }
        }
        else if (InputTimer != null)
        {
            string timer;
            if (InputTimer.TryGetValue(out timer) == false)
            {
                Quest.LogError("[Quests] in quest {0} objective {1}, a {2} node has an invalid Input_Timer.",
                    context.QuestDefinition.Name,
                    context.CurrentObjective.Name,
                    GetType().ToString());
                return QuestExecutionState.Failure;
            }
            
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            Game.AssertNotNull(endTurnService);
            
            // Exactly two colon-separated integers are accepted: "10:5" passes, while "10",
            // "10:5:2" or "a:5" fail the node.
            string[] values = timer.Split(':');
            int startTurn, duration;
            if (values == null ||
                values.Length != 2 ||
                int.TryParse(values[0], out startTurn) == false ||
                int.TryParse(values[1], out duration) == false)
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an Input_Timer with an incorrect value \"{2}\"! It should be formatted this way : \"{{startTurn}}:{{duration}}\"",
                    context.QuestDefinition.Name,
                    GetType().ToString(),
                    timer);
                return QuestExecutionState.Failure;
            }
            
            // For "10:5" on turn 12 this gives 10 + 5 - 12 = 3. The result is not clamped, so a
            // timer that has already run out gives zero or a negative count.
            remainingTurns = startTurn + duration - endTurnService.Turn;
        }
        else
        {
            Quest.LogError("[Quests] in quest {0}, objective {1}, a {2} node should provide at least Input_RemainingTurns or Input_Timer!",
                context.QuestDefinition.Name,
                context.CurrentObjective.Name,
                GetType().ToString());
            return QuestExecutionState.Failure;
        }
        // Only the current team's member indexes receive the warning, tagged with this quest
        // instance's id.
        int[] teamMembers = context.CurrentTeam.MemberIndexes;
        OrderWarnQuestCompetitors order = new OrderWarnQuestCompetitors(teamMembers, context.QuestInstanceID, remainingTurns);
        context.PushOrder(order);

        return QuestExecutionState.Success;
    }

    public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition = null)
    {
        base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);
        // The problem is logged rather than thrown, so loading continues with the node in place.
        if (questDefinition.FreeForAll == false)
        {
            Quest.LogError("[Quests] in quest {0}, step {1} contains a {2} node but the quest is not a competitive quest!",
                questDefinition.Name,
                stepDefinition.Name,
                GetType().ToString());
        }

        if (InputTimer == null && InputRemainingTurns == null)
        {
            Quest.LogError("[Quests] in quest {0}, step {1}, a {2} node should provide at least Input_RemainingTurns or Input_Timer!",
                questDefinition.Name,
                stepDefinition.Name,
                GetType().ToString());
        }
    }
}
