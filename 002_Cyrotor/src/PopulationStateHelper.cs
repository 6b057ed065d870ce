/// <summary>
/// Asks every population state definition in the database to try raising its event for the given
/// empire, context entity and population.
/// </summary>
public class PopulationStateHelper
{
	public static void ScanAllStatesAndRaiseEvents(Empire empire, IGameEntity context, Population population)
	{
		global::Cyrotor.Unity.Framework.IDatabase<PopulationStateDefinition> database = global::Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationStateDefinition>(false);
		foreach (PopulationStateDefinition populationStateDefinition in database)
		{
			populationStateDefinition.TryRaisePopulationEvent(empire, context, population);
		}
	}
}
