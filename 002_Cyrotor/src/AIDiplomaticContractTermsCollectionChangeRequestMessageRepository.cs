/*
 * Applies AI requests to change the terms of an existing diplomatic contract, by posting a game
 * order in the name of the proposing empire. For each message, TreatMessages resolves the
 * proposing empire and the contract, then asks DiplomacyAIHelpers.ProcessTermChanges for the term
 * changes. If there are changes and the game is alive, the message is parked in waitingMessages
 * and an OrderChangeDiplomaticContractTermsCollection is posted through the empire's AI player
 * controller. OnOrderProcessed, the handler passed with every posted order, finds the message by
 * the order's ticket number, copies the order result into Response and notifies the sender. When
 * no change is needed, the message is answered at once as Executed.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;

public class AIDiplomaticContractTermsCollectionChangeRequestMessageRepository : AIMessageRepository<Cyrotor.AI.Common.IO.Messages.ChangeDiplomaticContractTermsCollectionMessage>
{
    /// <summary>
    /// Messages whose order has been posted but not yet processed, matched by TicketNumber.
    /// TreatMessages and OnOrderProcessed lock on this list while they change it.
    /// </summary>
    private List<AIMessageHolder<Cyrotor.AI.Common.IO.Messages.ChangeDiplomaticContractTermsCollectionMessage>> waitingMessages = new List<AIMessageHolder<Cyrotor.AI.Common.IO.Messages.ChangeDiplomaticContractTermsCollectionMessage>>();
    private WeakReference<IDiplomaticContractRepositoryService> diplomaticContractRepositoryService = null;
    /// <summary>
    /// Both definition databases are fetched in Initialize and passed straight to
    /// ProcessTermChanges for each message.
    /// </summary>
    private IDatabase<ForeignAffairsConstructibleElement> diplomaticTermDefinitionDatabase;
    private IDatabase<ScienceConstructibleElement> technologyDefinitionDatabase;
    /// <summary>
    /// Created once in Initialize and passed as the completion handler of each posted order.
    /// </summary>
    private System.EventHandler<TicketRaisedEventArgs> onOrderProcessed;

    #region Methods

    public override void Initialize()
    {
        base.Initialize();

        this.onOrderProcessed = new System.EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed);
        this.diplomaticContractRepositoryService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IDiplomaticContractRepositoryService>();
        this.diplomaticTermDefinitionDatabase = Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
        this.technologyDefinitionDatabase = Databases.GetDatabase<ScienceConstructibleElement>(false);
    }

    public override void Release()
    {
        base.Release();

        this.diplomaticContractRepositoryService = null;
        this.diplomaticTermDefinitionDatabase = null;

    }

    /// <summary>
    /// Each message ends in one of three ways: it is answered at once on an error, answered at once
    /// as Executed when there is nothing to change, or parked until its order is processed.
    /// </summary>
    protected override void TreatMessages(List<AIMessageHolder<ChangeDiplomaticContractTermsCollectionMessage>> messageToTreat)
    {
        base.TreatMessages(messageToTreat);

        lock (this.waitingMessages)
        {
            for (int i = 0; i < messageToTreat.Count; i++)
            {
                ChangeDiplomaticContractTermsCollectionMessage changeDiplomaticContratTermsCollectionMessage = messageToTreat[i].Message;
                if (changeDiplomaticContratTermsCollectionMessage == null)
                    continue;

                changeDiplomaticContratTermsCollectionMessage.Process();

                // An invalid index or an unknown contract marks the message processed, notifies
                // its sender and moves on to the next message.
                if (changeDiplomaticContratTermsCollectionMessage.EmpireWhichProposesIndex < 0 || changeDiplomaticContratTermsCollectionMessage.EmpireWhichProposesIndex >= this.Game.Target.Empires.Length)
                {
                    Diagnostics.LogError(Diagnostics.Flags.AI, "Invalid empire index {0}.", changeDiplomaticContratTermsCollectionMessage.EmpireWhichProposesIndex);
                    changeDiplomaticContratTermsCollectionMessage.Processed();
                    messageToTreat[i].Sender.OnMessageProcessed(changeDiplomaticContratTermsCollectionMessage);
                    continue;
                }
                Empire empireWhichProposes = this.Game.Target.Empires[changeDiplomaticContratTermsCollectionMessage.EmpireWhichProposesIndex];

                DiplomaticContract contract;
                if (this.diplomaticContractRepositoryService.Target.TryGetValue(changeDiplomaticContratTermsCollectionMessage.ContractGuid, out contract) == false)
                {
                    Diagnostics.LogError(Diagnostics.Flags.AI, "Can't retrieve diplomatic contract {0}.", changeDiplomaticContratTermsCollectionMessage.ContractGuid);
                    changeDiplomaticContratTermsCollectionMessage.Processed();
                    messageToTreat[i].Sender.OnMessageProcessed(changeDiplomaticContratTermsCollectionMessage);
                    continue;
                }

                // The message's requested Terms are compared against the contract on behalf of the
                // proposing empire. An empty result means the contract already matches.
                List<DiplomaticTermChange> changes = DiplomacyAIHelpers.ProcessTermChanges(contract, empireWhichProposes, changeDiplomaticContratTermsCollectionMessage.Terms, this.diplomaticTermDefinitionDatabase, this.technologyDefinitionDatabase);
                // If there are no changes, or the game is missing or no longer alive, no order is
                // posted and the message takes the Executed path below.
                if (this.Game != null && this.Game.IsAlive && changes.Count > 0)
                {
                    // A new holder is built from the same sender and message and is added to the
                    // waiting list before the order is posted.
                    this.waitingMessages.Add(new AIMessageHolder<ChangeDiplomaticContractTermsCollectionMessage>(messageToTreat[i].Sender, changeDiplomaticContratTermsCollectionMessage));
                    OrderChangeDiplomaticContractTermsCollection orderChangeDiplomaticContractTermsCollection = new OrderChangeDiplomaticContractTermsCollection(contract, changes, true);
                    Ticket ticket;
                    empireWhichProposes.PlayerControllers.AI.PostOrder(orderChangeDiplomaticContractTermsCollection, out ticket, this.onOrderProcessed);
                    // The ticket number given to the order by PostOrder is the key that
                    // OnOrderProcessed uses to find this message.
                    changeDiplomaticContratTermsCollectionMessage.TicketNumber = ticket.Order.TicketNumber;
                }
                else
                {
                    Diagnostics.Log("No DiplomaticTermChange needed.");
                    // Nothing had to change, so the request counts as executed without an order.
                    changeDiplomaticContratTermsCollectionMessage.Response = OrderResponse.Executed;
                    changeDiplomaticContratTermsCollectionMessage.Processed();
                    messageToTreat[i].Sender.OnMessageProcessed(changeDiplomaticContratTermsCollectionMessage);
                }

                // Both branches clear the slot. The error paths above continue before reaching
                // this line and leave their holder in place.
                messageToTreat[i] = default(AIMessageHolder<ChangeDiplomaticContractTermsCollectionMessage>);
            }
        }
    }

    #endregion

    /// <summary>
    /// Completion handler for the posted orders. The order's ticket number identifies which waiting
    /// message it answers.
    /// </summary>
    private void OnOrderProcessed(object sender, TicketRaisedEventArgs eventArgs)
    {
        // A holder with a null Message counts as no match; an order with no waiting message is
        // logged and ignored.
        var messageholder = this.waitingMessages.Find(match => match.Message != null && match.Message.TicketNumber == eventArgs.Order.TicketNumber);
        if (messageholder.Message == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.AI, "Can't retrieve AI message for ticket number {0} (order: OrderChangeDiplomaticContractTermsCollection).", eventArgs.Order.TicketNumber);
            return;
        }

        lock (this.waitingMessages)
        {
            this.waitingMessages.RemoveAll(match => match.Message != null && match.Message.TicketNumber == eventArgs.Order.TicketNumber);
        }

        ChangeDiplomaticContractTermsCollectionMessage message = messageholder.Message;
        // The raw order result is cast straight to OrderResponse before the sender is notified.
        message.Response = (OrderResponse)eventArgs.Result;

        messageholder.Message.Processed();
        messageholder.Sender.OnMessageProcessed(messageholder.Message);
    }
}
