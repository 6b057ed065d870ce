/*
 * Starts a fleet mission for each listed fleet from within a quest. Initialize binds the mission
 * definition name and the fleet GUID list, plus optional target empires, targets and a mission
 * GUID output. ApplyAction turns target empires and targets into GUID arrays shared by every
 * order. It generates a fresh mission GUID per fleet from the entity repository, posts an
 * OrderCreateFleetMission through the "server" controller, then writes the list of generated GUIDs
 * to the output. Input errors are logged but do not fail the node, which always reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_CreateFleetMission : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_CreateFleetMission()
    {

    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MissionDefinitionName")]
    public QuestInputArgument MissionDefinitionName { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUIDs")]
    public QuestInputArgument FleetGUIDs { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TargetEmpires")]
    [System.ComponentModel.DefaultValue(null)]
    public QuestInputArgument TargetEmpires { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Targets")]
    [System.ComponentModel.DefaultValue(null)]
    public QuestInputArgument Targets { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_MissionGUIDs")]
    [System.ComponentModel.DefaultValue(null)]
    public QuestOutputArgument OutputMissionGUIDs { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.MissionDefinitionName = serializer.SerializeElement("InputMissionDefinitionName", this.MissionDefinitionName);
        this.FleetGUIDs = serializer.SerializeElement("InputFleetGUID", this.FleetGUIDs);
        this.TargetEmpires = serializer.SerializeElement("TargetEmpire", this.TargetEmpires);
        this.Targets = serializer.SerializeElement("Target", this.Targets);
        this.OutputMissionGUIDs = serializer.SerializeElement("OutputMissionGUID", this.OutputMissionGUIDs);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // The two required inputs are not checked right after binding; their validity becomes the
        // method's final result, after the optional arguments have had the chance to fail first.
        this.FleetGUIDs = new QuestInputArgument(this.FleetGUIDs.VarName,
            context.RetrieveQuestVariableByName(this.FleetGUIDs.VarName));
        this.MissionDefinitionName = new QuestInputArgument(this.MissionDefinitionName.VarName,
            context.RetrieveQuestVariableByName(this.MissionDefinitionName.VarName));
        if (this.TargetEmpires != null)
        {
            this.TargetEmpires = new QuestOutputArgument(this.TargetEmpires.VarName,
                context.RetrieveQuestVariableByName(this.TargetEmpires.VarName));
            if (this.TargetEmpires.IsValid == false)
            {
                return false;
            }
        }
        if (this.Targets != null)
        {
            this.Targets = new QuestOutputArgument(this.Targets.VarName,
                context.RetrieveQuestVariableByName(this.Targets.VarName));
            if (this.Targets.IsValid == false)
            {
                return false;
            }
        }
        if (this.OutputMissionGUIDs != null)
        {
            this.OutputMissionGUIDs = new QuestOutputArgument(this.OutputMissionGUIDs.VarName,
                context.RetrieveQuestVariableByName(this.OutputMissionGUIDs.VarName));
            if (this.OutputMissionGUIDs.IsValid == false)
            {
                return false;
            }
        }

        return this.MissionDefinitionName.IsValid && this.FleetGUIDs.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        string missionDefinitionName;
        List<ulong> missionGUIDs = new List<ulong>();
        IEnumerable<ulong> fleetGUIDs = null;
        IEnumerable<Empire> targetEmpires = null;
        IEnumerable<IGameEntity> targets = null;
        // Empty arrays by default, so a missing or unreadable target input sends orders with no
        // targets rather than null.
        GameEntityGUID[] empireGUIDs = new GameEntityGUID[0];
        GameEntityGUID[] targetGUIDs = new GameEntityGUID[0];
        // A bad name is only logged; whether any order follows depends on the name check inside
        // the loop.
        if (this.MissionDefinitionName.TryGetValue(out missionDefinitionName) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MissionDefinitionName !", context.QuestDefinition.Name, GetType().ToString());
        }
        if (this.FleetGUIDs.TryGetEnumerableValue<ulong>(out fleetGUIDs) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_FleetGUIDs !", context.QuestDefinition.Name, GetType().ToString());
            // An unreadable fleet list becomes empty, so the loop posts nothing and the output
            // receives an empty list.
            fleetGUIDs = new ulong[0];
        }
        if (this.TargetEmpires != null)
        {
            if (this.TargetEmpires.TryGetEnumerableValue(out targetEmpires) == false)
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TargetEmpires !", context.QuestDefinition.Name, GetType().ToString());
            }
            else
            {
                empireGUIDs = (from empire in targetEmpires
                               select empire.GUID).ToArray<GameEntityGUID>();
            }
        }
        if (this.Targets != null)
        {
            if (this.Targets.TryGetEnumerableValue(out targets) == false)
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an Input_Targets !", context.QuestDefinition.Name, GetType().ToString());
            }
            else
            {
                targetGUIDs = (from entity in targets
                               select entity.GUID).ToArray<GameEntityGUID>();
            }
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        foreach (ulong fleetGUID in fleetGUIDs)
        {
            // A GUID is generated for every fleet, including one whose order is then skipped.
            ulong missionGUID = (ulong)gameEntityRepositoryService.GenerateGUID();
            // An order is posted only with a non-empty mission name and non-zero mission and fleet
            // GUIDs; a fleet GUID of 0 still gets a mission GUID recorded, but no order.
            if (StaticString.IsNullOrEmpty((StaticString)missionDefinitionName) == false && missionGUID > 0UL && fleetGUID > 0UL)
            {
                OrderCreateFleetMission order = new OrderCreateFleetMission((StaticString)missionDefinitionName, (GameEntityGUID)fleetGUID, empireGUIDs, targetGUIDs, (GameEntityGUID)missionGUID);
                IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
                IPlayerControllerRepositoryControl control = playerControllerService as IPlayerControllerRepositoryControl;
                Game.AssertNotNull(control);
                PlayerController playerControllerById = control.GetPlayerControllerById((StaticString)"server");
                Game.AssertNotNull(playerControllerById);
                playerControllerById.PostOrder(order);
            }
            // Added whether or not an order went out, so the output list lines up one to one with
            // the fleet list. Fleets [5, 0, 7] give three mission GUIDs, and only the first and
            // third have orders.
            missionGUIDs.Add(missionGUID);
        }
        if (this.OutputMissionGUIDs != null)
        {
            // The list object itself is stored as the output variable's value.
            this.OutputMissionGUIDs.OutputVariable.Object = missionGUIDs;
        }
        return QuestExecutionState.Success;
    }
}
