/*
 * Quest-tree action that removes quest markers in two independent ways: by listing marker GUIDs
 * (Input_Markers) or by listing the entities the markers target (Input_Targets). Either input may
 * be absent. Initialize binds only the inputs that are present, and ApplyAction posts one order
 * per present input, markers first, both through the "server" player controller. Duplicate GUIDs
 * in either list fail the node, and an empty target list fails as well.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Serialization;
using System.Collections.Generic;
using Cyrotor.Xml;
using System.Xml.Serialization;

/// <summary>
/// Version 1 introduced the Target element; data written at version 0 is read without it.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeAction_RemoveQuestMarker : QuestExecutionTreeAction
{
    #region Constructors
    public QuestExecutionTreeAction_RemoveQuestMarker()
    { }

    #endregion

    #region Serialization
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Markers = serializer.SerializeElement("Marker", this.Markers);
        // Reading Target only from version 1 onward keeps version 0 streams readable, since they
        // stop after Marker.
        if (versionProvider.GetVersionNumber() >= 1u)
            this.Targets = serializer.SerializeElement("Target", this.Targets);

    }
    #endregion

    #region Properties
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Markers")]
    public QuestInputArgument Markers { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Targets")]
    public QuestInputArgument Targets { get; set; }
    #endregion

    #region Methods
    public override bool Initialize(IQuestInitializationContext context)
    {

        if (!base.Initialize(context))
            return false;

        // A null argument means the input was not given in the data, and it is skipped rather than
        // treated as an error. A present argument that binds to an invalid variable fails
        // initialization.
        if (this.Markers != null)
        {
            this.Markers = new QuestInputArgument(this.Markers.VarName, context.RetrieveQuestVariableByName(this.Markers.VarName));
            if (!this.Markers.IsValid)
                return false;
        }
        if (this.Targets != null)
        {
            this.Targets = new QuestInputArgument(this.Targets.VarName, context.RetrieveQuestVariableByName(this.Targets.VarName));
            if (!this.Targets.IsValid)
                return false;
        }

        return true;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        if (this.Markers != null)
        {
            var target = new List<GameEntityGUID>();

            IEnumerable<ulong> inputMarkers = null;
            // The marker list must be an enumerable of ulong; any other value fails the node
            // before any order is posted.
            if (!this.Markers.TryGetEnumerableValue(out inputMarkers))
            {
                Diagnostics.LogError("[Quests] in quest {0} objective {1}, a RemoveQuestMarker node has an input Marker is a {2}.", context.QuestDefinition.Name, context.CurrentObjective.Name, this.Markers.GetValue().GetType());
                return QuestExecutionState.Failure;
            }

            // The foreach casts each ulong to GameEntityGUID, and the duplicate check scans the
            // list built so far. For example, the list [7, 9, 7] fails at the third item.
            foreach (GameEntityGUID guid in inputMarkers)
            {
                if (target.Contains(guid))
                {
                    Diagnostics.LogError("[Quests] in quest {0} objective {1}, a RemoveQuestMarker node has an the same input {2} twice.", context.QuestDefinition.Name, context.CurrentObjective.Name, guid);
                    return QuestExecutionState.Failure;
                }
                target.Add(guid);
            }

            // An empty marker enumerable still reaches this point and posts an order with an empty
            // array; only the target branch rejects empty input.
            Cyrotor.Unity.Game.Orders.Order order = new OrderRemoveQuestMarkers(target.ToArray());

            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            IPlayerControllerRepositoryControl repositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
            Game.AssertNotNull(repositoryControl);
            PlayerController playerControllerById = repositoryControl.GetPlayerControllerById((StaticString)"server");
            Game.AssertNotNull(playerControllerById);
            playerControllerById.PostOrder(order);
        }
        // This branch runs after the marker order has already been posted, so a failure below
        // returns Failure with the marker removal already queued.
        if (this.Targets != null)
        {
            var targets = new List<GameEntityGUID>();

            IEnumerable<ulong> inputTargetsULONG = null;
            IEnumerable<IGameEntity> inputTargetsEntities = null;
            // Targets are tried first as raw ulong GUIDs, then as game entities whose GUID
            // property is used; both forms fill the same list.
            if (this.Targets.TryGetEnumerableValue(out inputTargetsULONG))
            {
                foreach (GameEntityGUID guid in inputTargetsULONG)
                {
                    if (targets.Contains(guid))
                    {
                        Diagnostics.LogError("[Quests] in quest {0} objective {1}, a RemoveQuestMarker node has the same target {2} multiple times.", context.QuestDefinition.Name, context.CurrentObjective.Name, guid);
                        return QuestExecutionState.Failure;
                    }
                    targets.Add(guid);
                }
            }
            else if (this.Targets.TryGetEnumerableValue(out inputTargetsEntities))
            {
                foreach (IGameEntity guid in inputTargetsEntities)
                {
                    if (targets.Contains(guid.GUID))
                    {
                        Diagnostics.LogError("[Quests] in quest {0} objective {1}, a RemoveQuestMarker node has the same target {2} multiple times.", context.QuestDefinition.Name, context.CurrentObjective.Name, guid);
                        return QuestExecutionState.Failure;
                    }
                    targets.Add(guid.GUID);
                }
            }
            else
            {
                // GetValue is checked for null so the error message can still be built when the
                // variable holds nothing.
                Diagnostics.LogError("[Quests] in quest {0} objective {1}, a RemoveQuestMarker node has an input Target which is a {2}.", context.QuestDefinition.Name, context.CurrentObjective.Name, this.Targets.GetValue() != null ? this.Targets.GetValue().GetType() : null);
                return QuestExecutionState.Failure;
            }

            // Targets in either form must yield at least one GUID; an empty list fails instead of
            // posting an empty order.
            if (targets.Count < 1)
            {
                Diagnostics.LogError("[Quests] in quest {0} objective {1}, a RemoveQuestMarker node has no targets", context.QuestDefinition.Name, context.CurrentObjective.Name);
                return QuestExecutionState.Failure;
            }

            Cyrotor.Unity.Game.Orders.Order order = new OrderRemoveQuestMarkersByTarget(targets.ToArray());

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
