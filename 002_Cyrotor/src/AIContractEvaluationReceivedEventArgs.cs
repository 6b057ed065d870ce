/*
 * Event arguments that carry a single AIContractEvaluation to handlers.
 */
using System;

public class AIContractEvaluationReceivedEventArgs : EventArgs
{
	public AIContractEvaluationReceivedEventArgs(AIContractEvaluation evaluation)
	{
		this.Evaluation = evaluation;
	}

	public AIContractEvaluation Evaluation { get; private set; }
}
