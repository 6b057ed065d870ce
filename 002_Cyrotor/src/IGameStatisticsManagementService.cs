/*
 * Serializable service contract for statistics. It lists empire statistic definitions, holds a
 * current Snapshot, takes snapshots by name or by turn, and fills empire data into a snapshot. It
 * also saves, deletes and lists end-game summaries.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public interface IGameStatisticsManagementService : IService, ISerializable
{
    List<GameStatisticDefinition> EmpireStatDefinitions { get; }

    Snapshot Snapshot { get; }

    Snapshot TakeSnapshot(string name);

    Snapshot TakeSnapshot(int turn);

    /// <summary>
    /// writeMode defaults to Snapshot.WriteMode.Overwrite.
    /// </summary>
    void FillEmpireSnapshot(Snapshot root, MajorEmpire empire, Snapshot.WriteMode writeMode = Snapshot.WriteMode.Overwrite);

    void SaveEndGameSummary(EndGameSummary endGameSummary);

    void DeleteEndGameSummary(EndGameSummary endGameSummary);

    IEnumerable<EndGameSummary> GetEndGameSummaries();
}
