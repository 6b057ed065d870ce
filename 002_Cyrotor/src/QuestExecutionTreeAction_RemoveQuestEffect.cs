/*
 * Quest-tree action that removes a quest effect. It binds Input_GUID to a quest variable at
 * initialization, and when run it posts an OrderRemoveQuestEffect for that GUID through the
 * "server" player controller. SerializeAttributes adds nothing beyond the base class; only the
 * GUID element is serialized here.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Serialization;
using Cyrotor.Xml;
using System.Xml.Serialization;

public class QuestExecutionTreeAction_RemoveQuestEffect : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_RemoveQuestEffect()
    { }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.GUID = serializer.SerializeElement("GUID", this.GUID);
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GUID")]
    public QuestInputArgument GUID { get; set; }

    public override bool Initialize(IQuestInitializationContext context)
    {

        if (!base.Initialize(context))
            return false;

        // Binds the argument to the live quest variable of the same name; initialization fails
        // when that variable does not give a valid argument.
        this.GUID = new QuestInputArgument(this.GUID.VarName, context.RetrieveQuestVariableByName(this.GUID.VarName));

        return this.GUID.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        // Starts at 0, and a zero value read from the variable is accepted; only a failed
        // conversion to ulong makes the node fail.
        ulong GUID = 0;
        if (!this.GUID.TryGetValue<ulong>(out GUID))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid quest effect GUID !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        Cyrotor.Unity.Game.Orders.Order order = new OrderRemoveQuestEffect(GUID);
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        IPlayerControllerRepositoryControl repositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Game.AssertNotNull(repositoryControl);
        PlayerController playerControllerById = repositoryControl.GetPlayerControllerById((StaticString)"server");
        Game.AssertNotNull(playerControllerById);
        // Returning Success right after posting means the quest moves on without waiting for the
        // order to take effect.
        playerControllerById.PostOrder(order);

        return QuestExecutionState.Success;
    }
}
