/*
 * Turns counts of blockaded trading routes and structures into war points for the blockading
 * empire against a victim. TryApplyWarPointsGain finds the war opposing the two empires and looks
 * up one reward definition per route and one per structure. It weights each reward by its count
 * and transfers the total to the blockader's side of that war. It returns false when there is no
 * war or a definition is missing; otherwise it returns whether the total was positive.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventTradingRouteBlockadeTick : EmpireEvent, IWarPointsProvider
{
	static readonly StaticString RouteRewardDefinitionName = (StaticString)"TradingRouteBlockadeTurnEnded";
	static readonly StaticString StructureRewardDefinitionName = (StaticString)"TradingRouteStructureBlockadeTurnEnded";

	public EventTradingRouteBlockadeTick(Empire empire, Empire victim, int routesBlockadeCount, int structuresBlockadeCount) : base(empire)
	{
		Victim = victim;
		RoutesBlockadeCount = routesBlockadeCount;
		StructuresBlockadeCount = structuresBlockadeCount;
	}

	public Empire Victim { get; private set; }
	public int RoutesBlockadeCount { get; private set; }
	public int StructuresBlockadeCount { get; private set; }

	#region IWarPointsProvider

	public bool TryApplyWarPointsGain()
	{
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance;
		if (!diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires((Empire)this.Empire, this.Victim, out warInstance))
		{
			return false;
		}
		var warPointsRewardDefinitionDatabase = Databases.GetDatabase<WarPointsRewardDefinition>(false);
		Game.AssertNotNull(warPointsRewardDefinitionDatabase);
		WarPointsRewardDefinition routeRewardDefinition;
		if (!warPointsRewardDefinitionDatabase.TryGetValue(RouteRewardDefinitionName, out routeRewardDefinition))
		{
			Data.LogError("Could not retrieve WarPointsRewardDefinition '{0}' from database.", RouteRewardDefinitionName);
			return false;
		}
		var warPointsForRoute = routeRewardDefinition.ComputeValue();
		WarPointsRewardDefinition structureRewardDefinition;
		if (!warPointsRewardDefinitionDatabase.TryGetValue(StructureRewardDefinitionName, out structureRewardDefinition))
		{
			Data.LogError("Could not retrieve WarPointsRewardDefinition '{0}' from database.", StructureRewardDefinitionName);
			return false;
		}
		var warPointsForStructure = structureRewardDefinition.ComputeValue();
		// Negative totals clamp to zero. For example, rewards of 1.5 per route and 2 per
		// structure, with 3 routes and 1 structure, give 4.5 + 2 = 6.5.
		var warPointsTotal = Math.Max(0f, warPointsForRoute * this.RoutesBlockadeCount + warPointsForStructure * this.StructuresBlockadeCount);
		// The empire's own index selects both its war group and its entry within it; a zero total
		// is still transferred.
		warInstance.GetWarGroup(Empire.Index).GetWarEmpire(Empire.Index).TransferWarPoints(warPointsTotal, WarEmpire.Sources.BlockadedTradingRoutes);
		if (GameManager.Preferences.DiplomacyCompleteLogs)
		{
			Game.Log("[IWarPointsProvider] Transfer {0:0.00} WP to {1} based on '{2}'.", warPointsTotal, Empire.Name, GetType());
		}
		return warPointsTotal > 0;
	}

	#endregion
}
