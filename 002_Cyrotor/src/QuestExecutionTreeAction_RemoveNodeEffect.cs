/*
 * Quest-tree action that reads a node effect GUID from a quest variable and posts an
 * OrderRemoveNodeEffect through the player controller with id "server". Initialize replaces the
 * serialized argument with one bound to the named quest variable. ApplyAction then converts that
 * value to ulong and posts the order, failing the node only if the conversion fails.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Serialization;
using Cyrotor.Xml;
using System.Xml.Serialization;

public class QuestExecutionTreeAction_RemoveNodeEffect : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_RemoveNodeEffect()
    { }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.EffectGUID = serializer.SerializeElement("EffectGUID", this.EffectGUID);
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NodeEffectGUID")]
    public QuestInputArgument EffectGUID { get; set; }

    public override bool Initialize(IQuestInitializationContext context)
    {

        if (!base.Initialize(context))
            return false;

        // Only VarName survives from the deserialized argument; its value comes from the quest
        // context, and Initialize reports false when the result is not valid.
        this.EffectGUID = new QuestInputArgument(this.EffectGUID.VarName, context.RetrieveQuestVariableByName(this.EffectGUID.VarName));

        return this.EffectGUID.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        ulong effectGUID;
        // Unlike the curiosity removal action, a GUID of zero passes this check and is posted as
        // it is.
        if (!this.EffectGUID.TryGetValue<ulong>(out effectGUID))
        {
            Diagnostics.LogError("[Quests] in quest {0} objective {1}, a Action_RemoveNodeEffect node has an invalid Input_NodeEffectGUID, which is a {2}.", context.QuestDefinition.Name, context.CurrentObjective.Name, this.EffectGUID.GetValue().GetType());
            return QuestExecutionState.Failure;
        }

        Cyrotor.Unity.Game.Orders.Order order = new OrderRemoveNodeEffect(effectGUID);

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        IPlayerControllerRepositoryControl repositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Game.AssertNotNull(repositoryControl);
        // The order goes through the controller looked up by id "server"; both the repository cast
        // and the lookup are asserted non-null before posting.
        PlayerController playerControllerById = repositoryControl.GetPlayerControllerById((StaticString)"server");
        Game.AssertNotNull(playerControllerById);
        playerControllerById.PostOrder(order);

        return QuestExecutionState.Success;
    }
}
