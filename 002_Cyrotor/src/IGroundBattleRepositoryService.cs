/*
 * Dumpable repository of GroundBattle objects with change and cleared events, a count and a
 * sequence, and GUID lookup. It also has a call to clear finished battles and a best-candidate
 * lookup for each ColonizedStarSystem.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IGroundBattleRepositoryService : IService, IRepositoryService<GroundBattle>, IDumpable
{
    event EventHandler<GroundBattleRepositoryChangeEventArgs> GroundBattleRepositoryChange;
    event EventHandler<EventArgs> GroundBattleRepositoryCleared;

    int GroundBattlesCount { get; }

    IEnumerable<GroundBattle> GroundBattles { get; }

    void ClearFinishedGroundBattles();

    bool TryGetValue(GameEntityGUID guid, out GroundBattle groundBattle);

    /// <summary>
    /// Takes a ColonizedStarSystem and returns a single GroundBattle.
    /// </summary>
    GroundBattle GetBestCandidateOnSystem(ColonizedStarSystem system);
}
