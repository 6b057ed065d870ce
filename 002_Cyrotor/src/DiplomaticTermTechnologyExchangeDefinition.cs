/*
 * Lists the technology exchange terms available between two empires by scanning the
 * ScienceConstructibleElement database. A technology qualifies only if it is a visible
 * TechnologyDefinition, researched by the provider and not yet researched by the receiver. It must
 * also pass prerequisite checks for both sides with the tradable flags. Each qualifying technology
 * becomes a term through the virtual InstantiateTerm, which the demand definition overrides to
 * produce demand terms.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;

public class DiplomaticTermTechnologyExchangeDefinition : DiplomaticTermDefinition
{
	// Methods
	public DiplomaticTermTechnologyExchangeDefinition()
	{
	}

	public override IEnumerable<DiplomaticTerm> GetTerms(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		DepartmentOfScience departmentOfScienceWhichProvides = empireWhichProvides.GetAgency<DepartmentOfScience>();
		DepartmentOfScience departmentOfScienceWhichReceives = empireWhichReceives.GetAgency<DepartmentOfScience>();
		Game.Assert(departmentOfScienceWhichProvides != null && departmentOfScienceWhichReceives != null);
		IDatabase<ScienceConstructibleElement> scienceConstructibleDatabase = Databases.GetDatabase<ScienceConstructibleElement>(false);
		Game.AssertNotNull(scienceConstructibleDatabase);

		// This is a lazy iterator, so the database and the research states are read while the
		// caller enumerates, and the results reflect the state at that time.
		foreach (ScienceConstructibleElement element in scienceConstructibleDatabase)
		{
			TechnologyDefinition technologyDefinition = element as TechnologyDefinition;
			if (technologyDefinition == null)
			{
				continue;
			}
			if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Visible)
			{
				continue;
			}
			if (departmentOfScienceWhichProvides.GetTechnologyState(technologyDefinition) != ScienceConstructibleElement.State.Researched)
			{
				continue;
			}
			if (departmentOfScienceWhichReceives.GetTechnologyState(technologyDefinition) == ScienceConstructibleElement.State.Researched)
			{
				continue;
			}
			// Each side is checked against its own flag set: the shared DiplomaticTradable flag
			// plus one flag for its role as provider or receiver.
			if (!PrerequisiteHelper.CheckPrerequisites(empireWhichProvides, technologyDefinition, new string[]
			{
				ConstructionFlags.DiplomaticTradable,
				ConstructionFlags.DiplomaticTradableForEmpireWhichProvides
			}))
			{
				continue;
			}
			if (!PrerequisiteHelper.CheckPrerequisites(empireWhichReceives, technologyDefinition, new string[]
			{
				ConstructionFlags.DiplomaticTradable,
				ConstructionFlags.DiplomaticTradableForEmpireWhichReceives
			}))
			{
				continue;
			}
			// The proposer is taken from the contract, not from either empire argument.
			yield return this.InstantiateTerm(diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, technologyDefinition);
		}
		yield break;
	}

	public virtual DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, TechnologyDefinition technologyDefinition)
	{
		return new DiplomaticTermTechnologyExchange(this, empireWhichProposes, empireWhichProvides, empireWhichReceives, technologyDefinition);
	}
}
