/*
 * Turns AI requests to create a diplomatic contract into negotiation contract stubs, and answers
 * each request once its stub reports back. TreatMessages stamps each valid message with a ticket
 * number from the contract repository service, parks its holder in waitingMessages and starts a
 * stub with OnDiplomaticContractReadyForNegotiation as the callback. The callback matches the
 * ticket, drops the holder from the waiting list, copies the creation result and contract GUID
 * onto the message, and notifies the sender. Initialize has to run before any message is treated,
 * because it fetches the service and builds the callback delegate.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Unity.Framework;

public class AIDiplomaticContractRequestMessageRepository : AIMessageRepository<Cyrotor.AI.Common.IO.Messages.CreateDiplomaticContractMessage>
{
    /// <summary>
    /// Holders whose stub has been started but has not yet called back, matched by TicketNumber.
    /// Both TreatMessages and the callback lock on this list while they change it.
    /// </summary>
    private List<AIMessageHolder<Cyrotor.AI.Common.IO.Messages.CreateDiplomaticContractMessage>> waitingMessages = new List<AIMessageHolder<Cyrotor.AI.Common.IO.Messages.CreateDiplomaticContractMessage>>();
    private WeakReference<IDiplomaticContractRepositoryService> diplomaticContractRepositoryService = null;
    /// <summary>
    /// Built once in Initialize, so the same delegate instance is passed to every StartContractStub
    /// call.
    /// </summary>
    private ContractStubInitializer.OnContractReadyDelegate onDiplomaticContractReadyForNegotiation;

    #region Methods

    public override void Initialize()
    {
        base.Initialize();

        // Held as a weak reference and read through Target each time; Release sets it back to
        // null.
        this.diplomaticContractRepositoryService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IDiplomaticContractRepositoryService>();

        this.onDiplomaticContractReadyForNegotiation = new ContractStubInitializer.OnContractReadyDelegate(this.OnDiplomaticContractReadyForNegotiation);
    }

    public override void Release()
    {
        base.Release();

        this.diplomaticContractRepositoryService = null;
    }

    protected override void TreatMessages(List<AIMessageHolder<CreateDiplomaticContractMessage>> messageToTreat)
    {
        base.TreatMessages(messageToTreat);

        lock (this.waitingMessages)
        {
            for (int i = 0; i < messageToTreat.Count; i++)
            {
                CreateDiplomaticContractMessage createDiplomaticContractMessage = messageToTreat[i].Message;
                if (createDiplomaticContractMessage == null)
                    continue;

                // Process runs before any check, so a message that fails an index check below
                // still goes through Process and then Processed.
                createDiplomaticContractMessage.Process();
                // Demand messages are only logged here: they get no ticket and no stub, and their
                // holder stays in messageToTreat.
                if (createDiplomaticContractMessage.IsDemand)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.AI | Diagnostics.Flags.Diplomacy, "Demands have been updated. They are now Dynamic Contextual diplomatic terms.");
                    continue;
                }

                // An invalid index marks the message processed, notifies its sender and moves on to
                // the next message.
                if (createDiplomaticContractMessage.EmpireIndex < 0 || createDiplomaticContractMessage.EmpireIndex >= this.Game.Target.Empires.Length)
                {
                    Diagnostics.LogError("Invalid empire index {0}.", createDiplomaticContractMessage.EmpireIndex);
                    createDiplomaticContractMessage.Processed();
                    messageToTreat[i].Sender.OnMessageProcessed(createDiplomaticContractMessage);
                    continue;
                }
                Empire empire = this.Game.Target.Empires[createDiplomaticContractMessage.EmpireIndex];

                if (createDiplomaticContractMessage.OtherEmpireIndex < 0 || createDiplomaticContractMessage.OtherEmpireIndex >= this.Game.Target.Empires.Length)
                {
                    Diagnostics.LogError(Diagnostics.Flags.AI, "Invalid empire index {0}.", createDiplomaticContractMessage.OtherEmpireIndex);
                    createDiplomaticContractMessage.Processed();
                    messageToTreat[i].Sender.OnMessageProcessed(createDiplomaticContractMessage);
                    continue;
                }
                Empire otherEmpire = this.Game.Target.Empires[createDiplomaticContractMessage.OtherEmpireIndex];

                uint ticketNumber;
                // The ticket is stored on the message and the holder is added to waitingMessages
                // before the stub starts. The callback can then find the holder by ticket even if
                // StartContractStub reports back before it returns; the lock is re-entrant on the
                // same thread.
                this.diplomaticContractRepositoryService.Target.InitializeContractStub(out ticketNumber);

                createDiplomaticContractMessage.TicketNumber = ticketNumber;
                this.waitingMessages.Add(messageToTreat[i]);
                // Clearing the slot hands the holder over to waitingMessages. From here the
                // callback, not the caller, answers the sender.
                messageToTreat[i] = default(AIMessageHolder<CreateDiplomaticContractMessage>);

                this.diplomaticContractRepositoryService.Target.StartContractStub(
                        createDiplomaticContractMessage.TicketNumber,
                        empire,
                        otherEmpire,
                        ContractStubDefinition.Names.Negotiation,
                        this.onDiplomaticContractReadyForNegotiation);
            }
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Runs when a stub started in TreatMessages finishes; ticketNumber links it back to the
    /// message that asked for it.
    /// </summary>
    private void OnDiplomaticContractReadyForNegotiation(DiplomaticContract contract, ContractStubInitializer.Result result, uint ticketNumber)
    {
        // A holder with a null Message counts as no match, so a ticket with no waiting message is
        // logged and ignored.
        var messageHolder = this.waitingMessages.Find(match => match.Message != null && match.Message.TicketNumber == ticketNumber);
        if (messageHolder.Message == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.AI, "Can't retrieve AI message for ticket number {0}.", ticketNumber);
            return;
        }

        lock (this.waitingMessages)
        {
            // RemoveAll drops every holder that carries this ticket, not only the one found above.
            this.waitingMessages.RemoveAll(match => match.Message != null && match.Message.TicketNumber == ticketNumber);
        }

        messageHolder.Message.CreationResult = result;
        if (contract != null)
        {
            // If contract is null, ContractGuid keeps its previous value and only CreationResult
            // tells the sender what happened.
            messageHolder.Message.ContractGuid = (ulong)contract.GUID;
        }

        messageHolder.Message.Processed();
        messageHolder.Sender.OnMessageProcessed(messageHolder.Message);
    }

    #endregion
}
