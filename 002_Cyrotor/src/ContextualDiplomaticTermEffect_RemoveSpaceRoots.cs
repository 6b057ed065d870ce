/*
 * Withdraws the choosing empire's roots from nodes where the repository holds a star system of the
 * other empire. It first cancels root actions whose fleet stands on such a node, then unbinds
 * existing roots placed on such nodes.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class ContextualDiplomaticTermEffect_RemoveSpaceRoots : ContextualDiplomaticTermEffect
{
	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(this.effectDescription);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfLabour departmentOfLabour = empireWithChoice.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		// Backward iteration keeps the indices still to visit valid if cancelling removes an entry
		// from the list.
		for (var i = departmentOfLabour.EntityActions.Count - 1; 0 <= i; i--)
		{
			RootNodeFleetAction rootNodeFleetAction = departmentOfLabour.EntityActions[i] as RootNodeFleetAction;
			if (rootNodeFleetAction == null)
			{
				continue;
			}
			// The initiator of a root action is cast to Fleet; the fleet's current node decides
			// whether the action is cancelled.
			GameNode gameNode = ((Fleet)rootNodeFleetAction.Initiator).GetGameNode();
			Game.AssertNotNull(gameNode);
			ColonizedStarSystem colonizedStarSystem;
			if (!colonizedStarSystemRepositoryService.TryGetValue(otherEmpire, gameNode.NodePosition, out colonizedStarSystem))
			{
				continue;
			}
			rootNodeFleetAction.CancelAction(false);
		}
		DepartmentOfTheInterior departmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		// Roots are matched by their node position against the other empire's systems, also
		// walking backward in case unbinding shrinks the list.
		for (var j = departmentOfTheInterior.Roots.Count - 1; 0 <= j; j--)
		{
			SpaceRoots spaceRoots = departmentOfTheInterior.Roots[j];
			ColonizedStarSystem rootedStarSystem;
			if (!colonizedStarSystemRepositoryService.TryGetValue(otherEmpire, spaceRoots.Node.NodePosition, out rootedStarSystem))
			{
				continue;
			}
			spaceRoots.Unbind();
		}
	}

	private StaticString effectDescription = "%ContextualDiplomacyRemoveSpaceRootsEffectTitle";
}
