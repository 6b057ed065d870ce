/*
 * Holds a mutable list of medals and adds a medal from a definition, returning a bool.
 */
using System.Collections.Generic;

public interface IMedalHolder
{
	List<Medal> Medals { get; }

	bool AddMedal(MedalDefinition medalDefinition);
}
