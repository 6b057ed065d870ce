/*
 * Routes messages arriving from AI modules either into per-kind repositories or straight into the
 * AI, and decides on each update which repositories may start their queued jobs. Initialize builds
 * six repositories and hands each the game reference and the AI, so the AI property must be set
 * before Initialize runs. MessageReceived only queues most messages; UpdateMessages starts their
 * jobs later, according to the server's turn state, and holds new work back while earlier jobs are
 * still running. Signal and execution-mode messages skip the repositories and are handled on the
 * spot. Release tears the repositories down and drops the AI reference.
 */
using System;
using Cyrotor.AI;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Flags = Cyrotor.Diagnostics.Flags;

public class AIMessageController
{
    #region Selectors

    /// <summary>
    /// Must be assigned before Initialize, which copies it into every repository; the logging
    /// handler, UpdateMessages and the two direct handlers also read it.
    /// </summary>
    public Cyrotor.Unity.AI.AI AI { get; set; }

    public Cyrotor.WeakReference<Game> Game { get; private set; }

    public AIOrderMessageRepository OrderMessageRepository { get; private set; }

    public AISynchronizationMessageRepository SynchronizationMessageRepository { get; private set; }

    public AISyncMessageRepository SyncMessageRepository { get; private set; }

    public AILoadRequestMessageRepository LoadRequestMessageRepository { get; set; }

    public AIDiplomaticContractRequestMessageRepository DiplomaticContractMessageRepository { get; set; }

    public AIDiplomaticContractTermsCollectionChangeRequestMessageRepository DiplomaticContractTermsCollectionChangeMessageRepository { get; set; }

    #endregion

    #region Methodes

    /// <summary>
    /// Creates the repositories one after another, giving each its references before its own
    /// Initialize is called.
    /// </summary>
    public void Initialize(Cyrotor.WeakReference<Game> game)
    {
        this.Game = game;

        this.OrderMessageRepository = new AIOrderMessageRepository();
        this.OrderMessageRepository.Game = this.Game;
        this.OrderMessageRepository.AI = this.AI;
        this.OrderMessageRepository.Initialize();

        this.SynchronizationMessageRepository = new AISynchronizationMessageRepository();
        this.SynchronizationMessageRepository.Game = this.Game;
        this.SynchronizationMessageRepository.AI = this.AI;
        this.SynchronizationMessageRepository.Initialize();

        this.SyncMessageRepository = new AISyncMessageRepository();
        this.SyncMessageRepository.AI = this.AI;
        this.SyncMessageRepository.Game = this.Game;
        this.SyncMessageRepository.Initialize();

        // The load-request repository receives only the AI, not the game reference.
        this.LoadRequestMessageRepository = new AILoadRequestMessageRepository();
        this.LoadRequestMessageRepository.AI = this.AI;
        this.LoadRequestMessageRepository.Initialize();

        this.DiplomaticContractMessageRepository = new AIDiplomaticContractRequestMessageRepository();
        this.DiplomaticContractMessageRepository.Game = this.Game;
        this.DiplomaticContractMessageRepository.AI = this.AI;
        this.DiplomaticContractMessageRepository.Initialize();

        this.DiplomaticContractTermsCollectionChangeMessageRepository = new AIDiplomaticContractTermsCollectionChangeRequestMessageRepository();
        this.DiplomaticContractTermsCollectionChangeMessageRepository.Game = this.Game;
        this.DiplomaticContractTermsCollectionChangeMessageRepository.AI = this.AI;
        this.DiplomaticContractTermsCollectionChangeMessageRepository.Initialize();
    }

