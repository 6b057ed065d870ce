/*
 * Quest tree action that posts an OrderApplyDescriptor to the player controller with id "server".
 * The order carries a descriptor name, the target GUIDs and the Remove flag. Remove is serialized
 * as an attribute, and Target and DescriptorName as elements. TargetGUIDs is serialized only when
 * the version provider reports 1 or higher. Initialize must run before ApplyAction or
 * GenerateActionDescription, because it binds each argument to its quest variable. Both later
 * calls share GetTargetGUIDs, which reads entities from Input_Targets, or else raw ulong values
 * from Input_TargetGUIDs, and returns null when neither works.
 */
#region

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

#endregion

/// <summary>
/// Declares serialization version 1. SerializeElements reads and writes TargetGUIDs only when the
/// reported version number is at least 1.
/// </summary>
[Cyrotor.Serialization.SerializationVersion(1u)]
public class QuestExecutionTreeAction_ApplyDescriptor : QuestExecutionTreeAction
{
    #region Properties

    /// <summary>
    /// Defaults to false and is passed unchanged into OrderApplyDescriptor.
    /// </summary>
    [XmlAttribute(AttributeName = "Remove")]
    [DefaultValue(false)]
    public bool Remove { get; set; }

    /// <summary>
    /// Required, because Initialize reads its VarName without a null check.
    /// </summary>
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_DescriptorName")]
    public QuestInputArgument DescriptorName { get; set; }

    /// <summary>
    /// Optional; when set, GetTargetGUIDs uses it and ignores TargetGUIDs.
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

    #endregion

    #region IXmlSerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.Remove = serializer.SerializeAttribute("Remove", this.Remove);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Targets = serializer.SerializeElement("Target", this.Targets);
        this.DescriptorName = serializer.SerializeElement("DescriptorName", this.DescriptorName);

        // For data below version 1 there is no TargetGUIDs element, so the property keeps its
        // current value.
        var version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            this.TargetGUIDs = serializer.SerializeElement("TargetGUIDs", this.TargetGUIDs);
        }
    }

    #endregion
    #region QuestExecutionTreeAction Members

    public override bool Initialize(IQuestInitializationContext context)
    {
        // A failed base initialization stops here, before any argument is rebound.
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // DescriptorName
        this.DescriptorName = new QuestInputArgument(this.DescriptorName.VarName, context.RetrieveQuestVariableByName(this.DescriptorName.VarName));

        // TargetGUIDs
        if (this.TargetGUIDs != null)
        {
            // Rebinds the argument to the quest variable named by its VarName. If the result
            // reports IsValid false, Initialize returns false at once.
            this.TargetGUIDs = new QuestInputArgument(this.TargetGUIDs.VarName, context.RetrieveQuestVariableByName(this.TargetGUIDs.VarName));
            if (this.TargetGUIDs.IsValid == false)
            {
                return false;
            }
        }

        // Targets
        if (this.Targets != null)
        {
            this.Targets = new QuestInputArgument(this.Targets.VarName, context.RetrieveQuestVariableByName(this.Targets.VarName));
            if (this.Targets.IsValid == false)
            {
                return false;
            }
        }

        // DescriptorName is checked last, so its validity decides the result only after both
        // optional inputs have passed.
        return this.DescriptorName.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        string descriptorName = null;
        // An invalid name is only logged and does not return Failure. The guard before sending
        // decides whether an order goes out.
        if (this.DescriptorName.TryGetValue(out descriptorName) == false || string.IsNullOrEmpty(descriptorName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid descriptor name !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        // This is null when neither input yields targets, and an empty array when the input
        // enumerates nothing.
        var targetGUIDs = this.GetTargetGUIDs(context);

        // Send the order
        if (descriptorName != null && targetGUIDs != null && targetGUIDs.Length > 0)
        {
            // The name is converted to StaticString for the order.
            Cyrotor.Unity.Game.Orders.Order order = new OrderApplyDescriptor((StaticString)descriptorName, targetGUIDs, this.Remove);
            // Orders go through the controller registered under id "server". The service must also
            // implement IPlayerControllerRepositoryControl, or the as-cast yields null and the
            // assert fires.
            var playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
            var playerControllerRepository = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
            Game.AssertNotNull(playerControllerRepository);
            var server = playerControllerRepository.GetPlayerControllerById("server");
            Game.AssertNotNull(server);
            server.PostOrder(order);
        }

        // Success is returned even when no order was sent, for example when the targets were null
        // or empty.
        return QuestExecutionState.Success;
    }

    public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview)
    {
        // A description already built by the base class is returned unchanged; only a null result
        // leads to building one here.
        QuestActionDescription questActionDescription = base.GenerateActionDescription(context, isPreview);
        if (questActionDescription == null)
        {
            string descriptorName = null;
            if (this.DescriptorName.TryGetValue(out descriptorName) == false || string.IsNullOrEmpty(descriptorName))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid descriptor name !", context.QuestDefinition.Name, this.GetType().ToString());
                // Unlike ApplyAction, an invalid name here ends the call with null.
                return null;
            }

            // This may be null and is passed on to the description as it is.
            var targetGUIDs = this.GetTargetGUIDs(context);

            questActionDescription = new QuestActionDescription_ApplyDescriptor(isPreview, this.LocalizationKey, this.ContextLocalizationKey, (StaticString)descriptorName, targetGUIDs);
        }
        return questActionDescription;
    }

    #endregion

    /// <summary>
    /// Collects GUIDs from Targets when it is set, otherwise from TargetGUIDs, casting each ulong
    /// to GameEntityGUID. Duplicates are kept, so two entities with GUID 5 give [5, 5]. Any
    /// unreadable input returns null rather than a partial array.
    /// </summary>
    private GameEntityGUID[] GetTargetGUIDs(IQuestContext context)
    {
        List<GameEntityGUID> targetGUIDs = new List<GameEntityGUID>();

        if (this.Targets != null)
        {
            IEnumerable<IGameEntity> targets;
            if (this.Targets.TryGetEnumerableValue(out targets) == false)
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Targets !", context.QuestDefinition.Name, this.GetType().ToString());
                return null;
            }
            else
            {
                foreach (var gameEntity in targets)
                {
                    targetGUIDs.Add(gameEntity.GUID);
                }
            }
        }
        else if (this.TargetGUIDs != null)
        {
            IEnumerable<ulong> targetGUIDArray;
            if (this.TargetGUIDs.TryGetEnumerableValue(out targetGUIDArray) == false)
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TargetGUIDs !", context.QuestDefinition.Name, this.GetType().ToString());
                return null;
            }
            foreach (var GUIDs in targetGUIDArray)
            {
                targetGUIDs.Add((GameEntityGUID)GUIDs);
            }
        }
        else
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node is missing an Input_Targets or Input_TargetGUIDs!", context.QuestDefinition.Name, this.GetType().ToString());
            // Having neither input is treated like an unreadable one, so callers get null in both
            // cases.
            return null;
        }

        return targetGUIDs.ToArray();
    }
}
