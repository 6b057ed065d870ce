/*
 * Service over population definitions: it loads and uniquifies them, maps populations to luxuries
 * and back, rules on destroying and moving by affinity name, and handles boosts for each empire
 * with their cost, duration and application. By its signatures a population maps to one luxury
 * name, while a luxury can map to several population names.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface IPopulationsManagementService : IService, IDumpable
{
	void UniquifyPopulation(PopulationDefinition population);

	void LoadPopulations();

	StaticString GetPopulationLuxury(StaticString populationName);

	IEnumerable<StaticString> FindPopulationFromLuxury(StaticString luxuryName);

	PopulationBoost GetPopulationBoost(Empire empire, StaticString populationName);

	ResourceStock GetPopulationBoostCost(Empire empire, StaticString populationName);

	int GetPopulationBoostDuration(Empire empire);

	bool CanDestroyPopulation(StaticString affinityName);

	bool CanMovePopulation(StaticString affinityName);

	void ApplyPopulationBoost(Empire empire, StaticString populationName, int duration);
}
