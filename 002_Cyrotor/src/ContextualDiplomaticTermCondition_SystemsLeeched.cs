using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds while a fleet of the second empire leeches resources from a system of the first. There is no specific context, so Zero is reported as the only available one.
/// </summary>
public class ContextualDiplomaticTermCondition_SystemsLeeched : ContextualDiplomaticTermCondition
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
		DepartmentOfLabour departmentOfLabour = secondEmpire.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
		{
			TransferResourcesFleetAction transferResourcesFleetAction = departmentOfLabour.EntityActions[i] as TransferResourcesFleetAction;
			if (transferResourcesFleetAction != null && transferResourcesFleetAction.Context_ColonizedStarSystem.ColonizedStarSystem.Empire == firstEmpire)
			{
				return true;
			}
		}
		return false;
	}
}
