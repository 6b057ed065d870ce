/*
 * Contract for per-empire fog of war. Callers can reveal areas around a point or between two
 * points, register entities that carry vision, ask whether a galaxy position is explored, and
 * fetch a byte distance field for each empire. VisibilityRevision and the VisibilityRefreshed
 * event are exposed to consumers that track refreshes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IVisibilityService : IService, IDumpable
{
	event VisibilityRefreshedEventHandler VisibilityRefreshed;
	Rect GalaxyBounds { get; }
	int VisibilityRevision { get; }
	void NotifyVisibilityHasChanged(Empire empire);
	byte[] GetFogOfWarDistanceField(Empire empire);
	bool IsExplored(Empire empire, GalaxyPosition position);
	bool IsExplored(Empire empire, GalaxyPosition position, float signedDistanceFromFogOfWar);
	void RevealBetween(Vector2 center0, Vector2 center1, float radius, Empire empire);
	/// <summary>
	/// This overload takes Cyrotor.Unity.Game.Empire, a separately named type from the Empire used
	/// by the other members.
	/// </summary>
	void RevealAround(Vector2 center, float radius, Cyrotor.Unity.Game.Empire empire);
	void RevealAround(Vector2 center, float radius, int empireIndex);
	void CombineFogOfWar(int providerEmpireIndex, int receiverEmpireIndex);
	void AddGameEntityWithVision(IGameEntityWithVision entity);
	void RemoveGameEntityWithVision(IGameEntityWithVision entity);
	void ForceRefresh(long additionalRefreshBits = 0L);
	void ForceRefreshFogOfWar(IFogOfWarProviderEntity fogOfWarProviderEntity);
	void ServerFlushUpdateOrder();
	void AllowSendOrders(bool allow);
}
