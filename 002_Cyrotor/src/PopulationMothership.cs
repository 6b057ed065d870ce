/*
 * Star-system population whose head count is written directly: SetCount replaces the
 * PopulationCount base value (7 becomes 7.0) and then refreshes the simulation.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;

public class PopulationMothership : PopulationStarSystem
{
	public PopulationMothership(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition) : base(parentObject, populationDefinition)
	{

	}

	protected PopulationMothership()
	{
	}

	public void SetCount(int populationCount)
	{
		this.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, (float)populationCount);
		this.Refresh(false);
	}

}
