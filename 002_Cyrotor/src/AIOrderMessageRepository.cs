/*
 * Turns action messages into game orders and reports each order's result back to the message's
 * sender. PretreatMessages generates an order for each BaseOrderMessage through OrderProcessor. If
 * no order results or the game is gone, the message fails at once. Otherwise the order is posted
 * to the empire's AI controller with OnOrderProcessed as callback, the message is kept in
 * waitingMessages and waitingResponse is raised. The callback finds the message by ticket number,
 * fills in the response and any extra answer, notifies the sender and lowers the counter.
 * AreJobsFinished also waits for that counter, and Initialize must run first so OrderProcessor
 * exists.
 */
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Cyrotor.Xna.Simulation;

public class AIOrderMessageRepository : AIMessageJobPoolRepository<OrderJob, ActionMessage>
{
    public AIOrderMessageRepository()
    {
        this.waitingMessages = new List<AIMessageHolder<BaseOrderMessage>>();
    }

    public OrderProcessors OrderProcessor { get; set; }

    /// <summary>
    /// Messages whose order was posted and whose callback is still awaited; every access locks on
    /// the list itself.
    /// </summary>
    private List<AIMessageHolder<BaseOrderMessage>> waitingMessages;

    /// <summary>
    /// Count of posted orders still waiting for their callback; outside Release it only changes
    /// through Interlocked, as callbacks and batch treatment both update it.
    /// </summary>
    private int waitingResponse;

    private IAIService aiService;

    public override void Initialize()
    {
        base.Initialize();
        this.aiService = Services.GetService<IAIService>();

        this.OrderProcessor = new OrderProcessors();
        // The weak game reference is converted to Game so the processor gets the game object
        // itself.
        this.OrderProcessor.Initialize((Game)this.Game);
    }

    public override void Release()
    {
        lock (this.waitingMessages)
        {
            this.waitingMessages.Clear();
        }

        // The counter is reset before base.Release waits, so that wait depends only on the job
        // state, not on outstanding callbacks.
        this.waitingResponse = 0;

        base.Release();

        if (this.OrderProcessor != null)
        {
            this.OrderProcessor.Release();
            this.OrderProcessor = null;
        }
    }

    public override bool AreJobsFinished()
    {
        if (!base.AreJobsFinished())
        {
            return false;
        }

        // A batch whose orders are still awaiting callbacks counts as unfinished, which keeps
        // StartMessageJobs from starting another run.
        if (this.waitingResponse > 0)
        {
            return false;
        }

        return true;
    }

    public override JobScheduler.JobState Run()
    {
        lock (this.waitingMessages)
        {
            // Entries from earlier batches are dropped before the next batch is collected; a
            // callback arriving for a dropped entry finds no match and only lowers the counter.
            this.waitingMessages.Clear();
        }
        return base.Run();
    }

    public void DumpRemainingMessages(StringBuilder stringBuilder)
    {
        lock (this.waitingMessages)
        {
            for (int i = 0; i < this.waitingMessages.Count; i++)
            {
                BaseOrderMessage message = this.waitingMessages[i].Message;
                stringBuilder.AppendLine(message.ToString());
            }
        }
    }

    protected override OrderJob InstanciateMessageJob()
    {
        // Every job receives the same OrderProcessor instance created in Initialize.
        return new OrderJob() { OrderProcessor = this.OrderProcessor };
    }

    protected override void PretreatMessages(List<AIMessageHolder<ActionMessage>> messageToTreat)
    {
        base.PretreatMessages(messageToTreat);
        Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Message, "Start {0} order messages treatment (delayed over {1}ms).", new object[] { messageToTreat.Count, 0 });

