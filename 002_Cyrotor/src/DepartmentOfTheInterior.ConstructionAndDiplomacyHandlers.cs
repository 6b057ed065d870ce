/*
 * Applies the effects of finished constructions and changes in diplomatic abilities to this
 * empire's planets and star systems, and declares the agency's shared static keys and helper
 * types. Each of the four construction handlers returns early unless the action is Completed.
 * Three of them look up the colonized planet or star system by the construction context GUID
 * before acting. The diplomatic handler refreshes systems or raises dirty flags that other code
 * reads later. Most static members are registry keys or names of simulation elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Event;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game.Orders;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// When an anomaly reduction completes, it reduces the anomaly on the target planet and
	/// notifies the event service so the empire's score can count it.
	/// </summary>
	private void DepartmentOfIndustry_AnomalyReductionConstructionchange(object sender, ConstructionChangeEventArgs e)
	{
		ColonizedPlanet colonizedPlanet;
		// The lookup runs before the action check, so an unknown GUID logs this error for every
		// action, not only for Completed.
		if (!this.gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(e.Construction.ConstructionContext.GUID, out colonizedPlanet))
		{
			Diagnostics.LogError("Invalid planet guid while trying to queue/dequeue a planet colonization.");
			return;
		}
		ConstructionChangeEventAction action = e.Action;
		if (action != ConstructionChangeEventAction.Completed)
		{
			return;
		}
		// Uses an `as` cast, so the constructible element is expected to be an
		// AnomalyReductionDefinition whenever this handler fires.
		AnomalyReductionDefinition anomalyReductionDefinition = e.Construction.ConstructibleElement as AnomalyReductionDefinition;
		anomalyReductionDefinition.ReduceAnomaly(colonizedPlanet.Planet);
		Game.Assert(this.eventService != null && this.eventService.IsAlive);
		this.eventService.Target.Notify(new ScoreProviderEvent(this.empire, ScoreProviderEvent.AnomalyImproved));
	}

	/// <summary>
	/// When a recipe completes, it turns the construction into a RecipeImprovement, attaches it to
	/// the star system and refreshes the system.
	/// </summary>
	private void DepartmentOfIndustry_RecipeConstructionchange(object sender, ConstructionChangeEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem;
		if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(e.Construction.ConstructionContext.GUID, out colonizedStarSystem))
		{
			Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a recipe.");
			return;
		}
		ConstructionChangeEventAction action = e.Action;
		if (action != ConstructionChangeEventAction.Completed)
		{
			return;
		}
		// Any fast-forwarded improvement is destroyed before the new recipe improvement is added,
		// so the two never exist together on the system.
		if (colonizedStarSystem.FastForwardedImprovementGUID.IsValid)
		{
			colonizedStarSystem.DestroyFastForwardedImprovement();
		}
		// Requires Construction.AdditionalGUIDs to hold at least one entry; its first entry is
		// passed on as the new improvement's GUID.
		RecipeImprovement recipeImprovement = this.CreateRecipeImprovement(e.Construction.ConstructibleElement, e.Construction.AdditionalGUIDs[0]);
		this.AddRecipeImprovement(colonizedStarSystem, recipeImprovement);
		// Refreshes the system after the improvement is added, so values derived from it take the
		// new improvement into account.
		colonizedStarSystem.Refresh(false);
	}

	/// <summary>
	/// When a planet curiosity expedition completes, it marks the construction done and lets this
	/// empire alone discover the curiosity, using a seed derived from the galaxy and the turn.
	/// </summary>
	private void DepartmentOfIndustry_PlanetCuriosityExpeditionConstructionchange(object sender, ConstructionChangeEventArgs e)
	{
		Game.AssertNotNull(e.Construction);
		if (e.Action != ConstructionChangeEventAction.Completed)
		{
			return;
		}
		PlanetCuriosityExpeditionConstruction planetCuriosityExpeditionConstruction = e.Construction as PlanetCuriosityExpeditionConstruction;
		Game.AssertNotNull(planetCuriosityExpeditionConstruction);
		// The flag is set before discovery, so the construction already reads as completed while
		// Discover runs.
		planetCuriosityExpeditionConstruction.IsAlreadyCompleted = true;
		Curiosity curiosity = planetCuriosityExpeditionConstruction.PlanetCuriosityExpeditionContext.Curiosity;
		Game.AssertNotNull(curiosity);
		IGameService currentGameService = Services.GetService<IGameService>();
		Game.Assert(currentGameService != null);
		Game game = currentGameService.Game as Game;
		// The seed combines the galaxy seed with the current turn, so it differs from turn to turn
		// within one game; for example, a galaxy seed of 1000 on turn 5 gives 1005.
		int seedRandomizer = (int)game.Galaxy.Seed + game.Turn;
		curiosity.Discover(new Empire[]
		{
			this.empire
		}, seedRandomizer);
	}

	/// <summary>
	/// When a terraformation completes, it terraforms the target planet with the definition being
	/// built and raises an EventPlanetTerraformed for this empire.
	/// </summary>
	private void DepartmentOfIndustry_PlanetTerraformationConstructionchange(object sender, ConstructionChangeEventArgs e)
	{
		ColonizedPlanet colonizedPlanet;
		if (!this.gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(e.Construction.ConstructionContext.GUID, out colonizedPlanet))
		{
			Diagnostics.LogError("Invalid planet guid while trying to queue/dequeue a planet colonization.");
			return;
		}
		Planet planet = colonizedPlanet.Planet;
		Game.AssertNotNull(planet);
		Game.AssertNotNull(e.Construction.ConstructibleElement);
		// The planet and the definition are asserted before the action check, so they are checked
		// for every action, not only for Completed.
		PlanetTerraformationDefinition planetTerraformationDefinition = e.Construction.ConstructibleElement as PlanetTerraformationDefinition;
		Game.AssertNotNull(planetTerraformationDefinition);
		ConstructionChangeEventAction action = e.Action;
		if (action != ConstructionChangeEventAction.Completed)
		{
			return;
		}
		planet.Terraform(planetTerraformationDefinition);
		Game.Assert(this.eventService != null && this.eventService.IsAlive);
		IEventService registeredEventService = Services.GetService<IEventService>();
		Game.AssertNotNull(registeredEventService);
		this.eventService.Target.Notify(new EventPlanetTerraformed(this.empire, planet));
	}

	/// <summary>
	/// Reacts to a diplomatic ability being added or removed; the checks below are independent, so
	/// one change can match more than one of them.
	/// </summary>
	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		// An influence ability change, whether added or removed, refreshes the influence state and
		// the docked entity count of every colonized star system.
		if (e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.FriendlyInfluence || e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.HostileInfluence || e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.NeutralInfluence)
		{
			for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
			{
				this.ColonizedStarSystems[i].RefreshInfluenceState();
				this.ColonizedStarSystems[i].Node.UpdateDockedEntitiesCount();
			}
		}
		// Only an added siege ability sets the flag; removing one leaves it unchanged.
		if (e.Action == DiplomaticAbilityChangeEventArgs.ChangeAction.Add && (e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.SiegeInfluencedSystems || e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.SiegeOwnedSystems))
		{
			this.AllSystemsSiegeDirty = true;
		}
		// Migration depends on both empires, so the other empire's interior agency is flagged as
		// well, if it has one.
		if (e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.Migration)
		{
			this.AllMigrationDirty = true;
			DepartmentOfTheInterior otherInterior = e.EmpireWithWhichTheAbilityChanged.GetAgency<DepartmentOfTheInterior>();
			if (otherInterior != null)
			{
				otherInterior.AllMigrationDirty = true;
			}
		}
	}

	/// <summary>
	/// A change in which systems influence a minor home system refreshes the simulation of minor
	/// relations; null is passed as the argument.
	/// </summary>
	private void MinorHomeSystemNode_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs e)
	{
		this.departmentOfForeignAffairs.RefreshMinorRelationsSimulation(null);
	}

	/// <summary>
	/// Registry paths under the DepartmentOfTheInterior gameplay section, used as keys for formulas
	/// and settings.
	/// </summary>
	private static readonly StaticString AssimilationThresholdFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/AssimilationThresholdFormula";

	private static readonly StaticString InfluenceConversionGainNoneFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_None";

	private static readonly StaticString InfluenceConversionGainOwnerFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Owner";

	private static readonly StaticString InfluenceConversionGainFriendFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Friend";

	private static readonly StaticString InfluenceConversionGainNeutralFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Neutral";

	private static readonly StaticString InfluenceConversionGainFoeFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Foe";

	private static readonly StaticString DelayBetweenInfluenceEventsRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/DelayBetweenInfluenceEvents";

	/// <summary>
	/// A single static interpreter context shared by every instance of the agency.
	/// </summary>
	private static InterpreterContext influenceConversionGainInterpreterContext = new InterpreterContext();

	private static readonly StaticString EnrollInfluenceCostFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/EnrollInfluenceCostFormula";

	private static readonly StaticString EnrollSystemGrowthCostFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/EnrollColonizedStarSystemGrowthCostFormula";

	private static readonly StaticString EnrollManpowerGainFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/EnrollManpowerGainFormula";

	public static StaticString InvasionEffectDescriptorType = "InvasionEffect";

	private static readonly StaticString RebellionShipNeededTagName = "ShipForBattle";

	private static readonly StaticString RebellionShipForbiddenTagName = "ShipRoleHero";

	private static readonly StaticString RebellionFleetMissionName = "GotoAndInvade";

	/// <summary>
	/// Public, mutable static values with Debug names; spawning is off by default, since the
	/// affinity is null and the count is zero.
	/// </summary>
	public static StaticString DebugAffinityToUseToSpawnPopulation = null;

	public static int DebugPopulationsCountToSpawn = 0;

	/// <summary>
	/// Static, so one lock object is shared across every DepartmentOfTheInterior instance.
	/// </summary>
	private static object growthLock = new object();

	private static readonly StaticString RebellionTriggerProbabilityRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/RebellionTriggerProbabilityFormula";

	private static readonly StaticString DebugTimeBubbleVarName = "Debug_FactionTraitTimeBubble";

	private static readonly StaticString NotificationTimeBubbleUnusedPeriodKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/NotificationTimeBubbleUnusedPeriod";

	public static readonly StaticString InfluenceConversionCostFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionCostFormula";

	internal static readonly StaticString ReadOnlyUniques = "Uniques";

	private static StaticString classLostSystemsDescriptorReference = "ClassLostSystems";

	/// <summary>
	/// A relative simulation path that points up one level to ClassEmpire.
	/// </summary>
	private static SimulationPath empireSimulationPath = new SimulationPath("../ClassEmpire");

	/// <summary>
	/// Collects the population star systems that provide one output desire; AppearancesCount is
	/// simply how many providers were added.
	/// </summary>
	public class OutputDesireData
	{
		public List<PopulationStarSystem> Providers { get; private set; }

		public OutputDesireData()
		{
			this.Providers = new List<PopulationStarSystem>();
		}

		public int AppearancesCount
		{
			get
			{
				return this.Providers.Count;
			}
		}

		/// <summary>
		/// Null providers are ignored but duplicates are kept, so adding the same system twice
		/// gives an AppearancesCount of 2.
		/// </summary>
		public void AddProvider(PopulationStarSystem provider)
		{
			if (provider == null)
			{
				return;
			}
			this.Providers.Add(provider);
		}

		public void ClearProviders()
		{
			this.Providers.Clear();
		}
	}

	/// <summary>
	/// Both delegates take the space root and the agency that owns it, one for registering and one
	/// for unregistering.
	/// </summary>
	public delegate void RegisterSpaceRootEvent(SpaceRoots spaceRoot, DepartmentOfTheInterior departmentOfTheInterior);

	public delegate void UnRegisterSpaceRootEvent(SpaceRoots spaceRoot, DepartmentOfTheInterior departmentOfTheInterior);
}
