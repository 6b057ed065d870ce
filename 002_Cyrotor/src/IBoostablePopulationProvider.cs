/*
 * Exposes the affinity name of a boostable population.
 */
using Cyrotor;
public interface IBoostablePopulationProvider
{
	StaticString AffinityName { get; }
}
