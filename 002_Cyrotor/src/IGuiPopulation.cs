/*
 * A population as the GUI sees it: it adds a name, affinity, political traits, collection bonuses,
 * an empire simulation object and an assimilation check to the shared population contract.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public interface IGuiPopulation : IGuiPopulationRelated, IBoostablePopulationProvider
{
	StaticString Name { get; }

	StaticString AffinityName { get; }

	PopulationPoliticalTraitDefinition[] PopulationPoliticalTraitDefinitions { get; }

	PopulationCollectionBonusTrait.Item[] CollectionBonuses { get; }

	SimulationObject EmpirePopulationSimulationObject { get; }

	bool IsAssimilatedBy(Empire empire);
}
