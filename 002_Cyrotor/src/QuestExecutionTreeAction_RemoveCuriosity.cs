/*
 * Quest-tree action that reads a curiosity GUID from a quest variable and posts a removal order
 * for it through the player controller registered under the id "server". Initialize binds the
 * serialized argument to the quest's live variable. ApplyAction reads that value each time the
 * node runs, so Initialize must succeed first.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Serialization;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using System.Xml.Serialization;

public class QuestExecutionTreeAction_RemoveCuriosity : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_RemoveCuriosity()
    { }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The element is written and read under "CuriosityGUID", while the XML attribute names it
        // "Input_CuriosityGUID"; both paths fill the same property.
        this.CuriosityGUID = serializer.SerializeElement("CuriosityGUID", this.CuriosityGUID);
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_CuriosityGUID")]
    public QuestInputArgument CuriosityGUID { get; set; }

    public override bool Initialize(IQuestInitializationContext context)
    {

        if (!base.Initialize(context))
            return false;

        // Only the variable name is kept from the deserialized argument, and the value comes from
        // the quest context. Initialize reports false when the rebuilt argument is not valid.
        this.CuriosityGUID = new QuestInputArgument(this.CuriosityGUID.VarName, context.RetrieveQuestVariableByName(this.CuriosityGUID.VarName));

        return this.CuriosityGUID.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        ulong curiosityGUID;
        // A GUID of zero is rejected along with a failed conversion to ulong, so the node fails
        // instead of posting an order for GUID 0.
        if (!this.CuriosityGUID.TryGetValue<ulong>(out curiosityGUID) || curiosityGUID == 0ul)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid curiosity GUID !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        Cyrotor.Unity.Game.Orders.Order order = new OrderRemoveCuriosity(curiosityGUID);

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        IPlayerControllerRepositoryControl repositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Game.AssertNotNull(repositoryControl);
        PlayerController playerControllerById = repositoryControl.GetPlayerControllerById((StaticString)"server");
        Game.AssertNotNull(playerControllerById);
        playerControllerById.PostOrder(order);

        // Success means the order was posted, not that the curiosity has already been removed.
        return QuestExecutionState.Success;
    }
}
