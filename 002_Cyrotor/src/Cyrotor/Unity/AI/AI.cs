using System;
using System.Collections.Generic;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.Threading;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// One loaded AI, as AIManager holds it: loads the AI modules (AIModuleController), routes their
    /// messages (AIMessageController) and runs their jobs on its own scheduler. Its state is what the
    /// game's turn sees: the modules signal the state they reach; while the state is locked, the
    /// last signal waits and is taken when it is unlocked. Unlocked in a new game turn, the AI is
    /// asked to begin it; AskToFinishTheTurn asks it to end the turn.
    /// </summary>
    public class AI
    {
        private readonly object criticalSection = new object();
        private readonly Dictionary<int, AIPlayerExecutionMode> executionModes = new Dictionary<int, AIPlayerExecutionMode>();
        private AIModuleController moduleController;
        private AIMessageController messageController;
        private AISaveRequestController saveRequestController;
        private IGameServer gameServer;
        private Cyrotor.WeakReference<global::Game> game;
        private bool locked;
        private AIState signaledState;
        private int turnBegun = -1;
        private bool askedToFinishTheTurn;
        private Cyrotor.Unity.Event.IEventService eventService;

        public AI(string name)
        {
            this.Name = name;
            this.CurrentState = AIState.None;
            this.signaledState = AIState.None;
        }

        public event EventHandler<AIPlayerExecutionModeChangedEventArgs> AIPlayerExecutionModeChanged;

        public string Name { get; private set; }

        public AIState CurrentState { get; private set; }

        public JobScheduler JobScheduler { get; private set; }

        public JsonController JsonController { get; private set; }

        public AIStreamHolderController StreamHolderController { get; private set; }

        public AISyncContractController SyncContractController { get; private set; }

        /// <summary>
        /// True once no synchronization message waits and no synchronization job runs.
        /// </summary>
        public bool IsAISynchronizationFinished
        {
            get
            {
                AIMessageController controller = this.messageController;
                return controller == null || controller.SynchronizationMessageRepository == null ||
                       (!controller.SynchronizationMessageRepository.NeedRunning() && controller.SynchronizationMessageRepository.AreJobsFinished() &&
                        !controller.SyncMessageRepository.NeedRunning() && controller.SyncMessageRepository.AreJobsFinished());
            }
        }

        /// <summary>
        /// With no module loaded, the AI stays in None, which the game's turn takes as an AI that is
        /// always ready.
        /// </summary>
        public void Load(string[] assembliesPaths, IGameServer gameServer, global::Game game)
        {
            this.gameServer = gameServer;
            this.game = new Cyrotor.WeakReference<global::Game>(game);

            this.JobScheduler = new JobScheduler();
            this.JobScheduler.Initialize();
            this.JsonController = new JsonController();
            this.JsonController.Initialize();
            this.StreamHolderController = new AIStreamHolderController();
            this.StreamHolderController.Initialize();
            this.SyncContractController = new AISyncContractController();
            this.SyncContractController.Initialize();

            this.messageController = new AIMessageController { AI = this };
            this.messageController.Initialize(this.game);
            this.moduleController = new AIModuleController { Name = this.Name, MessageController = this.messageController };
            this.saveRequestController = new AISaveRequestController { AIModuleController = this.moduleController };
            this.saveRequestController.Initialize();
            this.moduleController.Initialize(assembliesPaths);
            this.eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
            if (this.eventService != null)
            {
                this.eventService.EventRaised += this.EventService_EventRaised;
            }

            if (this.moduleController.AIModules.Count > 0)
            {
                this.CurrentState = AIState.WaitingForBeginTurn;
                this.signaledState = AIState.WaitingForBeginTurn;
            }
        }

        public void Update()
        {
            this.saveRequestController.Update();
            this.messageController.UpdateMessages(this.gameServer.CurrentState);
        }

        public void Release()
        {
            this.CurrentState = AIState.Releasing;
            if (this.eventService != null)
            {
                this.eventService.EventRaised -= this.EventService_EventRaised;
                this.eventService = null;
            }

            this.moduleController.Release();
            this.messageController.Release();
            this.saveRequestController.Release();
            this.SyncContractController.Release();
            this.StreamHolderController.Release();
            this.JsonController.Release();
            this.JobScheduler.Release();
            this.CurrentState = AIState.Released;
        }

        /// <summary>
        /// The state a module signals. It is always taken; while locked it only waits for the unlock.
        /// </summary>
        public bool UpdateAIState(Cyrotor.AI.Common.AIState signal)
        {
            lock (this.criticalSection)
            {
                this.signaledState = (AIState)signal;
                if (!this.locked)
                {
                    this.CurrentState = this.signaledState;
                }
            }

            return true;
        }

        public void LockCurrentState()
        {
            lock (this.criticalSection)
            {
                this.locked = true;
            }
        }

        public void UnlockCurrentState()
        {
            lock (this.criticalSection)
            {
                this.locked = false;
                this.CurrentState = this.signaledState;
            }

            global::Game target = this.game != null ? this.game.Target : null;
            if (target != null && target.Turn != this.turnBegun && this.CurrentState != AIState.None && this.CurrentState < AIState.Releasing)
            {
                this.turnBegun = target.Turn;
                this.askedToFinishTheTurn = false;
                this.UpdateAIState(Cyrotor.AI.Common.AIState.WaitingForBeginTurn);
                this.Signal(Cyrotor.AI.Common.AIState.WaitingForBeginTurn);
            }
        }

        /// <summary>
        /// Asked once a turn, when the AI runs it.
        /// </summary>
        public void AskToFinishTheTurn()
        {
            if (this.CurrentState == AIState.Running && !this.askedToFinishTheTurn)
            {
                this.askedToFinishTheTurn = true;
                this.Signal(Cyrotor.AI.Common.AIState.WaitingForEndTurn);
            }
        }

        public void SaveInArchiveAsync(IArchiveJobData archiveJobData)
        {
            this.saveRequestController.SaveInArchiveAsync(archiveJobData);
        }

        public AIPlayerExecutionMode GetAIPlayerExecutionMode(int empireIndex)
        {
            lock (this.executionModes)
            {
                AIPlayerExecutionMode executionMode;
                return this.executionModes.TryGetValue(empireIndex, out executionMode) ? executionMode : AIPlayerExecutionMode.Disabled;
            }
        }

        public void UpdateAIPlayerExecutionMode(int playerEmpireIndex, AIPlayerExecutionMode lastExecutionMode, AIPlayerExecutionMode newExecutionMode)
        {
            lock (this.executionModes)
            {
                this.executionModes[playerEmpireIndex] = newExecutionMode;
            }

            if (this.AIPlayerExecutionModeChanged != null)
            {
                this.AIPlayerExecutionModeChanged(this, new AIPlayerExecutionModeChangedEventArgs(playerEmpireIndex, lastExecutionMode, newExecutionMode));
            }
        }

        public void PostToENFERModule(Message message)
        {
            for (int index = 0; index < this.moduleController.AIModules.Count; index++)
            {
                this.moduleController.AIModules[index].PostToAI(message);
            }
        }

        public void PlayerRepositoryService_OnChange(PlayerRepositoryChangeEventArgs eventArgs)
        {
            Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.AI, "[{0}] Player {1}: {2}.", this.Name, eventArgs.Action, eventArgs.Player);

            // A player bound to an empire tells the modules who plays it: a graphical player is a
            // human, a headless one leaves the empire to the AI.
            if (eventArgs.Action == PlayerRepositoryChangeAction.Add)
            {
                this.PostToENFERModule(new ChangePlayerStateMessage(eventArgs.Player.Empire.Index, eventArgs.Player.Type == PlayerType.Graphical));
            }
        }

        /// <summary>
        /// Each game event goes to every module on the AI's scheduler (ForwardGameEventSyncJob), through the sync
        /// contract that the modules registered for its type; an event of a type with no contract goes nowhere.
        /// </summary>
        private void EventService_EventRaised(object sender, Cyrotor.Unity.Event.EventRaisedEventArgs eventArgs)
        {
            for (int index = 0; index < this.moduleController.AIModules.Count; index++)
            {
                this.JobScheduler.Register(new ForwardGameEventSyncJob { GameEvent = eventArgs.RaisedEvent, ContractController = this.SyncContractController, AIModule = this.moduleController.AIModules[index] });
            }
        }

        private void Signal(Cyrotor.AI.Common.AIState state)
        {
            for (int index = 0; index < this.moduleController.AIModules.Count; index++)
            {
                this.moduleController.AIModules[index].PostToAI(new AISignalMessage { Signal = state });
            }
        }
    }
}
