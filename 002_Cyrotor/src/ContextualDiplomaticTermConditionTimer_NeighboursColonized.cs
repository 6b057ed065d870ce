using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds while the second empire settled an outpost next to a system of the first at most MaximumDelay turns ago, and such an outpost still stands. There is no specific context, so Zero is reported as the only available one.
/// </summary>
public class ContextualDiplomaticTermConditionTimer_NeighboursColonized : ContextualDiplomaticTermConditionTimer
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
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		if (contextualDiplomacyService.GetTurnsSinceLastNeighbourColonization(firstEmpire, secondEmpire) > this.MaximumDelay)
		{
			return false;
		}
		return ContextualDiplomaticTermConditionTimer_NeighboursColonized.HasNeighbour(firstEmpire, secondEmpire, false);
	}

	/// <summary>
	/// Whether an outpost, or a mothership when exploited is set, of the second empire neighbours a
	/// system of the first.
	/// </summary>
	public static bool HasNeighbour(Empire firstEmpire, Empire secondEmpire, bool exploited)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		DepartmentOfTheInterior departmentOfTheInterior = secondEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
			if (exploited ? !(colonizedStarSystem is ExploitedStarSystem) : (colonizedStarSystem.State != StarSystemState.Outpost || colonizedStarSystem is ExploitedStarSystem))
			{
				continue;
			}
			foreach (ColonizedStarSystem neighbour in colonizedStarSystemRepositoryService.GetNeighboursAndCloseSystems(colonizedStarSystem.Node))
			{
				if (neighbour.Empire == firstEmpire)
				{
					return true;
				}
			}
		}
		return false;
	}
}
