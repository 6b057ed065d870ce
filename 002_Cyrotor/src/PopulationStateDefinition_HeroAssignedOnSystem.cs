/// <summary>
/// Raises a population state catch-up event for a colonized star system that has a hero assigned.
/// FormatEventName builds the event definition name from the hero's politics reference name. That
/// name is looked up in the population event database, and a found definition is sent through the
/// event service; a missing one logs a warning instead. Non-colonized contexts and systems without
/// a hero return without effect.
/// </summary>
public class PopulationStateDefinition_HeroAssignedOnSystem : PopulationStateDefinition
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
		if (colonizedStarSystem.AssignedHero == null)
		{
			return;
		}
		PopulationEventDefinition populationEventDefinition = null;
		string text = this.FormatEventName(new object[]
		{
			colonizedStarSystem.AssignedHero.Definition.PoliticsReference.Name
		});
		if (database.TryGetValue(text, out populationEventDefinition))
		{
			eventService.Notify(new EventPopulationStateCatchup(empire, colonizedStarSystem, population, populationEventDefinition));
			return;
		}
		global::Cyrotor.Diagnostics.LogWarning((global::Cyrotor.Diagnostics.Flags)8, "'{0}' not found in database.", new object[]
		{
			text
		});
	}
}
