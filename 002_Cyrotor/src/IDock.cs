/*
 * Dock for game entities of class type T, with a read-only list of docked entities and a change
 * event. It offers a dockability check, docking with a fireEvents flag, and undocking.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IDock<T> where T : class, IGameEntity
{
	event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;
	ReadOnlyCollection<T> DockedEntities { get; }
	bool CanEntityBeDocked(T entity);
	void DockEntity(T entity, bool fireEvents);
	void UndockEntity(T entity);
}
