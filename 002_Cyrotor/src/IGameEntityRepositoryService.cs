/*
 * Service contract that stores IGameEntity objects by GUID. It enumerates as pairs keyed by ulong
 * and raises a change event. It generates new GUIDs one at a time or in batches, and supports
 * lookup, swap and removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IGameEntityRepositoryService : IService, IRepositoryService<IGameEntity>, IEnumerable<KeyValuePair<ulong, IGameEntity>>
{
    event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

    int Count { get; }

    IEnumerable<IGameEntity> GameEntities { get; }

    IGameEntity this[GameEntityGUID guid] { get; }
    
    bool Contains(GameEntityGUID guid);

    GameEntityGUID GenerateGUID();

    /// <summary>
    /// Batch overload that returns an array of GUIDs, with count giving how many are requested.
    /// </summary>
    GameEntityGUID[] GenerateGUID(int count);

    void Swap(IGameEntity newGameEntity);

    bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity);

    /// <summary>
    /// Generic lookup constrained to reference types that implement IGameEntity, so the out value
    /// arrives already typed as T.
    /// </summary>
    bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity) where T : class, IGameEntity;

    void Unregister(GameEntityGUID guid);
}
