/*
 * Exposes an enumerable of population event definitions.
 */
using System.Collections.Generic;

public interface IPopulationEventDefinitionProvider
{
	IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get; }
}
