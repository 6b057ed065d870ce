/*
 * Supplies encounter entity definitions as an enumerable.
 */
using System.Collections.Generic;

public interface IEncounterEntityProvider
{
	IEnumerable<EncounterEntityDefinition> GetEncounterEntities();
}