    /// <summary>
    /// Dispatches by runtime type with successive 'as' casts, and the first matching branch
    /// returns, so a message matching several types goes to the earliest one. Queued kinds do not
    /// call sender.OnMessageProcessed here.
    /// </summary>
    public void MessageReceived(ModuleProxy sender, Message message)
    {
        GameStateSyncMessage gameStateSyncMessage = message as GameStateSyncMessage;
        if (gameStateSyncMessage != null)
        {
            this.SynchronizationMessageRepository.RegisterMessage(new AIMessageHolder<GameStateSyncMessage>(sender, gameStateSyncMessage));
            return;
        }

        ActionMessage actionMessage = message as ActionMessage;
        if (actionMessage != null)
        {
            this.OrderMessageRepository.RegisterMessage(new AIMessageHolder<ActionMessage>(sender, actionMessage));
            return;
        }

        LoadContentRequestMessage loadContentRequestMessage = message as LoadContentRequestMessage;
        if (loadContentRequestMessage != null)
        {
            this.LoadRequestMessageRepository.RegisterMessage(new AIMessageHolder<LoadContentRequestMessage>(sender, loadContentRequestMessage));
            return;
        }

        // Signals are applied at once on the calling thread, and the sender is told the message is
        // processed before returning.
        AISignalMessage aISignalMessage = message as AISignalMessage;
        if (aISignalMessage != null)
        {
            this.ProcessAISignalMessage(aISignalMessage);
            sender.OnMessageProcessed(message);
            return;
        }

        // Execution-mode changes take the same immediate path as signals.
        AIPlayerExecutionModeChangeMessage aIPlayerExecutionModeChangeMessage = message as AIPlayerExecutionModeChangeMessage;
        if (aIPlayerExecutionModeChangeMessage != null)
        {
            this.ProcessAIPlayerExecutionModeChangeMessage(aIPlayerExecutionModeChangeMessage);
            sender.OnMessageProcessed(message);
            return;
        }

        CreateDiplomaticContractMessage createDiplomaticContractMessage = message as CreateDiplomaticContractMessage;
        if (createDiplomaticContractMessage != null)
        {
            this.DiplomaticContractMessageRepository.RegisterMessage(new AIMessageHolder<CreateDiplomaticContractMessage>(sender, createDiplomaticContractMessage));
            return;
        }

        ChangeDiplomaticContractTermsCollectionMessage changeDiplomaticContractTermsCollectioMessage = message as ChangeDiplomaticContractTermsCollectionMessage;
        if (changeDiplomaticContractTermsCollectioMessage != null)
        {
            this.DiplomaticContractTermsCollectionChangeMessageRepository.RegisterMessage(new AIMessageHolder<ChangeDiplomaticContractTermsCollectionMessage>(sender, changeDiplomaticContractTermsCollectioMessage));
            return;
        }

        SyncMessage syncMessage = message as SyncMessage;
        if (syncMessage != null)
        {
            this.SyncMessageRepository.RegisterMessage(new AIMessageHolder<SyncMessage>(sender, syncMessage));
            return;
        }

        // Reached only when no branch matched; the message is logged and otherwise dropped, with
        // no OnMessageProcessed call.
        Cyrotor.Diagnostics.LogError("Unknown message type {0}", message.GetType().ToString());
    }

    /// <summary>
    /// Forwards a module's log entry to the game diagnostics under the AI flag and prefixes the AI
    /// name in brackets, e.g. an AI named Bot logging 'x' becomes '[Bot] x'.
    /// </summary>
    public void DiagnosticsMessageLogged(LogEntry logMessage)
    {
        Cyrotor.Diagnostics.LogInternal(logMessage.Type, Flags.AI, "[" + this.AI.Name + "] " + logMessage.Message, logMessage.StackFrames, true, logMessage.ThreadName, logMessage.IndentLevel);
    }

    public void PrismMessageSended(PrismPerformanceEntry prismPerformanceMessage)
    {
        Cyrotor.Diagnostics.PrismMessageSendInternal(prismPerformanceMessage);
    }

