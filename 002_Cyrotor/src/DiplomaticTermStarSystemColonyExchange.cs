/*
 * A star system exchange limited to colonies. CanApply adds checks on top of the base checks. The
 * system must still be in colony state, and after every colony transfer in the same option, both
 * empires must keep at least one colony.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;

public class DiplomaticTermStarSystemColonyExchange : DiplomaticTermStarSystemExchange
{
	public DiplomaticTermStarSystemColonyExchange(DiplomaticTermStarSystemColonyExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID colonizedStarSystemGUID) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, colonizedStarSystemGUID)
	{
	}

	protected DiplomaticTermStarSystemColonyExchange()
	{
	}

	public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
	{
		if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
		{
			return false;
		}
		Game.AssertNotNull(this.EmpireWhichProvides);
		DepartmentOfTheInterior providerInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(providerInterior);
		// Finds the traded system among the provider's colonized systems by GUID.
		ColonizedStarSystem colonizedStarSystem = providerInterior.ColonizedStarSystems.FirstOrDefault((ColonizedStarSystem css) => css.GUID == this.ColonizedStarSystemGUID);
		// A system that is no longer in colony state discards the term.
		if (colonizedStarSystem.State != StarSystemState.Colony)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		Game.AssertNotNull(this.EmpireWhichReceives);
		DepartmentOfTheInterior receiverInterior = this.EmpireWhichReceives.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(receiverInterior);
		// Counts the colonies each side holds now.
		int providerColonyCount = 0;
		for (int i = 0; i < providerInterior.ColonizedStarSystems.Count; i++)
		{
			if (providerInterior.ColonizedStarSystems[i].State == StarSystemState.Colony)
			{
				providerColonyCount++;
			}
		}
		int receiverColonyCount = 0;
		for (int j = 0; j < receiverInterior.ColonizedStarSystems.Count; j++)
		{
			if (receiverInterior.ColonizedStarSystems[j].State == StarSystemState.Colony)
			{
				receiverColonyCount++;
			}
		}
		// Other colony transfers in the option shift the counts. One given by the provider moves a
		// colony from provider to receiver, and one given by the receiver moves it the other way.
		// Terms for this same system are skipped, because this term is counted below.
		for (int k = 0; k < diplomaticOption.Terms.Count; k++)
		{
			DiplomaticTermStarSystemColonyExchange diplomaticTermStarSystemColonyExchange = diplomaticOption.Terms[k] as DiplomaticTermStarSystemColonyExchange;
			if (diplomaticTermStarSystemColonyExchange != null)
			{
				if (diplomaticTermStarSystemColonyExchange.ColonizedStarSystemGUID != this.ColonizedStarSystemGUID)
				{
					if (diplomaticTermStarSystemColonyExchange.EmpireWhichProvides.Index == this.EmpireWhichProvides.Index)
					{
						providerColonyCount--;
						receiverColonyCount++;
					}
					else if (diplomaticTermStarSystemColonyExchange.EmpireWhichProvides.Index == this.EmpireWhichReceives.Index)
					{
						providerColonyCount++;
						receiverColonyCount--;
					}
					else
					{
						// A term whose provider is neither side is logged and leaves the counts
						// unchanged.
						Game.LogError("Cannot identify provider of term {0}", new object[]
						{
							diplomaticTermStarSystemColonyExchange
						});
					}
				}
			}
		}
		// Applies this term's own transfer. For example, a provider with 2 colonies that gives
		// another colony in the same option ends at 2-1-1=0, so the term is discarded.
		providerColonyCount--;
		receiverColonyCount++;
		// Both empires must end with at least one colony.
		if (providerColonyCount < 1 || receiverColonyCount < 1)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		return true;
	}
}
