/*
 * Links a dock of game entities to galaxy entities. Ignite takes the dock and returns an
 * IEnumerator to be stepped through. Release and the docking and undocking of galaxy entities
 * follow.
 */
using System.Collections;
using Cyrotor.Unity.Framework;

public interface IDockingController<TGameEntity, in TGalaxyEntity> where TGameEntity : class, IGameEntity where TGalaxyEntity : GalaxyEntity
{
	IDock<TGameEntity> Dock { get; }
	IEnumerator Ignite(IDock<TGameEntity> dock);
	void Release();
	void DockGalaxyEntity(TGalaxyEntity entity);
	void UndockGalaxyEntity(TGalaxyEntity entity);
}
