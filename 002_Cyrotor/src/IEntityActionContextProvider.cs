/*
 * Declares two entity interfaces, one for docked entities and one for orbiting entities. Each
 * pairs a CollectionChangeEventHandler event with a method that returns the current IGameEntity
 * sequence, which a listener can call again after the event fires.
 */
using System.Collections.Generic;
using System.ComponentModel;

public interface IEntityActionContextProvider_DockedEntities : IGameEntity
{
    event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;
    IEnumerable<IGameEntity> GetDockedEntities();
}


public interface IEntityActionContextProvider_OrbitEntities : IGameEntity
{
    event CollectionChangeEventHandler OnOrbitEntitiesCollectionChanged;
    IEnumerable<IGameEntity> GetOrbitEntities();
}
