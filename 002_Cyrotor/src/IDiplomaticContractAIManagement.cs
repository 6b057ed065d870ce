/*
 * Takes one empire's evaluation of an option index, with annotations, evaluated terms, a success
 * flag for suggested terms, and their separate evaluation.
 */
using Cyrotor.AI.Common.DataStructure;

public interface IDiplomaticContractAIManagement
{
	void Evaluate(Empire empireWhichEvaluates, int optionIndex, float evaluation, string[] evaluationAnnotation, TermData[] evaluatedTerms, bool suggestTermsSucceed, float suggestedTermsEvaluation, TermData[] suggestTerms);
}