        for (int i = 0; i < messageToTreat.Count; i++)
        {
            BaseOrderMessage baseOrderMessage = messageToTreat[i].Message as BaseOrderMessage;
            if (baseOrderMessage != null)
            {
                // Process is called before the order is generated, and Processed follows on each
                // path: immediately on failure, or in OnOrderProcessed otherwise.
                baseOrderMessage.Process();

                Cyrotor.Unity.Game.Orders.Order dummy = this.OrderProcessor.GenerateOrderFromMessage(baseOrderMessage);
                if (dummy == null || this.Game == null || !this.Game.IsAlive)
                {
                    // Failure path: the sender is told straight away and the counter is left
                    // untouched, because no callback will arrive.
                    baseOrderMessage.Response = OrderResponse.Failed;
                    baseOrderMessage.Processed();
                    messageToTreat[i].Sender.OnMessageProcessed(baseOrderMessage);
                }
                else
                {
                    // The counter is raised and the message stored before the order is posted, so
                    // the callback's decrement and lookup never come before them.
                    Interlocked.Increment(ref this.waitingResponse);

                    lock (this.waitingMessages)
                    {
                        this.waitingMessages.Add(new AIMessageHolder<BaseOrderMessage>(messageToTreat[i].Sender, baseOrderMessage));
                    }
                    Empire empire = this.Game.Target.Empires[messageToTreat[i].Message.EmpireIndex];
                    Ticket ticket;

                    empire.PlayerControllers.AI.PostOrder(dummy, out ticket, this.OnOrderProcessed);
                    // The ticket number is the key OnOrderProcessed uses to match the callback
                    // with this message.
                    baseOrderMessage.TicketNumber = ticket.Order.TicketNumber;
                }
                
                // Each order message, answered or posted, is blanked in the batch list; entries of
                // other types are left as they are.
                messageToTreat[i] = default(AIMessageHolder<ActionMessage>);
            }
        }

        Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Message, "End order messages treatement.");
    }


    private void OnOrderProcessed(object sender, TicketRaisedEventArgs eventArgs)
    {
        // Callbacks are ignored once the AI service has reached the Release state or any later
        // one.
        if (this.aiService.CurrentState >= AIState.Release)
        {
            return;
        }

        // The default holder has a null Message, which serves as the "not found" marker below.
        AIMessageHolder<BaseOrderMessage> message = new AIMessageHolder<BaseOrderMessage>();
        lock (this.waitingMessages)
        {
            for (int i = 0; i < this.waitingMessages.Count; i++)
            {
                AIMessageHolder<BaseOrderMessage> waitingMessage = this.waitingMessages[i];
                if (waitingMessage.Message != null && waitingMessage.Message.TicketNumber == eventArgs.Order.TicketNumber)
                {
                    message = waitingMessage;
                    break;
                }
            }
        }
        
        if (message.Message == null)
        {
            // Even with no match, the counter is lowered so AreJobsFinished can still become true.
            Interlocked.Decrement(ref this.waitingResponse);

            // We only report error if we are not realeasing AI.
            if (this.aiService.CurrentState < AIState.Release)
            {
                Cyrotor.Diagnostics.LogError("Can't retrieve AI message for ticket number {0} (order: {1}).", new object[] { eventArgs.Order.TicketNumber, eventArgs.Order.ToString() });
            }
            return;
        }

        BaseOrderMessage realMessage = message.Message;
        // The ticket result is cast directly onto the OrderResponse enum.
        realMessage.Response = (OrderResponse)eventArgs.Result;

        // Handle GUID identification when requested.
        OrderWithGuidAnswerMessage anwserMessage = realMessage as OrderWithGuidAnswerMessage;
        if (anwserMessage != null)
        {
            anwserMessage.AnswerGuid = this.OrderProcessor.FindAnsweredGuidFor(eventArgs.Order);
        }

        StartEntityActionMessage startEntityActionMessage = realMessage as StartEntityActionMessage;
        if (startEntityActionMessage != null)
        {
            // A StartEntityActionMessage is expected to come back with an OrderEntityAction; its
            // action id is copied only when one was created.
            OrderEntityAction orderEntityAction = eventArgs.Order as OrderEntityAction;
            if (orderEntityAction.EntityAction != null)
            {
                startEntityActionMessage.EntityActionGuid = orderEntityAction.EntityAction.Id;
            }
        }

        message.Message.Processed();
        message.Sender.OnMessageProcessed(message.Message);
        // The decrement comes last, so the batch stays unfinished until the sender has been
        // notified.
        Interlocked.Decrement(ref this.waitingResponse);
    }
}
