/// <summary>
/// Raises population state catch-up events for the improvements of a colonized star system. Each
/// improvement definition may list population event definitions. Each listed definition with
/// Duration 0 is notified through the event service, unless its scale is Empire, which is logged as
/// a design error. Null entries are logged, improvements with no list are passed over, and
/// definitions with a nonzero duration are skipped without a message.
/// </summary>
public class PopulationStateDefinition_StarSystemImprovement : PopulationStateDefinition
{
	public override void TryRaisePopulationEvent(Empire empire, IGameEntity context, Population population)
	{
		global::Cyrotor.Unity.Event.IEventService eventService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Event.IEventService>();
		Game.Assert(eventService != null);
		ColonizedStarSystem colonizedStarSystem = context as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			return;
		}
		// Example: two improvements listing three and two events, one of them null and one with
		// Duration 5, yield at most three notifications, fewer if any are empire-scale.
		for (int i = 0; i < colonizedStarSystem.StarSystemImprovements.Count; i++)
		{
			if (colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition.PopulationEventDefinitions != null)
			{
				foreach (PopulationEventDefinition populationEventDefinition in colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition.PopulationEventDefinitions)
				{
					if (populationEventDefinition == null)
					{
						Data.LogError("Failed to retrieve {0}'s PopulationEventDefinitions", new object[]
						{
							colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition.Name
						});
					}
					else if (populationEventDefinition.Duration == 0)
					{
						if (populationEventDefinition.Scale == PopulationEventDefinition.PopulationEventScale.Empire)
						{
							global::Cyrotor.Diagnostics.LogError((global::Cyrotor.Diagnostics.Flags)8, "By design, system improvements states cannot have empire-wide effects.");
						}
						else
						{
							eventService.Notify(new EventPopulationStateCatchup(empire, colonizedStarSystem, population, populationEventDefinition));
						}
					}
				}
			}
		}
	}
}