    /// <summary>
    /// Load requests run whatever the turn state: they start whenever their previous jobs are done
    /// and more are pending. All other work is gated, and if any relevant repository still has jobs
    /// running the method returns without starting anything.
    /// </summary>
    public void UpdateMessages(Cyrotor.Unity.Framework.FiniteState serverState)
    {
        if (this.LoadRequestMessageRepository.NeedRunning() && this.LoadRequestMessageRepository.AreJobsFinished())
        {
            this.LoadRequestMessageRepository.StartMessageJobs();
        }

        this.AI.StreamHolderController.CheckUsedStream();

        // In the AI sync state only the two synchronization repositories gate progress, so
        // unfinished order or diplomatic jobs do not block sync work; in every other state all
        // five non-load repositories must be idle. For example, in Turn_Main with one
        // synchronization job unfinished, no order job starts on that call.
        if (serverState is GameServerState_Turn_AI_Sync)
        {
            if (!this.SynchronizationMessageRepository.AreJobsFinished() ||
                !this.SyncMessageRepository.AreJobsFinished())
            {
                return;
            }
        }
        else if (!this.OrderMessageRepository.AreJobsFinished() ||
                 !this.SynchronizationMessageRepository.AreJobsFinished() ||
                 !this.SyncMessageRepository.AreJobsFinished() ||
                 !this.DiplomaticContractMessageRepository.AreJobsFinished() ||
                 !this.DiplomaticContractTermsCollectionChangeMessageRepository.AreJobsFinished())
        {
            return;
        }

        // Main and Finished turn states start order and diplomatic jobs; a state other than these
        // and the two AI states starts nothing beyond the load requests.
        if (serverState is GameServerState_Turn_Main || serverState is GameServerState_Turn_Finished)
        {
            if (this.OrderMessageRepository.NeedRunning())
            {
                this.OrderMessageRepository.StartMessageJobs();
            }

            if (this.DiplomaticContractMessageRepository.NeedRunning())
            {
                this.DiplomaticContractMessageRepository.StartMessageJobs();
            }

            if (this.DiplomaticContractTermsCollectionChangeMessageRepository.NeedRunning())
            {
                this.DiplomaticContractTermsCollectionChangeMessageRepository.StartMessageJobs();
            }
        }
        else if (serverState is GameServerState_Turn_AI_Sync || serverState is GameServerState_Turn_AI_Begin)
        {
            // AI sync and AI begin states start only the synchronization repositories, each one
            // only if it has pending work.
            if (this.SynchronizationMessageRepository.NeedRunning())
            {
                this.SynchronizationMessageRepository.StartMessageJobs();
            }

            if (this.SyncMessageRepository.NeedRunning())
            {
                this.SyncMessageRepository.StartMessageJobs();
            }
        }
    }

    /// <summary>
    /// The null checks make a second call harmless, and each repository is released and then
    /// dropped. AI is cleared last, so it must be assigned again before the logging handler or
    /// UpdateMessages are used.
    /// </summary>
    public void Release()
    {
        if (this.SynchronizationMessageRepository != null)
        {
            this.SynchronizationMessageRepository.Release();
            this.SynchronizationMessageRepository = null;
        }

        if (this.SyncMessageRepository != null)
        {
            this.SyncMessageRepository.Release();
            this.SyncMessageRepository = null;
        }

        if (this.OrderMessageRepository != null)
        {
            this.OrderMessageRepository.Release();
            this.OrderMessageRepository = null;
        }

        if (this.LoadRequestMessageRepository != null)
        {
            this.LoadRequestMessageRepository.Release();
            this.LoadRequestMessageRepository = null;
        }

        if (this.DiplomaticContractMessageRepository != null)
        {
            this.DiplomaticContractMessageRepository.Release();
            this.DiplomaticContractMessageRepository = null;
        }

        if (this.DiplomaticContractTermsCollectionChangeMessageRepository != null)
        {
            this.DiplomaticContractTermsCollectionChangeMessageRepository.Release();
            this.DiplomaticContractTermsCollectionChangeMessageRepository = null;
        }

        this.AI = null;
    }

    /// <summary>
    /// Process and Processed bracket the work, and the message's acknowledgement is whatever
    /// UpdateAIState returns for the signal.
    /// </summary>
    private void ProcessAISignalMessage(AISignalMessage aiSignalMessage)
    {
        aiSignalMessage.Process();

        aiSignalMessage.Acknowledge = this.AI.UpdateAIState(aiSignalMessage.Signal);

        aiSignalMessage.Processed();
    }

    /// <summary>
    /// The AI receives the empire index together with both the previous and the new execution mode.
    /// </summary>
    private void ProcessAIPlayerExecutionModeChangeMessage(AIPlayerExecutionModeChangeMessage message)
    {
        message.Process();

        this.AI.UpdateAIPlayerExecutionMode(message.PlayerEmpireIndex, message.LastExecutionMode, message.NewExecutionMode);

        message.Processed();
    }

    #endregion
}
