/*
 * Declares the victory service. It covers the victory conditions enabled and filtered for this
 * game, the default and achieved victories, server checks and discards, and client alerts, rank
 * refreshes and turn start. Events are raised for raised victory conditions and for rank updates.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
public interface IVictoryManagementService : IService
{
    event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

    event EventHandler<EventArgs> EmpireRanksUpdated;

    IEnumerable<VictoryConditionDefinition> VictoryConditionsEnabledThisGame { get; }

    IEnumerable<VictoryConditionDefinition> VictoryConditionsFilteredThisGame { get; }

    /// <summary>
    /// Gets the default victory.
    /// </summary>
    VictoryConditionDefinition DefaultVictory { get; }

    /// <summary>
    /// Gets the achieved victory.
    /// </summary>
    VictoryConditionDefinition AchievedVictory { get; }

    /// <summary>
    /// The only settable property here.
    /// </summary>
    bool HasAlreadyWon { get;  set; }

    /// <summary>
    /// Server check for victory conditions.
    /// </summary>
    void ServerCheckForVictoryConditions(PlayerController serverPlayerController, int turn, Dictionary<string, List<int>> victoriousEmpiresPerVictoryConditionName);

    void ClientCheckForAlerts();

    void ServerDiscardAllVictoryConditionsRaisedThisTurn();

    void ClientRefreshEmpireRanks();

    /// <summary>
    /// Takes the achieved victories as an array of names.
    /// </summary>
    void ClientSetAchievedVictory(StaticString[] achievedVictories);

    void ClientBeginTurn();

    float GetPropertyValue(StaticString propertyName);

    /// <summary>
    /// Takes the victory condition and the empire it is forced for.
    /// </summary>
    void ForceRiseVictory(VictoryConditionDefinition victoryCondition, Empire empire);
}
