/*
 * Service that records a past encounter to render at a galaxy position.
 */
using Cyrotor.Unity.Framework;

public interface IPastEncounterRendererService : IService
{
	void AddPastEncounter(GalaxyPosition galaxyPosition);
}
