/// <summary>
/// Raises a population state catch-up event for a colonized star system that is currently
/// blockaded. The event name comes from FormatEventName with no arguments and is resolved in the
/// population event database. A found definition is notified through the event service and a
/// missing one logs a warning. Systems that are not blockaded, and contexts that are not colonized
/// systems, raise nothing.
/// </summary>
public class PopulationStateDefinition_SystemBlockaded : PopulationStateDefinition
{
	public override void TryRaisePopulationEvent(Empire empire, IGameEntity context, Population population)
	{
		global::Cyrotor.Unity.Framework.IDatabase<PopulationEventDefinition> database = global::Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationEventDefinition>(false);
		global::Cyrotor.Unity.Event.IEventService eventService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Event.IEventService>();
		Game.Assert(eventService != null);
		ColonizedStarSystem colonizedStarSystem = context as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			return;
		}
		if (colonizedStarSystem.IsBeingBlockaded)
		{
			PopulationEventDefinition populationEventDefinition = null;
			string text = this.FormatEventName(new object[0]);
			if (database.TryGetValue(text, out populationEventDefinition))
			{
				eventService.Notify(new EventPopulationStateCatchup(empire, colonizedStarSystem, population, populationEventDefinition));
				return;
			}
			global::Cyrotor.Diagnostics.LogWarning((global::Cyrotor.Diagnostics.Flags)8, "'{0}' not found in database.", new object[]
			{
				this.FormatEventName(new object[0])
			});
		}
	}
}
