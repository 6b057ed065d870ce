/*
 * Extends a contract evaluation with a success flag for AI term suggestions. SetTermSuggestion
 * stores the flag and records the suggested terms through SetEvaluation, with no annotation.
 */
using Cyrotor.AI.Common.DataStructure;

public class AISuggestTermsEvaluation : AIContractEvaluation
{
	public AISuggestTermsEvaluation() { }

	public bool Success { get; private set; }

	public void SetTermSuggestion(int index, int optionIndex, bool suggestTermSucceed, float suggestedTermsEvaluation, TermData[] suggestedTerms)
	{
		this.Success = suggestTermSucceed;
		this.SetEvaluation(index, optionIndex, suggestedTermsEvaluation, null, suggestedTerms);
	}
}
