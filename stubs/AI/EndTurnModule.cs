// Stand-in for the AI itself (the AI modules of the AI plug-in assemblies): a plain AI that keeps no
// snapshot and takes no decision. Asked by the game to begin a turn, it begins it and runs; asked to finish
// the turn, its players end their turn. Told who plays an empire, it takes the empire (Main) or leaves it.
// Told that one of its empires sets up a battle (the game's EventBattleSetup), it submits that empire's
// set-up as the game made it, with the play its group already has.
using System.Collections.Generic;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Contract;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.IO.Sync;
using UnityEngine;

namespace Cyrotor.AI
{
    public class EndTurnModule : Module
    {
        private readonly Dictionary<int, AIPlayerExecutionMode> executionModes = new Dictionary<int, AIPlayerExecutionMode>();

        public override void Initialize()
        {
            this.SendToGame(new GameEventSyncContractMessage
            {
                TypeId = "EventBattleSetup",
                AIType = typeof(BattleSetupSnapshot),
                ContractSpecifications = new List<SnapshotSpecification>
                {
                    new SnapshotSpecification { SnapshotMember = "EmpireIndex", GameplayMember = "Empire.Index", Flags = SyncContract.SynchronizationTypeFlag.Main },
                    new SnapshotSpecification { SnapshotMember = "EncounterGuid", GameplayMember = "Encounter.GUID", Flags = SyncContract.SynchronizationTypeFlag.Main },
                },
            });
        }

        protected internal override void OnMessagePosted(Message message)
        {
            ChangePlayerStateMessage changePlayerState = message as ChangePlayerStateMessage;
            if (changePlayerState != null)
            {
                changePlayerState.Process();
                this.ChangeExecutionMode(changePlayerState.EmpireIndex, changePlayerState.IsHuman ? AIPlayerExecutionMode.Disabled : AIPlayerExecutionMode.Main);
                changePlayerState.Done();
                return;
            }

            ExecuteEventSyncContractMessage gameEvent = message as ExecuteEventSyncContractMessage;
            if (gameEvent != null)
            {
                gameEvent.Process();
                gameEvent.AIInstance = new BattleSetupSnapshot();
                gameEvent.Processed();
                return;
            }

            AISignalMessage signal = message as AISignalMessage;
            if (signal == null)
            {
                base.OnMessagePosted(message);
                return;
            }

            signal.Process();
            signal.Acknowledge = true;
            signal.Processed();
            signal.State = MessageState.Released;
            switch (signal.Signal)
            {
                case AIState.WaitingForBeginTurn:
                    this.Reach(AIState.ExecutingBeginTurn);
                    this.Reach(AIState.Running);
                    break;

                case AIState.WaitingForEndTurn:
                    this.Log(LogType.Log, "The players end their turn.");
                    this.Reach(AIState.WaitingForEndTurn);
                    break;
            }
        }

        /// <summary>
        /// The game filled the battle's snapshot: the AI's empire submits its set-up.
        /// </summary>
        protected internal override void OnMessageDone(Message message)
        {
            BattleSetupSnapshot battle = (message as ExecuteEventSyncContractMessage)?.AIInstance as BattleSetupSnapshot;
            AIPlayerExecutionMode executionMode;
            lock (this.executionModes)
            {
                this.executionModes.TryGetValue(battle != null ? battle.EmpireIndex : -1, out executionMode);
            }

            if (executionMode == AIPlayerExecutionMode.Main)
            {
                this.SendToGame(new OrderSubmitEncounterContenderSetupMessage { EmpireIndex = battle.EmpireIndex, EncounterGuid = battle.EncounterGuid });
            }

            base.OnMessageDone(message);
        }

        private void ChangeExecutionMode(int empireIndex, AIPlayerExecutionMode executionMode)
        {
            AIPlayerExecutionMode lastExecutionMode;
            lock (this.executionModes)
            {
                this.executionModes.TryGetValue(empireIndex, out lastExecutionMode);
                this.executionModes[empireIndex] = executionMode;
            }

            this.SendToGame(new AIPlayerExecutionModeChangeMessage { PlayerEmpireIndex = empireIndex, LastExecutionMode = lastExecutionMode, NewExecutionMode = executionMode });
        }

        private void Reach(AIState state)
        {
            AISignalMessage signal = new AISignalMessage { Signal = state };
            this.SendToGame(signal);
            if (!signal.Acknowledge)
            {
                this.Log(LogType.Warning, string.Format("The game did not take the state {0}.", state));
            }
        }
    }

    /// <summary>
    /// A battle that one of the game's empires sets up.
    /// </summary>
    public class BattleSetupSnapshot
    {
        public int EmpireIndex { get; set; }

        public ulong EncounterGuid { get; set; }
    }
}
