/*
 * Turns AI-proposed term data into diplomatic term changes against the first option of a live
 * contract, and builds concrete diplomatic terms from that data. ProcessTermChanges diffs the
 * pending terms with the proposed ones. GenerateDiplomaticTerm validates option and empire
 * indices, looks up definitions in the given databases and instantiates the matching term
 * subclass.
 */
using Cyrotor;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public static class DiplomacyAIHelpers
{
	/// <summary>
	/// Produces removals first, then additions. A plain term is kept when the proposal holds a
	/// non-exchange entry with the same definition name. Exchange entries never count as kept, so
	/// pending exchange terms are removed and proposed exchange entries are always added. Example:
	/// pending {Peace, ResourceExchange}, proposed {Peace, ResourceExchange gold 30} gives
	/// Remove(ResourceExchange) and Add(gold 30).
	/// </summary>
	public static List<DiplomaticTermChange> ProcessTermChanges(DiplomaticContract diplomaticContract, Empire empireWhichProposes, TermData[] terms, IDatabase<ForeignAffairsConstructibleElement> diplomaticTermDefinitionDatabase, IDatabase<ScienceConstructibleElement> technologyDefinitionDatabase)
	{
		// The counterpart is whichever side of the contract is not the proposing empire, matched
		// by index.
		Empire otherEmpire = (empireWhichProposes.Index == diplomaticContract.EmpireWhichProposes.Index ? diplomaticContract.EmpireWhichReceives : diplomaticContract.EmpireWhichProposes);
		List<DiplomaticTermChange> result = new List<DiplomaticTermChange>();
		// Only option 0 is diffed, and removals are issued against option 0.
		DiplomaticOption option = diplomaticContract.Options[0];

		for (int i = 0; i < option.Terms.Count; i++)
		{
			DiplomaticTerm pendingTerm = option.Terms[i];
			bool termStillPresent = false;

			for (int j = 0; j < terms.Length; j++)
			{
				TermData term = terms[j];
				if (term.TermDefinitionReference == pendingTerm.Definition.Name && !term.IsResourceExchangeTerm && !term.IsTechnologyExchangeTerm && !term.IsSystemExchangeTerm)
					termStillPresent = true;
			}

			if (termStillPresent)
				continue;

			result.Add(DiplomaticTermChange.Remove(pendingTerm.Index, 0));
		}

		for (int i = 0; i < terms.Length; i++)
		{
			var term = terms[i];
			bool mustAdd = true;

			for (int j = 0; j < option.Terms.Count; j++)
			{
				DiplomaticTerm pendingTerm = option.Terms[j];
				if (pendingTerm.Definition.Name == term.TermDefinitionReference && !term.IsResourceExchangeTerm && !term.IsTechnologyExchangeTerm && !term.IsSystemExchangeTerm)
					mustAdd = false;
			}

			if (!mustAdd)
				continue;

			// Entries that fail validation or lookup give null and are left out, so the result can
			// hold fewer additions than the proposal.
			var diplomaticTerm = GenerateDiplomaticTerm(diplomaticContract, empireWhichProposes, otherEmpire, terms[i], diplomaticTermDefinitionDatabase, technologyDefinitionDatabase);
			if (diplomaticTerm != null)
				result.Add(DiplomaticTermChange.Add(diplomaticTerm, term.OptionIndex));
		}

		return result;
	}

	/// <summary>
	/// Returns null, after logging, when the option index is out of range, when the provider or
	/// receiver is neither of the two empires, or when the definition or technology name is not in
	/// its database. Otherwise it calls the definition's InstantiateTerm overload for the term
	/// kind.
	/// </summary>
	private static DiplomaticTerm GenerateDiplomaticTerm(DiplomaticContract diplomaticContract, Empire empireWhichProposes, Empire otherEmpire, TermData term, IDatabase<ForeignAffairsConstructibleElement> diplomaticTermDefinitionDatabase, IDatabase<ScienceConstructibleElement> technologyDefinitionDatabase)
	{
		if (term.OptionIndex < 0 || term.OptionIndex >= diplomaticContract.Options.Count)
		{
			Diagnostics.LogError("Invalid option index {0}.", term.OptionIndex);
			return null;
		}
		if (term.EmpireWhichProvidesIndex != empireWhichProposes.Index && term.EmpireWhichProvidesIndex != otherEmpire.Index)
		{
			Diagnostics.LogError("Invalid empire index {0}.", term.EmpireWhichProvidesIndex);
			return null;
		}

		// Provider and receiver may both resolve to the same empire; only membership in the pair
		// is checked.
		Empire empireWhichProvides = (term.EmpireWhichProvidesIndex == empireWhichProposes.Index ? empireWhichProposes : otherEmpire);

		if (term.EmpireWhichReceivesIndex != empireWhichProposes.Index && term.EmpireWhichReceivesIndex != otherEmpire.Index)
		{
			Diagnostics.LogError("Invalid empire index {0}.", term.EmpireWhichReceivesIndex);
			return null;
		}

		Empire empireWhichReceives = (term.EmpireWhichReceivesIndex == empireWhichProposes.Index ? empireWhichProposes : otherEmpire);

		ForeignAffairsConstructibleElement diplomaticTermDefinitionDatumElement;
		if (!diplomaticTermDefinitionDatabase.TryGetValue(term.TermDefinitionReference, out diplomaticTermDefinitionDatumElement))
		{
			Diagnostics.LogError("Can't retrieve diplomatic term definition {0}.", term.TermDefinitionReference);
			return null;
		}

		DiplomaticTermDefinition termDefinition = diplomaticTermDefinitionDatumElement as DiplomaticTermDefinition;
		// Exchange flags are tested in the order resource, technology, star system, and the first
		// set flag decides the branch.
		if (term.IsResourceExchangeTerm)
		{
			DiplomaticTermResourceExchangeDefinition resourceExchangeDefinition = termDefinition as DiplomaticTermResourceExchangeDefinition;
			return resourceExchangeDefinition.InstantiateTerm(empireWhichProposes, empireWhichProvides, empireWhichReceives, term.ResourceName, term.ResourceAmount);
		}
		if (term.IsTechnologyExchangeTerm)
		{
			DiplomaticTermTechnologyExchangeDefinition technologyExchangeDefinition = termDefinition as DiplomaticTermTechnologyExchangeDefinition;
			ScienceConstructibleElement technologyDefinitionDatumElement;
			if (!technologyDefinitionDatabase.TryGetValue(term.TechnologyName, out technologyDefinitionDatumElement))
			{
				Diagnostics.LogError("Can't retrieve technology definition {0}.", term.TechnologyName);
				return null;
			}

			TechnologyDefinition technologyDefinition = technologyDefinitionDatumElement as TechnologyDefinition;
			return technologyExchangeDefinition.InstantiateTerm(empireWhichProposes, empireWhichProvides, empireWhichReceives, technologyDefinition);
		}
		if (term.IsSystemExchangeTerm)
		{
			DiplomaticTermStarSystemExchangeDefinition starSystemExchangeDefinition = termDefinition as DiplomaticTermStarSystemExchangeDefinition;
			return starSystemExchangeDefinition.InstantiateTerm(empireWhichProposes, empireWhichProvides, empireWhichReceives, term.SystemGuid);
		}
		else
			return termDefinition.InstantiateTerm(empireWhichProposes, empireWhichProvides, empireWhichReceives, true);
	}
}
