using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds while a fleet of the second empire, neither automated nor privateering, stands in the influence of the first empire. There is no specific context, so Zero is reported as the only available one.
/// </summary>
public class ContextualDiplomaticTermCondition_FleetsInInfluence : ContextualDiplomaticTermCondition
{
	public override bool Check(Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> availableContexts)
	{
		if (!this.Holds(firstEmpire, secondEmpire))
		{
			return false;
		}
		availableContexts.Add(GameEntityGUID.Zero);
		return true;
	}

	public override bool CheckContext(Empire firstEmpire, Empire secondEmpire, IGameEntity context)
	{
		return this.Holds(firstEmpire, secondEmpire);
	}

	private bool Holds(Empire firstEmpire, Empire secondEmpire)
	{
		DepartmentOfDefense departmentOfDefense = secondEmpire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
		{
			Fleet fleet = departmentOfDefense.Fleets[i];
			if (!fleet.IsAutomated && !fleet.IsPrivateering && fleet.SystemWhichInfluences != null && fleet.SystemWhichInfluences.Empire == firstEmpire)
			{
				return true;
			}
		}
		return false;
	}
}
