/*
 * Declares a server ground battle repository with lookups by GUID and by star system, battle
 * updates, removal of finished battles and an end-turn hook.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
public interface IServerGroundBattleRepositoryService 
  : IService, IRepositoryService<ServerGroundBattle>, IEnumerable<ServerGroundBattle>, IEnumerable
{
  int ServerGroundBattlesCount { get; }

  bool TryGetValue(GameEntityGUID guid, out ServerGroundBattle serverGroundBattle);

  /// <summary>
  /// Looks up a battle by the GUID of its star system rather than by the battle's own GUID.
  /// </summary>
  ServerGroundBattle GetServerGroundBattleBySystemGUID(GameEntityGUID systemGUID);

  void UpdateServerGroundBattles();

  void ClearFinishedServerGroundBattles();

  void ServerEndTurn(PlayerController serverPlayerController);
}
