/*
 * Owner of populations of type T, kept in a dictionary keyed by affinity, with a PopulationCount
 * and a lookup by affinity.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IPopulationOwner<T> where T : Population
{
	Dictionary<StaticString, T> PopulationsByAffinity { get; }

	int PopulationCount { get; }

	T GetPopulationByAffinity(StaticString affinity);
}
