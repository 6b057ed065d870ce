// Stand-in for the AI itself (the AI modules of the AI plug-in assemblies): a plain AI. Asked by the game to
// begin a turn, it begins it and runs; asked to finish the turn, its players end their turn. Told who plays an
// empire, it takes the empire (Main) or leaves it. Its one decision: the game forwards the events of the
// contracts and forced truces (sync contracts on EventDiplomaticContractStateChange and EventForceTruceProposed),
// and the AI signs each contract proposed to an empire it plays and accepts each forced truce, through the
// game's own orders; the game then sets aside (Ignored) a signature that the option's terms can no longer bear.
// Told that one of its empires sets up a battle (the game's EventBattleSetup), it submits that empire's
// set-up as the game made it, with the play its group already has; told that one sets up a ground battle (the game's
// EventGroundBattleSetup), it selects for that empire's side the strategy that the battle already holds for it.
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
            this.SendToGame(EndTurnModule.EventSyncContract("EventDiplomaticContractStateChange", typeof(ContractSnapshot), "DiplomaticContract.GUID:Guid", "DiplomaticContract.State:State", "Empire.Index:EmpireIndex", "DiplomaticContract.EmpireWhichReceives.Index:EmpireWhichReceivesIndex"));
            this.SendToGame(EndTurnModule.EventSyncContract("EventForceTruceProposed", typeof(ForceTruceSnapshot), "WarInstanceGUID:Guid", "Empire.Index:EmpireIndex"));
            this.SendToGame(EndTurnModule.EventSyncContract("EventBattleSetup", typeof(BattleSetupSnapshot), "Empire.Index:EmpireIndex", "Encounter.GUID:EncounterGuid"));
            this.SendToGame(EndTurnModule.EventSyncContract("EventGroundBattleSetup", typeof(GroundBattleSetupSnapshot), "Empire.Index:EmpireIndex", "GroundBattle.GUID:GroundBattleGuid",
                "GroundBattle.AttackerEmpire.Index:AttackerEmpireIndex", "GroundBattle.AttackerStrategy:AttackerStrategy", "GroundBattle.DefenderStrategy:DefenderStrategy"));
        }

        /// <summary>
        /// A forwarded game event, once the game has filled its snapshot: a contract proposed to an empire that the AI
        /// plays is signed (option 0), a forced truce proposed to one is accepted, a battle that one sets up gets its set-up.
        /// </summary>
        protected internal override void OnMessageDone(Message message)
        {
            ExecuteEventSyncContractMessage forwarded = message as ExecuteEventSyncContractMessage;
            ContractSnapshot contract = forwarded != null ? forwarded.AIInstance as ContractSnapshot : null;
            ForceTruceSnapshot truce = forwarded != null ? forwarded.AIInstance as ForceTruceSnapshot : null;
            BattleSetupSnapshot battle = forwarded != null ? forwarded.AIInstance as BattleSetupSnapshot : null;
            GroundBattleSetupSnapshot groundBattle = forwarded != null ? forwarded.AIInstance as GroundBattleSetupSnapshot : null;
            if (contract != null && this.Plays(contract.EmpireIndex) && contract.State == "Proposed" && contract.EmpireIndex == contract.EmpireWhichReceivesIndex)
            {
                this.SendToGame(new OrderMessage { EmpireIndex = contract.EmpireIndex, OrderAuthenticationPath = "GameClient/OrderChangeDiplomaticContractState", Parameters = new object[] { contract.Guid, 3, 0 } });
            }
            else if (truce != null && this.Plays(truce.EmpireIndex))
            {
                this.SendToGame(new OrderMessage { EmpireIndex = truce.EmpireIndex, OrderAuthenticationPath = "GameClient/OrderAnswerForceTruce", Parameters = new object[] { truce.Guid, 2 } });
            }
            else if (battle != null && this.Plays(battle.EmpireIndex))
            {
                this.SendToGame(new OrderSubmitEncounterContenderSetupMessage { EmpireIndex = battle.EmpireIndex, EncounterGuid = battle.EncounterGuid });
            }
            else if (groundBattle != null && this.Plays(groundBattle.EmpireIndex))
            {
                bool attacker = groundBattle.EmpireIndex == groundBattle.AttackerEmpireIndex;
                this.SendToGame(new OrderMessage { EmpireIndex = groundBattle.EmpireIndex, OrderAuthenticationPath = attacker ? "GameClient/OrderGroundBattleSelectAttackerStrategy" : "GameClient/OrderGroundBattleSelectDefenderStrategy",
                    Parameters = new object[] { groundBattle.GroundBattleGuid, attacker ? groundBattle.AttackerStrategy : groundBattle.DefenderStrategy } });
            }

            base.OnMessageDone(message);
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

            ExecuteEventSyncContractMessage forwarded = message as ExecuteEventSyncContractMessage;
            if (forwarded != null)
            {
                forwarded.Process();
                string eventName = forwarded.GameplayType.Name;
                forwarded.AIInstance = eventName == "EventForceTruceProposed" ? new ForceTruceSnapshot() : eventName == "EventBattleSetup" ? new BattleSetupSnapshot()
                    : eventName == "EventGroundBattleSetup" ? new GroundBattleSetupSnapshot() : (object)new ContractSnapshot();
                forwarded.Processed();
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

        private bool Plays(int empireIndex)
        {
            AIPlayerExecutionMode executionMode;
            lock (this.executionModes)
            {
                return this.executionModes.TryGetValue(empireIndex, out executionMode) && executionMode == AIPlayerExecutionMode.Main;
            }
        }

        /// <summary>
        /// Asks the game to forward the events of the type named typeId, each member given as "GameplayMember:SnapshotMember".
        /// </summary>
        private static GameEventSyncContractMessage EventSyncContract(string typeId, System.Type aiType, params string[] members)
        {
            List<SnapshotSpecification> specifications = new List<SnapshotSpecification>();
            foreach (string member in members)
            {
                string[] names = member.Split(':');
                specifications.Add(new SnapshotSpecification { GameplayMember = names[0], SnapshotMember = names[1], Flags = SyncContract.SynchronizationTypeFlag.Main });
            }

            return new GameEventSyncContractMessage { TypeId = typeId, AIType = aiType, ContractSpecifications = specifications };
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
    /// What the AI keeps of a contract's change of state, for one of its two empires (EmpireIndex).
    /// </summary>
    public class ContractSnapshot
    {
        public ulong Guid { get; set; }

        public string State { get; set; }

        public int EmpireIndex { get; set; }

        public int EmpireWhichReceivesIndex { get; set; }
    }

    /// <summary>
    /// A forced truce proposed to the empire at EmpireIndex in the war Guid.
    /// </summary>
    public class ForceTruceSnapshot
    {
        public ulong Guid { get; set; }

        public int EmpireIndex { get; set; }
    }

    /// <summary>
    /// A battle that one of the game's empires sets up.
    /// </summary>
    public class BattleSetupSnapshot
    {
        public int EmpireIndex { get; set; }

        public ulong EncounterGuid { get; set; }
    }

    /// <summary>
    /// A ground battle that one of the game's empires sets up, with the strategy that each side holds.
    /// </summary>
    public class GroundBattleSetupSnapshot
    {
        public int EmpireIndex { get; set; }

        public ulong GroundBattleGuid { get; set; }

        public int AttackerEmpireIndex { get; set; }

        public string AttackerStrategy { get; set; }

        public string DefenderStrategy { get; set; }
    }
}
