/*
 * Check and CheckContext answer with the same test, Holds. When that test passes, Check also
 * appends Zero to the caller's list without clearing it. Holds first looks at the second empire's
 * labour actions that are RootNodeFleetActions, taking the node of the fleet that started each
 * one, and then at the nodes of that empire's existing roots. It returns true at the first node
 * that the repository maps to a colonized star system of the first empire.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds while the second empire roots, or has rooted, space roots in a system of the first. There is no specific context, so Zero is reported as the only available one.
/// </summary>
public class ContextualDiplomaticTermCondition_SystemsRooted : ContextualDiplomaticTermCondition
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

	/// <summary>
	/// The context is not looked at.
	/// </summary>
	public override bool CheckContext(Empire firstEmpire, Empire secondEmpire, IGameEntity context)
	{
		return this.Holds(firstEmpire, secondEmpire);
	}

	private bool Holds(Empire firstEmpire, Empire secondEmpire)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		DepartmentOfLabour departmentOfLabour = secondEmpire.GetAgency<DepartmentOfLabour>();
		for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
		{
			RootNodeFleetAction rootNodeFleetAction = departmentOfLabour.EntityActions[i] as RootNodeFleetAction;
			// The initiator is cast directly to Fleet, so every root action here must be started
			// by a fleet.
			if (rootNodeFleetAction != null && colonizedStarSystemRepositoryService.TryGetValue(firstEmpire, ((Fleet)rootNodeFleetAction.Initiator).GetGameNode().NodePosition, out colonizedStarSystem))
			{
				return true;
			}
		}
		DepartmentOfTheInterior departmentOfTheInterior = secondEmpire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < departmentOfTheInterior.Roots.Count; i++)
		{
			if (colonizedStarSystemRepositoryService.TryGetValue(firstEmpire, departmentOfTheInterior.Roots[i].Node.NodePosition, out colonizedStarSystem))
			{
				return true;
			}
		}
		return false;
	}
}
