/*
 * Population with its definition, an affinity name and an integer count.
 */
using Cyrotor;

public interface IPopulation
{
	PopulationDefinition PopulationDefinition { get; }

	StaticString Affinity { get; }

	int Count { get; }
}
