/*
 * Service that renders system discovery sequences over a set of planets. A setup call prepares a
 * star system for plain discovery, academy discovery or ground battle. With a planet and a ship
 * prefab, it prepares planet destruction instead and returns the planet and ship transforms.
 * Warming and playing, optionally looping, have separate start calls, and steps can be skipped.
 * Callbacks report the end of a sequence, focused planet index changes and events.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IDiscoveryRendererService : IService
{
	AbstractGalaxyPlanet[] SequencePlanets { get; }
	DiscoveryRendererServiceOnSequenceEnd OnSequenceEnd { get; set; }
	DiscoveryRendererServiceOnFocusedPlanetIndexChange OnFocusedPlanetIndexChange { get; set; }
	DiscoveryRendererServiceOnEvent OnEvent { get; set; }
	void SetupDiscoveryStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition);
	void SetupAcademyDiscoveryStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition);
	void SetupGroundBattleStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition);
	void SetupPlanetDestructionStatusForSystem(GalaxyPlanet planet, GameObject shipPrefab, GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition, out Transform planetTransform, out Transform shipTransform);
	void StartWarmingDiscoverySequence();
	void StartPlayingDiscoverySequence(bool looping);
	bool SkipToNextSequenceStep();
	void Reset();
	void Disable();
	/// <summary>
	/// Focused planets are added and removed by integer index, the same kind of value the
	/// focused-index callback reports.
	/// </summary>
	void AddFocusedPlanet(int focusedPlanetIndex);
	void RemoveFocusedPlanet(int focusedPlanetIndex);
	void DiscoveryEvent(int index, int paramValue);
}
