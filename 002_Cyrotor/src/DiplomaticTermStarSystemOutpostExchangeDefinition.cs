/*
 * Offers one outpost exchange term for each of the providing empire's colonized systems that is in
 * the Outpost state, and builds such terms from a raw 64-bit GUID.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DiplomaticTermStarSystemOutpostExchangeDefinition : DiplomaticTermStarSystemExchangeDefinition
{
	// Methods
	public DiplomaticTermStarSystemOutpostExchangeDefinition()
	{
	}

	public override IEnumerable<DiplomaticTerm> GetTerms(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		// This is a lazy iterator, so the list is read while the caller enumerates. The proposer
		// comes from the contract rather than from either empire argument.
		int index = 0;
		while (index < departmentOfTheInterior.ColonizedStarSystems.Count)
		{
			if (departmentOfTheInterior.ColonizedStarSystems[index].State == StarSystemState.Outpost)
			{
				yield return this.InstantiateTerm(diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, (ulong)departmentOfTheInterior.ColonizedStarSystems[index].GUID);
			}
			index++;
		}
		yield break;
	}

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, ulong starSystemGuid)
	{
		// The ulong is cast back to GameEntityGUID, matching the cast made in GetTerms.
		return new DiplomaticTermStarSystemOutpostExchange(this, empireWhichProposes, empireWhichProvides, empireWhichReceives, (GameEntityGUID)starSystemGuid);
	}
}
