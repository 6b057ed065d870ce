/*
 * Service that drives planet destruction effects: spawning the weapon, launching and stopping
 * shots and impacts, morphing toward a destroyed planet by a ratio, switching to it, and restoring
 * the planet state.
 */
using Cyrotor.Unity.Framework;

public interface IPlanetDestructionController : IService
{
	void SpawnWeapon();

	void LaunchShot();

	void StopShot();

	void LaunchImpact(PlanetDestructionImpactType impactType);

	void StopImpact();

	void LaunchMorphPlanetToDestroyedPlanet();

	void RestorePlanetState();

	void UpdateDestroyedPlanetMorphing(float morphRatio);

	void SwitchPlanetToDestroyedPlanet();
}
