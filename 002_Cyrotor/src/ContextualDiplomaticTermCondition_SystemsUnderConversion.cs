using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds while a system of the first empire is being converted by the influence of the second. There is no specific context, so Zero is reported as the only available one.
/// </summary>
public class ContextualDiplomaticTermCondition_SystemsUnderConversion : ContextualDiplomaticTermCondition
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
		DepartmentOfTheInterior departmentOfTheInterior = firstEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
			if (colonizedStarSystem.IsBeingConverted && colonizedStarSystem.SystemWhichInfluences != null && colonizedStarSystem.SystemWhichInfluences.Empire == secondEmpire)
			{
				return true;
			}
		}
		return false;
	}
}
