/*
 * Defines the shared score reference names and resolves any score-providing event to its score
 * provider list definition. A reference name picks a definition from the database. The database is
 * fetched on the first lookup and cached in a static field for later calls. The class is also a
 * generic score event whose reference name comes from the caller, so one type can report any of
 * the listed names.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class ScoreProviderEvent : EmpireEvent, IScoreProviderEvent
{
	/// <summary>
	/// These are reference names used as ScoreProviderReferenceName. Each must match a
	/// ScoreProviderListDefinition entry to resolve; otherwise the lookup logs an error and yields
	/// null.
	/// </summary>
	public static readonly StaticString HeroAssignedToFleet = (StaticString)"HeroAssignedToFleet";
	public static readonly StaticString HeroAssignedToSystem = (StaticString)"HeroAssignedToSystem";
	public static readonly StaticString HeroRecruited = (StaticString)"HeroRecruited";
	public static readonly StaticString HeroInjured = (StaticString)"HeroInjured";
	public static readonly StaticString FleetHasAttackedAnEnemy = (StaticString)"FleetHasAttackedAnEnemy";
	public static readonly StaticString FleetGotAttackedByAnEnemy = (StaticString)"FleetGotAttackedByAnEnemy";
	public static readonly StaticString FleetHasInterceptedAnEnemy = (StaticString)"FleetHasInterceptedAnEnemy";
	public static readonly StaticString FleetGotInterceptedByAnEnemy = (StaticString)"FleetGotInterceptedByAnEnemy";
	public static readonly StaticString BattleLost = (StaticString)"BattleLost";
	public static readonly StaticString BattleWon = (StaticString)"BattleWon";
	public static readonly StaticString OutpostCreated = (StaticString)"OutpostCreated";
	public static readonly StaticString SystemColonized = (StaticString)"SystemColonized";
	public static readonly StaticString SystemDecolonized = (StaticString)"SystemDecolonized";
	public static readonly StaticString ConstellationOwned = (StaticString)"ConstellationOwned";
	public static readonly StaticString SystemLostToInfluence = (StaticString)"SystemLostToInfluence";
	public static readonly StaticString SystemGainedFromInfluence = (StaticString)"SystemGainedFromInfluence";
	public static readonly StaticString SystemLostToGroundBattle = (StaticString)"SystemLostToGroundBattle";
	public static readonly StaticString SystemGainedFromGroundBattle = (StaticString)"SystemGainedFromGroundBattle";
	public static readonly StaticString PlanetLost = (StaticString)"PlanetLost";
	public static readonly StaticString PlanetGained = (StaticString)"PlanetGained";
	public static readonly StaticString MinorEmpireAssimilated = (StaticString)"MinorEmpireAssimilated";
	public static readonly StaticString ConstellationFullyDiscovered = (StaticString)"ConstellationFullyDiscovered";
	public static readonly StaticString MarketplaceDiscovered = (StaticString)"MarketplaceDiscovered";
	public static readonly StaticString AcademyDiscovered = (StaticString)"AcademyDiscovered";
	public static readonly StaticString MinorEmpireMet = (StaticString)"MinorEmpireMet";
	public static readonly StaticString MajorEmpireMet = (StaticString)"MajorEmpireMet";
	public static readonly StaticString StarSystemNodeDiscovered = (StaticString)"StarSystemNodeDiscovered";
	public static readonly StaticString SpecialNodeDiscovered = (StaticString)"SpecialNodeDiscovered";
	public static readonly StaticString UniquePlanetDiscovered = (StaticString)"UniquePlanetDiscovered";
	/// <summary>
	/// Unlike the others, this name is a format pattern: formatting it with 25 gives
	/// GalaxyDiscoveredAt25Percents.
	/// </summary>
	public static readonly StaticString GalaxyDiscoveryMilestoneReached = (StaticString)"GalaxyDiscoveredAt{0}Percents";
	public static readonly StaticString OwnedFleetDockedToNode = (StaticString)"OwnedFleetDockedToNode";
	public static readonly StaticString OwnedNodeGotDockedTo = (StaticString)"OwnedNodeGotDockedTo";
	public static readonly StaticString TechnologyStageUnlocked = (StaticString)"TechnologyStageUnlocked";
	public static readonly StaticString SystemLeveledUp = (StaticString)"SystemLeveledUp";
	public static readonly StaticString NewPopulationInEmpire = (StaticString)"NewPopulationInEmpire";
	public static readonly StaticString TradingCompanyHQPlaced = (StaticString)"TradingCompanyHQPlaced";
	public static readonly StaticString TradingCompanyBranchPlaced = (StaticString)"TradingCompanyBranchPlaced";
	public static readonly StaticString ImprovementScrapped = (StaticString)"ImprovementScrapped";
	public static readonly StaticString ShipScrapped = (StaticString)"ShipScrapped";
	public static readonly StaticString PlanetTerraformed = (StaticString)"PlanetTerraformed";
	public static readonly StaticString AnomalyImproved = (StaticString)"AnomalyImproved";

	/// <summary>
	/// Static cache, null until the first non-empty lookup, then reused by every later call.
	/// </summary>
	private static IDatabase<ScoreProviderListDefinition> scoreProviderListDefinitionDatabase;

	/// <summary>
	/// The name is stored as given. An empty name makes later lookups return null without logging.
	/// </summary>
	public ScoreProviderEvent(Cyrotor.Unity.Game.Empire empire, StaticString scoreProviderListDefinitionName) : base(empire)
	{
		this.ScoreProviderReferenceName = scoreProviderListDefinitionName;
	}

	public StaticString ScoreProviderReferenceName { get; private set; }

	/// <summary>
	/// Works on any IScoreProviderEvent, not just this class, so the other events' fixed names go
	/// through the same lookup.
	/// </summary>
	public static ScoreProviderListDefinition GetScoreProviderListDefinition(IScoreProviderEvent scoreProviderEvent)
	{
		// A null or empty reference returns null without touching the database or logging.
		if (string.IsNullOrEmpty(scoreProviderEvent.ScoreProviderReferenceName))
		{
			return null;
		}
		return ScoreProviderEvent.GetScoreProviderListDefinitionFromName(scoreProviderEvent.ScoreProviderReferenceName);
	}

	/// <summary>
	/// Returns the matching definition, or null for an empty or unknown name. Only the unknown case
	/// logs an error.
	/// </summary>
	public static ScoreProviderListDefinition GetScoreProviderListDefinitionFromName(StaticString scoreProviderListDefinitionName)
	{
		if (string.IsNullOrEmpty(scoreProviderListDefinitionName))
		{
			return null;
		}
		// Lazy fetch: the database is requested once, on the first non-empty lookup, so it must be
		// loaded by then. The assertion flags a missing database.
		if (ScoreProviderEvent.scoreProviderListDefinitionDatabase == null)
		{
			ScoreProviderEvent.scoreProviderListDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ScoreProviderListDefinition>(false);
			Game.AssertNotNull(ScoreProviderEvent.scoreProviderListDefinitionDatabase);
		}
		ScoreProviderListDefinition result;
		if (ScoreProviderEvent.scoreProviderListDefinitionDatabase.TryGetValue(scoreProviderListDefinitionName, out result))
		{
			return result;
		}
		// A missing entry is logged, not thrown, so callers must handle the null result.
		Game.LogError("Could not find GaugeFillerDefinition '{0}'", scoreProviderListDefinitionName);
		return null;
	}

	#region IScoreProviderEvent

	/// <summary>
	/// Explicit interface members forward to the base event's empire and instigator.
	/// </summary>
	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get { return base.Empire; }
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get { return base.Instigator; }
	}

	#endregion
}
