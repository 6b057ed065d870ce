/*
 * Event arguments reporting that an AI player's execution mode changed, with the empire index and
 * the previous and new modes. Unlike the evaluation event args, all three properties have public
 * setters.
 */
using Cyrotor.AI.Common;
using System;

public class AIPlayerExecutionModeChangedEventArgs : EventArgs
{
	public AIPlayerExecutionModeChangedEventArgs(int playerEmpireIndex, AIPlayerExecutionMode lastExecutionMode, AIPlayerExecutionMode newExecutionMode)
	{
		this.PlayerEmpireIndex = playerEmpireIndex;
		this.LastExecutionMode = lastExecutionMode;
		this.NewExecutionMode = newExecutionMode;
	}

	public int PlayerEmpireIndex { get; set; }

	public AIPlayerExecutionMode LastExecutionMode { get; set; }

	public AIPlayerExecutionMode NewExecutionMode { get; set; }
}
