/*
 * Quest tree action that applies a star system definition, given by name, to star system nodes by
 * posting an OrderApplyStarSystemDefinition to the "server" player controller. Initialize binds
 * both required arguments to their quest variables. ApplyAction then reads them and collects the
 * node GUIDs. It returns Failure without posting when the name is invalid, the node list cannot be
 * read, or a node appears twice.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeAction_ApplyStarSystemDefinition : QuestExecutionTreeAction
{
    #region Properties

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_DefinitionName")]
    public QuestInputArgument DefinitionName { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_StarSystemNode")]
    public QuestInputArgument StarSystemNode { get; set; }

    #endregion

    #region IXmlSerializable Members

    /// <summary>
    /// This class adds no attributes, so only elements are serialized.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.StarSystemNode = serializer.SerializeElement("StarSystemNode", this.StarSystemNode);
        this.DefinitionName = serializer.SerializeElement("DefinitionName", this.DefinitionName);
    }

    #endregion

    #region QuestExecutionTreeAction Members

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // Both arguments are rebound unconditionally, so both elements must be present.
        this.DefinitionName = new QuestInputArgument(this.DefinitionName.VarName, context.RetrieveQuestVariableByName(this.DefinitionName.VarName));
        this.StarSystemNode = new QuestInputArgument(this.StarSystemNode.VarName, context.RetrieveQuestVariableByName(this.StarSystemNode.VarName));

        return this.DefinitionName.IsValid && this.StarSystemNode.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        // Retrieve the star system definition name
        string definitionName = null;
        if (this.DefinitionName.TryGetValue<string>(out definitionName) == false || string.IsNullOrEmpty(definitionName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_DefinitionName !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        // Retrieve the target star systems
        IEnumerable<StarSystemNode> starSystemNodes;
        // Reads an enumerable of StarSystemNode; an empty enumeration passes and leads to an order
        // with no GUIDs.
        if (this.StarSystemNode.TryGetEnumerableValue(out starSystemNodes) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_StarSystemNode !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }
        List<GameEntityGUID> starSystemGUIDs = new List<GameEntityGUID>();
        foreach (StarSystemNode starSystemNode in starSystemNodes)
        {
            // A node listed twice, for example GUIDs 3, 4, 3, fails on the third entry and is
            // logged by its localized name.
            if (starSystemGUIDs.Contains(starSystemNode.GUID))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has {2} twice !", context.QuestDefinition.Name, this.GetType().ToString(), starSystemNode.LocalizedName);
                return QuestExecutionState.Failure;
            }
            starSystemGUIDs.Add(starSystemNode.GUID);
        }

        // Send the order
        Cyrotor.Unity.Game.Orders.Order order = new OrderApplyStarSystemDefinition(starSystemGUIDs.ToArray(), definitionName);
        // The order is posted through the controller registered under id "server", reached via the
        // IPlayerControllerRepositoryControl cast.
        var playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        var playerControllerRepository = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Game.AssertNotNull(playerControllerRepository);
        var server = playerControllerRepository.GetPlayerControllerById("server");
        Game.AssertNotNull(server);
        server.PostOrder(order);

        return QuestExecutionState.Success;
    }

    #endregion
}
