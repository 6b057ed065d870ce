/*
 * Narrows the star system exchange to outposts. Beyond the base checks, the system must be in the
 * Outpost state, and the receiver must not already hold a colonized system at the same node
 * position. The provider must keep at least one system in the Colony state, and the receiver's
 * interior department must not report CanUseRoots. Applying the term first raises the provider's
 * OutpostsSold property by one and then runs the base transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DiplomaticTermStarSystemOutpostExchange : DiplomaticTermStarSystemExchange
{
	// Methods
	public DiplomaticTermStarSystemOutpostExchange(DiplomaticTermStarSystemOutpostExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID colonizedStarSystemGUID) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, colonizedStarSystemGUID)
	{
	}

	protected DiplomaticTermStarSystemOutpostExchange()
	{
	}

	public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
	{
		if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
		{
			return false;
		}
		Game.AssertNotNull(this.EmpireWhichProvides);
		DepartmentOfTheInterior departmentOfTheInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		// The base CanApply has already returned false when no system with this GUID exists, so
		// this lookup finds one here.
		ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems.FirstOrDefault(new Func<ColonizedStarSystem, bool>((css) => {
			return css.GUID == this.ColonizedStarSystemGUID;
		}));
		if (colonizedStarSystem.State != StarSystemState.Outpost)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		Game.AssertNotNull(this.EmpireWhichReceives);
		ColonizedStarSystem receiverStarSystem;
		// A hit means the receiver already owns a colonized system at that node position, so the
		// term is refused.
		if (colonizedStarSystemRepositoryService.TryGetValue(this.EmpireWhichReceives, colonizedStarSystem.NodePosition, out receiverStarSystem))
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		bool colony = false;
		int i = 0;
		int count = departmentOfTheInterior.ColonizedStarSystems.Count;
		// The loop stops at the first Colony-state system, so an empire that holds only outposts
		// cannot give one away.
		while (i < count)
		{
			if (departmentOfTheInterior.ColonizedStarSystems[i].State == StarSystemState.Colony)
			{
				colony = true;
				break;
			}
			i++;
		}
		if (!colony)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		DepartmentOfTheInterior receiverDepartmentOfTheInterior = this.EmpireWhichReceives.GetAgency<DepartmentOfTheInterior>();
		// A null receiver department lets this check pass.
		if (receiverDepartmentOfTheInterior != null && receiverDepartmentOfTheInterior.CanUseRoots())
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		return true;
	}

	public override void ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		// For example, a provider with OutpostsSold at 2 ends with 3. The count and the refresh
		// happen before the base call, so they take place even when that call cannot find the
		// system and returns early.
		float propertyValue = this.EmpireWhichProvides.GetPropertyValue(SimulationProperties.Empire.OutpostsSold);
		propertyValue += 1f;
		this.EmpireWhichProvides.SetPropertyBaseValue(SimulationProperties.Empire.OutpostsSold, propertyValue);
		this.EmpireWhichProvides.Refresh(false);
		base.ApplyEffects(diplomaticContract, diplomaticOption);
	}
}
