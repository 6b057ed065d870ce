/*
 * Holds while at most MaximumDelay turns have passed since the last fleet attack between the two
 * empires, as reported by the contextual diplomacy service. For example, with MaximumDelay 3,
 * three turns pass and four fail. Check and CheckContext use the same test; CheckContext ignores
 * its entity argument.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class ContextualDiplomaticTermConditionTimer_FleetsDestroyed : ContextualDiplomaticTermConditionTimer
{
	public override bool Check(Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> availableContexts)
	{
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		if (contextualDiplomacyService.GetTurnsSinceLastFleetAttack(firstEmpire, secondEmpire) > MaximumDelay)
		{
			return false;
		}
		// A single Zero entry means the term applies without any specific context entity.
		availableContexts.Add(GameEntityGUID.Zero);
		return true;
	}

	public override bool CheckContext(Empire firstEmpire, Empire secondEmpire, IGameEntity context)
	{
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		return contextualDiplomacyService.GetTurnsSinceLastFleetAttack(firstEmpire, secondEmpire) <= MaximumDelay;
	}
}
