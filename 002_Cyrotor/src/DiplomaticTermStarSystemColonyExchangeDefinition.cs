/*
 * Defines colony exchange terms. GetTerms offers one term for each system of the provider that is
 * in colony state, and each term is identified by the system's GUID.
 */
using System.Collections.Generic;
using Cyrotor;

public class DiplomaticTermStarSystemColonyExchangeDefinition : DiplomaticTermStarSystemExchangeDefinition
{
	public DiplomaticTermStarSystemColonyExchangeDefinition()
	{
	}

	public override IEnumerable<DiplomaticTerm> GetTerms(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			// Systems in any state other than colony are not offered.
			if (departmentOfTheInterior.ColonizedStarSystems[i].State == StarSystemState.Colony)
			{
				yield return this.InstantiateTerm(diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, (ulong)departmentOfTheInterior.ColonizedStarSystems[i].GUID);
			}
		}
		yield break;
	}

	/// <summary>
	/// The GUID arrives as a ulong and is converted back to a GameEntityGUID for the term.
	/// </summary>
	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, ulong starSystemGuid)
	{
		return new DiplomaticTermStarSystemColonyExchange(this, empireWhichProposes, empireWhichProvides, empireWhichReceives, (GameEntityGUID)starSystemGuid);
	}
}
