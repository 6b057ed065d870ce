// Stand-in for the AI itself (the AI modules of the AI plug-in assemblies): a plain AI that keeps no
// snapshot and takes no decision. Asked by the game to begin a turn, it begins it and runs; asked to finish
// the turn, its players end their turn. Told who plays an empire, it takes the empire (Main) or leaves it.
using System.Collections.Generic;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using UnityEngine;

namespace Cyrotor.AI
{
    public class EndTurnModule : Module
    {
        private readonly Dictionary<int, AIPlayerExecutionMode> executionModes = new Dictionary<int, AIPlayerExecutionMode>();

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
            this.executionModes.TryGetValue(empireIndex, out lastExecutionMode);
            this.executionModes[empireIndex] = executionMode;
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
}
