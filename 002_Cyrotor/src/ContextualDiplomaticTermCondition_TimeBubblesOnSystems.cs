using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds while a time bubble of the second empire stands on a system of the first. There is no specific context, so Zero is reported as the only available one.
/// </summary>
public class ContextualDiplomaticTermCondition_TimeBubblesOnSystems : ContextualDiplomaticTermCondition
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
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		DepartmentOfTheInterior departmentOfTheInterior = secondEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		ColonizedStarSystem colonizedStarSystem;
		for (int i = 0; i < departmentOfTheInterior.TimeBubbles.Count; i++)
		{
			if (colonizedStarSystemRepositoryService.TryGetValue(firstEmpire, departmentOfTheInterior.TimeBubbles[i].NodePosition, out colonizedStarSystem))
			{
				return true;
			}
		}
		return false;
	}
}
