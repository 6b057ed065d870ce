/*
 * Quest tree action that resolves a definition name and a set of targets, reserves a fresh GUID
 * from the entity repository, and posts an OrderApplyNodeEffect to the "server" player controller.
 * It can also write that GUID to an output quest variable. PostDeserialization only logs when
 * inputs are missing. Initialize binds each present argument to its quest variable, and
 * ApplyAction reads those bound values, so it must follow Initialize. Targets come from
 * Input_Targets as entities or, if that is null, from Input_TargetGUIDs as ulong values. A
 * duplicate or an empty target list makes the action fail before any GUID is generated or order
 * posted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeAction_ApplyNodeEffect : QuestExecutionTreeAction
{
    #region Properties

    /// <summary>
    /// Optional; when set, it is used in preference to TargetGUIDs.
    /// </summary>
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Targets")]
    [DefaultValue(null)]
    public QuestInputArgument Targets { get; set; }

    /// <summary>
    /// Optional raw ulong GUIDs, read only when Targets is null.
    /// </summary>
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_TargetGUIDs")]
    [DefaultValue(null)]
    public QuestInputArgument TargetGUIDs { get; set; }

    /// <summary>
    /// Required, because Initialize reads its VarName without a null check.
    /// </summary>
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_DefinitionName")]
    public QuestInputArgument DefinitionName { get; set; }

    /// <summary>
    /// Optional; after the order is posted, it receives the generated node effect GUID as a ulong.
    /// </summary>
    [XmlElement(typeof(QuestOutputArgument), ElementName = "Output_NodeEffectGUID")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputGUID { get; set; }

    #endregion

    #region IXmlSerializable Members

    /// <summary>
    /// The class has no attributes of its own, so only the base attributes are handled.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// Unlike ApplyDescriptor, TargetGUIDs is serialized here without any version check.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Targets = serializer.SerializeElement("Targets", this.Targets);
        this.TargetGUIDs = serializer.SerializeElement("TargetGUIDs", this.TargetGUIDs);
        this.DefinitionName = serializer.SerializeElement("DefinitionName", this.DefinitionName);
        this.OutputGUID = serializer.SerializeElement("OutputGUID", this.OutputGUID);
    }

    #endregion

    #region QuestExecutionTreeAction Members

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // Targets
        if (this.Targets != null)
        {
            // Each optional argument present is rebound to the quest variable of its VarName. Any
            // argument that then reports IsValid false fails initialization at once.
            this.Targets = new QuestInputArgument(this.Targets.VarName, context.RetrieveQuestVariableByName(this.Targets.VarName));
            if (this.Targets.IsValid == false)
            {
                return false;
            }
        }

        // TargetGUIDs
        if (this.TargetGUIDs != null)
        {
            this.TargetGUIDs = new QuestInputArgument(this.TargetGUIDs.VarName, context.RetrieveQuestVariableByName(this.TargetGUIDs.VarName));
            if (this.TargetGUIDs.IsValid == false)
            {
                return false;
            }
        }

        // OutputGUID
        if (this.OutputGUID != null)
        {
            this.OutputGUID = new QuestOutputArgument(this.OutputGUID.VarName, context.RetrieveQuestVariableByName(this.OutputGUID.VarName));
            if (this.OutputGUID.IsValid == false)
            {
                return false;
            }
        }

        // DefinitionName
        this.DefinitionName = new QuestInputArgument(this.DefinitionName.VarName, context.RetrieveQuestVariableByName(this.DefinitionName.VarName));

        // DefinitionName is rebound unconditionally, so it must be present, and its validity is
        // the final result.
        return this.DefinitionName.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        // This stays null if neither target input is set, and the check after collection turns
        // that into Failure.
        List<GameEntityGUID> targetGUIDs = null;
        // Used only in log messages, and left Empty when there is no current objective.
        StaticString objectiveName = StaticString.Empty;
        if (context.CurrentObjective != null)
        {
            objectiveName = context.CurrentObjective.Name;
        }

        // Retrieve target Guids
        string definitionName = null;
        // Fails when the value cannot be read as a string; the log names the actual type, or null.
        if (this.DefinitionName.TryGetValue<string>(out definitionName) == false)
        {
            object definitionValue = this.DefinitionName.GetValue();
            Data.LogError("[Quests] in quest {0} objective {1}, a ApplyNodeEffect node has an invalid Input_DefinitionName which is not a string, but a {2}.", context.QuestDefinition.Name, objectiveName, definitionValue != null ? definitionValue.GetType() : null);
            return QuestExecutionState.Failure;
        }

        if (this.Targets != null)
        {
            IEnumerable<IGameEntity> targets;
            if (this.Targets.TryGetEnumerableValue<IGameEntity>(out targets) == false)
            {
                object targetsValue = this.Targets.GetValue();
                Data.LogError("[Quests] in quest {0} objective {1}, a ApplyNodeEffect node has an Input_Target which is not a game entity, but a {2}.", context.QuestDefinition.Name, objectiveName, targetsValue != null ? targetsValue.GetType() : null);
                return QuestExecutionState.Failure;
            }
            // A fresh list is made per call, and each entity is checked with Contains before it is
            // added. For GUIDs 7, 9, 7 the third entity fails the whole action, and nothing is
            // posted.
            targetGUIDs = new List<GameEntityGUID>();
            foreach (IGameEntity gameEntity in targets)
            {
                if (targetGUIDs.Contains(gameEntity.GUID))
                {
                    Data.LogError("[Quests] in quest {0} objective {1}, a ApplyNodeEffect node has the same target {2} twice.", context.QuestDefinition.Name, objectiveName, gameEntity);
                    return QuestExecutionState.Failure;
                }
                targetGUIDs.Add(gameEntity.GUID);
            }
        }
        else if (this.TargetGUIDs != null)
        {
            IEnumerable<ulong> targets;
            if (this.TargetGUIDs.TryGetEnumerableValue<ulong>(out targets) == false)
            {
                var value = this.TargetGUIDs.GetValue();
                // Separates a null value from one of the wrong type in the log.
                if (value != null)
                {
                    Data.LogError("[Quests] in quest {0} objective {1}, a ApplyNodeEffect node has an Input_Target which is not a GUID, but a {2}.",
                                  context.QuestDefinition.Name, objectiveName, value.GetType());
                }
                else
                {
                    Data.LogError("[Quests] in quest {0} objective {1}, a ApplyNodeEffect node has an Input_Target which is null.", context.QuestDefinition.Name, objectiveName);
                }
                return QuestExecutionState.Failure;
            }
            targetGUIDs = new List<GameEntityGUID>();
            foreach (ulong target in targets)
            {
                // Each ulong is cast to GameEntityGUID before the duplicate check, so the same raw
                // value listed twice fails the action.
                if (targetGUIDs.Contains((GameEntityGUID)target))
                {
                    Data.LogError("[Quests] in quest {0} objective {1}, a ApplyNodeEffect node has the same target (#{2}) twice.", context.QuestDefinition.Name, objectiveName, target);
                    return QuestExecutionState.Failure;
                }
                targetGUIDs.Add((GameEntityGUID)target);
            }
        }

        // Catches both the case of no target input (a null list) and an input that enumerated
        // nothing (Count 0).
        if (targetGUIDs == null || targetGUIDs.Count < 1)
        {
            Data.LogError("[Quests] in quest {0} objective {1}, a ApplyNodeEffect node could not retrieve a target guid.", context.QuestDefinition.Name, objectiveName);
            return QuestExecutionState.Failure;
        }

        // Ask for a GUID
        var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        // The GUID is generated before the order so that the same value is sent in the order and
        // written to OutputGUID.
        GameEntityGUID nodeEffectGUID = gameEntityRepositoryService.GenerateGUID();

        // Send the order
        Cyrotor.Unity.Game.Orders.Order order = new OrderApplyNodeEffect(definitionName, targetGUIDs.ToArray(), nodeEffectGUID);
        // The order is posted through the controller registered under id "server", reached via the
        // IPlayerControllerRepositoryControl cast.
        var playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        var playerControllerRepository = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Game.AssertNotNull(playerControllerRepository);
        var server = playerControllerRepository.GetPlayerControllerById("server");
        Game.AssertNotNull(server);
        server.PostOrder(order);

        // We can set output guid now because the execution must be a success (otherwise we would have caught a Game.Assert or an argument error)
        if (this.OutputGUID != null)
        {
            // Stored as a ulong, the same form in which Input_TargetGUIDs values are read.
            this.OutputGUID.OutputVariable.Object = (ulong)nodeEffectGUID;
        }

        return QuestExecutionState.Success;
    }

    /// <summary>
    /// This only logs and does not reject the node. Missing targets later make ApplyAction fail,
    /// and a missing DefinitionName makes Initialize dereference null.
    /// </summary>
    public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition)
    {
        base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);

        // Either target input alone is enough to pass this check.
        if (this.Targets == null && this.TargetGUIDs == null)
        {
            Data.LogError("[Quests] In Quest {0}, {1} node has missing Input_Target and Input_TargetGUID", questDefinition, this.GetType().ToString());
        }
        if (this.DefinitionName == null)
        {
            Data.LogError("[Quests] In Quest {0}, {1} node has missing Input_DefinitionName", questDefinition, this.GetType().ToString());
        }
    }

    #endregion
}
