/// <summary>
/// Raises a population state catch-up event matching a colonized star system's influence state.
/// Systems in the None state raise nothing. For any other state, the state value is passed to
/// FormatEventName, so each state maps to its own event definition name. That name is looked up in
/// the population event database and notified, or a warning is logged when it is missing.
/// </summary>
public class PopulationStateDefinition_SystemInfluenceState : PopulationStateDefinition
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
		if (colonizedStarSystem.InfluenceState == ColonizedStarSystem.ColonizedInfluenceState.None)
		{
			return;
		}
		string eventName = this.FormatEventName(new object[]
		{
			colonizedStarSystem.InfluenceState
		});
		PopulationEventDefinition populationEventDefinition = null;
		if (database.TryGetValue(eventName, out populationEventDefinition))
		{
			eventService.Notify(new EventPopulationStateCatchup(empire, colonizedStarSystem, population, populationEventDefinition));
			return;
		}
		global::Cyrotor.Diagnostics.LogWarning((global::Cyrotor.Diagnostics.Flags)8, "'{0}' not found in database.", new object[]
		{
			eventName
		});
	}
}
