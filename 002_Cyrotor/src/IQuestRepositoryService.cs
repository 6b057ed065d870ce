/*
 * Declares the quest repository service. It stores Quest entities and can be enumerated as
 * GUID-keyed pairs or as plain quests. It also offers per-empire queries, lookups by name or
 * instance id, and events for changes to the repository and to quest effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IQuestRepositoryService : IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
  /// <summary>
  /// Raised when the repository changes, with QuestRepositoryChangeEventArgs as the argument.
  /// </summary>
  event System.EventHandler<QuestRepositoryChangeEventArgs> QuestRepositoryChange;

  event System.EventHandler QuestEffectsChanged;

  int Count { get; }

  /// <summary>
  /// The indexer returns IGameEntity, not Quest, so callers that need a Quest-typed result use
  /// TryGetValue.
  /// </summary>
  IGameEntity this[GameEntityGUID guid] { get; }

  IEnumerable<Quest> AsEnumerable(int empireIndex);

  bool Contains(GameEntityGUID guid);

  /// <summary>
  /// Current events and current quests are separate queries, each scoped to one empire index.
  /// </summary>
  IEnumerable<Quest> GetCurrentEvents(int empireIndex);

  IEnumerable<Quest> GetCurrentQuests(int empireIndex);

  Empire GetEmpireForQuest(GameEntityGUID questGuid);

  Quest GetQuest(StaticString questName, int empireIndex);

  /// <summary>
  /// Executable lookups go either by quest name plus empire index or by a ulong instance id.
  /// </summary>
  QuestExecutable GetQuestExecutable(StaticString questName, int empireIndex);

  QuestExecutable GetQuestExecutable(ulong instanceId);

  bool TryGetValue(GameEntityGUID guid, out Quest gameEntity);

  void Unregister(IGameEntity gameEntity);

  void Unregister(GameEntityGUID guid);
}
