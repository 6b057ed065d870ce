/*
 * Event arguments that carry a single AISuggestTermsEvaluation to handlers.
 */
using System;

public class AISuggestTermsReceivedEventArgs : EventArgs
{
	public AISuggestTermsReceivedEventArgs(AISuggestTermsEvaluation evaluation)
	{
		this.Evaluation = evaluation;
	}

	public AISuggestTermsEvaluation Evaluation { get; private set; }
}
