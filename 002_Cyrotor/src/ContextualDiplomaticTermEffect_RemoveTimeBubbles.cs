/*
 * Destroys each time bubble of the choosing empire that sits on a node where the repository holds
 * a system owned by the other empire; bubbles elsewhere remain.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class ContextualDiplomaticTermEffect_RemoveTimeBubbles : ContextualDiplomaticTermEffect
{
	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(this.effectDescription);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		// Walks the list backward so the remaining indices stay valid if DestroyTimeBubble removes
		// the bubble from it.
		for (var i = departmentOfTheInterior.TimeBubbles.Count - 1; 0 <= i; i--)
		{
			TimeBubble timeBubble = departmentOfTheInterior.TimeBubbles[i];
			ColonizedStarSystem colonizedStarSystem;
			// The lookup is keyed by the other empire and the bubble's node, so systems of any
			// other owner do not count.
			if (!colonizedStarSystemRepositoryService.TryGetValue(otherEmpire, timeBubble.NodePosition, out colonizedStarSystem))
			{
				continue;
			}
			departmentOfTheInterior.DestroyTimeBubble(timeBubble);
		}
	}

	private StaticString effectDescription = "%ContextualDiplomacyRemoveTimeBubblesEffectTitle";
}
