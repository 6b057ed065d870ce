/*
 * Holds one AI evaluation of a diplomatic contract option (empire, option index, score, annotation
 * strings and the terms that were scored) and checks whether a live option still matches those
 * scored terms. SetEvaluation fills every field in one call. MatchOption compares the option
 * index, the term count, and each term's empire indices, definition name and exchange payload.
 */
using Cyrotor.AI.Common.DataStructure;
using System;

public class AIContractEvaluation
{
	public AIContractEvaluation() { }

	public int EmpireIndex { get; private set; }

	public int OptionIndex { get; private set; }

	public float Evaluation { get; private set; }

	public string[] EvaluationAnnotation { get; private set; }

	public TermData[] EvaluatedTerms { get; private set; }

	public void SetEvaluation(int empireIndex, int optionIndex, float evaluation, string[] evaluationAnnotation, TermData[] evaluatedTerms)
	{
		this.EmpireIndex = empireIndex;
		this.OptionIndex = optionIndex;
		this.Evaluation = evaluation;
		this.EvaluationAnnotation = evaluationAnnotation;
		this.EvaluatedTerms = evaluatedTerms;
	}

	/// <summary>
	/// Returns true only if the index and term count agree and every option term finds at least one
	/// scored entry with the same provider, receiver and definition name. For resource, technology
	/// and star system exchanges, the amount or name or GUID must also be equal. Matching is not
	/// one-to-one, so one scored entry may satisfy several option terms. Example: option 3 has two
	/// terms and the evaluation holds two entries, but a resource entry for 50 against a term for
	/// 40 makes it return false.
	/// </summary>
	public bool MatchOption(DiplomaticOption option)
	{
		if (option.Index != this.OptionIndex)
			return false;

		if (option.Terms.Count != this.EvaluatedTerms.Length)
			return false;

		for (int index = 0; index < option.Terms.Count; index++)
		{
			bool match = false;
			DiplomaticTerm term = option.Terms[index];

			if (this.EvaluatedTerms != null && this.EvaluatedTerms.Length > 0)
				for (int subIndex = 0; subIndex < this.EvaluatedTerms.Length; subIndex++)
				{
					TermData termData = this.EvaluatedTerms[subIndex];
					if (term.EmpireWhichProvides.Index != termData.EmpireWhichProvidesIndex
					    || term.EmpireWhichReceives.Index != termData.EmpireWhichReceivesIndex || term.Definition.Name != termData.TermDefinitionReference)
						continue;

					// The Is*ExchangeTerm flags on the scored entry choose which payload is
					// compared. If the live term is of a different subclass, the cast yields null
					// and the entry is skipped.
					if (termData.IsResourceExchangeTerm)
					{
						DiplomaticTermResourceExchange pendingTermResourceExchange = term as DiplomaticTermResourceExchange;
						if (pendingTermResourceExchange == null || termData.ResourceName != pendingTermResourceExchange.ResourceName || termData.ResourceAmount != pendingTermResourceExchange.Amount)
							continue;
					}
					else if (termData.IsTechnologyExchangeTerm)
					{
						DiplomaticTermTechnologyExchange pendingTermTechnologyExchange = term as DiplomaticTermTechnologyExchange;
						if (pendingTermTechnologyExchange == null || termData.TechnologyName != pendingTermTechnologyExchange.TechnologyDefinition.Name)
							continue;
					}
					else if (termData.IsSystemExchangeTerm)
					{
						DiplomaticTermStarSystemExchange pendingTermStarSystemExchange = term as DiplomaticTermStarSystemExchange;
						if (pendingTermStarSystemExchange == null || termData.SystemGuid != pendingTermStarSystemExchange.ColonizedStarSystemGUID)
							continue;
					}

					// The scan does not stop after a hit; one hit is enough for this option term.
					match = true;
				}

			if (!match)
				return false;
		}

		return true;
	}
}
