/*
 * Quest-tree action that changes the exploration state of a set of entities for a set of empires.
 * It reads Input_Empires as empires and Input_TargetSystems as game entities, then projects them
 * to empire indices and entity GUIDs. It posts one OrderRevealEntities carrying the state from the
 * NewExplorationState attribute through the "server" player controller.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using Cyrotor.Serialization;
using Cyrotor.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

public class QuestExecutionTreeAction_RevealEntities : QuestExecutionTreeAction
{
    #region Constructors
    public QuestExecutionTreeAction_RevealEntities()
    { }
    #endregion

    #region Serialization
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // The target state is an XML attribute, not a quest variable, so it is fixed per node in
        // the quest data instead of being read at run time.
        this.NewExplorationState = serializer.SerializeAttribute("NewExplorationState", this.NewExplorationState);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.TargetSystems = serializer.SerializeElement("TargetSystems", this.TargetSystems);

        this.Empires = serializer.SerializeElement("Empires", this.Empires);
    }
    #endregion

    #region Properties
    [XmlAttribute(AttributeName = "NewExplorationState")]
    public EntityExploration.State NewExplorationState { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
    public QuestInputArgument Empires { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TargetSystems")]
    public QuestInputArgument TargetSystems { get; set; }
    #endregion

    #region Methods
    public override bool Initialize(IQuestInitializationContext context)
    {

        if (!base.Initialize(context))
            return false;

        // Both inputs are required: they are rebound unconditionally, and Initialize succeeds only
        // when both resulting arguments are valid.
        this.TargetSystems = new QuestInputArgument(this.TargetSystems.VarName, context.RetrieveQuestVariableByName(this.TargetSystems.VarName));

        this.Empires = new QuestInputArgument(this.Empires.VarName, context.RetrieveQuestVariableByName(this.Empires.VarName));

        return this.Empires.IsValid && this.TargetSystems.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        IEnumerable<Empire> empires = null;
        IEnumerable<IGameEntity> targetSystems = null;

        // A conversion failure here only logs; execution continues, and the null check below
        // decides whether an order is posted.
        if (!this.Empires.TryGetEnumerableValue(out empires))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empires !", context.QuestDefinition.Name, this.GetType().ToString());
        }
        if (!this.TargetSystems.TryGetEnumerableValue(out targetSystems))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        // When either list could not be read, no order is posted, but the method still falls
        // through to Success.
        if(targetSystems != null && empires != null)
        {
            // The projections are materialized into arrays so the order holds fixed values; for
            // example, two empires with indices 0 and 3 give [0, 3]. Empty enumerables still
            // produce an order with empty arrays.
            GameEntityGUID[] targets = targetSystems.Select(entity => entity.GUID).ToArray();
            int[] empiresToReveal = empires.Select(empire => empire.Index).ToArray();
            Cyrotor.Unity.Game.Orders.Order order = new OrderRevealEntities(empiresToReveal, this.NewExplorationState, targets);

            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            IPlayerControllerRepositoryControl repositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
            Game.AssertNotNull(repositoryControl);
            PlayerController playerControllerById = repositoryControl.GetPlayerControllerById((StaticString)"server");
            Game.AssertNotNull(playerControllerById);
            playerControllerById.PostOrder(order);
        }

        return QuestExecutionState.Success;
    }
    #endregion
}
