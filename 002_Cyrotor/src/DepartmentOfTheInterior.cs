/*
 * Keeps an empire's colonized star systems, populations and roots, and carries out colonization
 * and population assimilation for it. Assimilation is checked by CanAssimilatePopulation and
 * HasEnoughPopulationForAssimilation. AssimilatePopulation then takes units of the affinity off
 * the most populated systems one at a time, records the affinity, refreshes every population and
 * system, and recomputes both thresholds from a registry formula. Colonizing a home system starts
 * with GetOrGenerateGUIDsForColonization, which reuses GUIDs of entities already on the node,
 * before ColonizeHome founds the colony and runs the faction trait commands waiting for it.
 * CreateExploitedStarSystem and CreatePirateLair build other kinds of systems on a node and make
 * this empire the cause of decay for the other systems there, while RemoveColonizedPlanet tears
 * down a single planet.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;
using Base.Simulation.Game.Orders.GameClient;
using AI;

// Each OrderProcessor attribute pairs an order type with the name its processor is registered
// under, and SerializationVersion stamps the data format version of this agency.
[OrderProcessor(typeof(OrderAddRepresentatives), "AddRepresentatives"), OrderProcessor(typeof(OrderAddTimeBubbleStock), "AddTimeBubbleStock"), OrderProcessor(typeof(OrderApplyPopulationBoost), "ApplyPopulationBoost"), OrderProcessor(typeof(OrderApplyPopulationDesires), "ApplyPopulationDesires"), OrderProcessor(typeof(OrderApplyRebellionSuppressionAction), "ApplyRebellionSuppressionAction"), OrderProcessor(typeof(OrderAssimilatePopulation), "AssimilatePopulation"), OrderProcessor(typeof(OrderBuyoutSystem), "BuyoutSystem"), OrderProcessor(typeof(OrderCaptureStarSystemWithGroundBattle), "CaptureStarSystemWithGroundBattle"), OrderProcessor(typeof(OrderCaptureStarSystemWithInfluence), "CaptureStarSystemWithInfluence"), OrderProcessor(typeof(OrderChangeOutpostGrowthProvider), "ChangeOutpostGrowthProvider"), OrderProcessor(typeof(OrderChangeStarSystemState), "ChangeStarSystemState"), OrderProcessor(typeof(OrderColonize), "Colonize"), OrderProcessor(typeof(OrderColonizeExploitedStarSystemPlanet), "ColonizeExploitedStarSystemPlanet"), OrderProcessor(typeof(OrderColonizeWithDust), "ColonizeWithDust"), OrderProcessor(typeof(OrderColonizeWithRoots), "ColonizeWithRoots"), OrderProcessor(typeof(OrderCreateExploitedStarSystem), "CreateExploitedStarSystem"), OrderProcessor(typeof(OrderCreateTimeBubble), "CreateTimeBubble"), OrderProcessor(typeof(OrderDecolonize), "Decolonize"), OrderProcessor(typeof(OrderDeliverPopulation), "DeliverPopulation"), OrderProcessor(typeof(OrderDestroyTimeBubble), "DestroyTimeBubble"), OrderProcessor(typeof(OrderEnroll), "Enroll"), OrderProcessor(typeof(OrderExecuteCommandsWaitingForHomeSystem), "ExecuteCommandsWaitingForHomeSystem"), OrderProcessor(typeof(OrderRenamePlanet), "RenamePlanet"), OrderProcessor(typeof(OrderRenameStarSystem), "RenameStarSystem"), OrderProcessor(typeof(OrderReorganizePopulationsOnSystem), "ReorganizePopulationsOnSystem"), OrderProcessor(typeof(OrderSetDefaultHappinessStatusSetDefinition), "SetDefaultHappinessStatusSetDefinition"), OrderProcessor(typeof(OrderSetGameNodeDiscoveryStatus), "SetGameNodeDiscoveryStatus"), OrderProcessor(typeof(OrderSetPlanetDepletion), "SetPlanetDepletion"), OrderProcessor(typeof(OrderSetSpaceportDestination), "SetSpaceportDestination"), OrderProcessor(typeof(OrderSetSystemSupervisor), "SetSystemSupervisor"), OrderProcessor(typeof(OrderSpawnCuriosity), "SpawnCuriosity"), OrderProcessor(typeof(OrderSpawnImprovement), "SpawnImprovement"), OrderProcessor(typeof(OrderSwapColonizedStarSystemOwner), "SwapColonizedStarSystemOwner"), OrderProcessor(typeof(OrderTransferPopulationFromPlanetToPlanet), "TransferPopulationFromPlanetToPlanet"), OrderProcessor(typeof(OrderTransferPopulationOnSystem), "TransferPopulationOnSystem"), OrderProcessor(typeof(OrderTransferSpaceportPopulation), "TransferSpaceportPopulation"), OrderProcessor(typeof(OrderTriggerStarSystemRebellion), "TriggerStarSystemRebellion"), SerializationVersion(9u)]
public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	// Returned as-is by AssimilatedPopulationAffinitiesForAI; it is a separate list from
	// AssimilatedPopulationAffinities, which is the one AssimilatePopulation appends to.
	private List<StaticString> assimilatedPopulationForAI = new List<StaticString>();

	// Static, so it is shared by every empire: it is tokenized from the registry formula on the
	// first ComputeAssimilationThreshold call and reused afterwards, even though the registry
	// string is read again on each call.
	private static object[] assimilationThresholdFormulaTokens;

	// Built lazily by ColonizedStarSystems as a read-only view over starSystems, so it reflects
	// later additions and removals without being rebuilt.
	private ReadOnlyCollection<ColonizedStarSystem> cachedColonizedStarSystems;

	// Active systems; AllColonizedStarSystems yields these before the ones in starSystemsLost.
	private readonly List<ColonizedStarSystem> starSystems = new List<ColonizedStarSystem>();

	private readonly List<ColonizedStarSystem> starSystemsLost = new List<ColonizedStarSystem>();

	// Set when ColonizeHome is asked to colonize but CanColonize is false.
	private bool needsAHomeSystem;

	private List<StaticString> colonizedPlanetTypes = new List<StaticString>();

	private int[] discoveryMilestones;

	private Dictionary<GameNode, EntityExploration.State> nodeExplorationStates;

	private Dictionary<EntityExploration.State, int> nodeExplorationStatesProgress;

	private bool revealWormholesProcessed;

	private readonly Dictionary<StaticString, Population> populationsByAffinity = new Dictionary<StaticString, Population>();

	private Dictionary<StaticString, List<int>> populationCollectionBonusThresholdsNotified = new Dictionary<StaticString, List<int>>();

	private List<SpaceRoots> roots = new List<SpaceRoots>();

	private List<GameEntityGUID> lostRootsConnectivitySystemIDs = new List<GameEntityGUID>();

	private List<GameEntityGUID> starSystemGuids;

	private List<GameEntityGUID> starSystemsLostGuids;

	private List<GameEntityGUID> rootedNodesGuids;

	private int notificationTimeBubbleUnusedPeriod = 1;

	private Dictionary<string, int> timeBubbleStockByName;

	private List<TimeBubble> timeBubbles = new List<TimeBubble>();

	private GameEntityGUID serializeHomeSystemNodeGUID;

	private uint versionNumber;

	// Cleared and refilled on every threshold computation, and locked for the whole evaluation so
	// that two computations cannot interleave their registered variables.
	private InterpreterContext interpreterContext = new InterpreterContext();

	private static object[] influenceConversionGainNoneFormulaTokens;

	private static object[] influenceConversionGainOwnerFormulaTokens;

	private static object[] influenceConversionGainFriendFormulaTokens;

	private static object[] influenceConversionGainNeutralFormulaTokens;

	private static object[] influenceConversionGainFoeFormulaTokens;

	private int delayBetweenInfluenceEvents;

	private object[] enrollInfluenceCostFormulaTokens;

	private object[] enrollGrowthCostFormulaTokens;

	private int turnsSinceTimeBubbleIdle;

	private ReadOnlyCollection<TimeBubble> cachedTimeBubbles;

	private object[] manpowerGainFormulaTokens;

	private DepartmentOfIndustry departmentOfIndustry;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private DepartmentOfScience departmentOfScience;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;

	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepository;

	private Cyrotor.WeakReference<IPositioningService> positioningService;

	private Cyrotor.WeakReference<Cyrotor.Unity.Game.IGameService> gameService;

	private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> eventService;

	private Cyrotor.WeakReference<IEndTurnService> endTurnService;

	private Cyrotor.WeakReference<IEternalImprovementManagementService> eternalService;

	private Cyrotor.WeakReference<ITimeBubbleRepositoryService> timeBubbleRepo;

	private static Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> descriptorDatabase;

	private static Cyrotor.Unity.Framework.IDatabase<PlanetReserveDefinition> planetReserveDatabase;

	private static Cyrotor.Unity.Framework.IDatabase<PropagatedPlanetPropertyDefinition> propagatedPropertiesDatabase;

	private static Cyrotor.Unity.Framework.IDatabase<PropagatedPlanetDescriptorDefinition> propagatedDescriptorsDatabase;

	private SimulationObjectWrapper uniques;

	private Empire[] majorEmpires;

	private List<FailureInfo> failureInfoCache = new List<FailureInfo>();

	private List<GameEntityGUID> pendingDecolonizations = new List<GameEntityGUID>();

	private static object[] growthFormulaTokens;

	private static InterpreterContext growthInterpreterContext;

	private static object[] planetScoreFormulaTokens;

	private static InterpreterContext planetScoreInterpreterContext;

	private bool superColonizationWasFree = true;

	private static Cyrotor.Unity.Simulation.SimulationDescriptor majorPopulationDescriptor;

	private static Cyrotor.Unity.Simulation.SimulationDescriptor nonMajorPopulationDescriptor;

	private static object[] rebellionTriggerProbabilityFormulaTokens;

	private float rebellionValue;

	private bool shouldTriggeRebellion;

	private ReadOnlyCollection<SpaceRoots> readOnlyRoots;

	private SimulationObjectWrapper lostSystemsSimulationWrapper;

	public DepartmentOfTheInterior(Empire empire) : base(empire)
	{
	}

	// Raised last in AssimilatePopulation, after the event service has been notified, and only
	// when at least one handler is attached.
	public event System.Action PopulationAssimilated;

	public List<StaticString> AssimilatedPopulationAffinities
	{
		get;
		private set;
	}

	public List<StaticString> AssimilatedPopulationAffinitiesForAI
	{
		get
		{
			return assimilatedPopulationForAI;
		}
	}

	public float AssimilationPopulationThreshold
	{
		get;
		private set;
	}

	public float AssimilationPopulationNextThreshold
	{
		get;
		private set;
	}

	// Only empires whose faction affinity matches this value pass the first check in
	// CanAssimilatePopulation.
	public bool IsGeneHunter()
	{
		return empire.Faction.Affinity.Name == FactionTrait.AffinityGameplayHoratio;
	}

	public bool HasAssimilatedPopulation(StaticString affinity)
	{
		return AssimilatedPopulationAffinities.Contains(affinity);
	}

	// Checks run in order: the empire must be a gene hunter, the affinity must not be assimilated
	// yet and must not be the faction's major affinity. An affinity the empire holds no population
	// of passes, while one it does hold passes only if its definition is not invincible.
	public bool CanAssimilatePopulation(StaticString affinity)
	{
		if (!IsGeneHunter())
		{
			return false;
		}
		if (HasAssimilatedPopulation(affinity))
		{
			return false;
		}
		if (empire.Faction.MajorPopulationAffinity.Affinity == affinity)
		{
			return false;
		}
		Population populationByAffinity = GetPopulationByAffinity(affinity);
		if (populationByAffinity != null)
		{
			return !populationByAffinity.PopulationDefinition.IsInvincible;
		}
		return true;
	}

	public bool HasEnoughPopulationForAssimilation(StaticString affinity)
	{
		// A missing affinity counts as zero. Because the threshold is a float, a threshold of 2.5
		// needs a count of 3.
		int affinityCount = (PopulationsByAffinity.ContainsKey(affinity) ? PopulationsByAffinity[affinity].Count : 0);
		return (affinityCount >= AssimilationPopulationThreshold);
	}

	private void AssimilatePopulation(StaticString assimilatedAffinity)
	{
		Game.Assert(!AssimilatedPopulationAffinities.Contains(assimilatedAffinity), "{0} has already been assimilated", new object[1]
		{
			assimilatedAffinity
		});
		// Each pass removes one unit and lowers the remaining threshold by one, so a fractional
		// threshold rounds up. For example, 2.5 runs passes at 2.5, 1.5 and 0.5, taking three
		// units, which matches what HasEnoughPopulationForAssimilation demanded.
		float remainingThreshold = AssimilationPopulationThreshold;
		while (remainingThreshold > 0f)
		{
			// Re-sorted on every pass because the previous transfer changed the counts, so each
			// unit comes from whichever system is currently most populated and still holds the
			// affinity.
			ColonizedStarSystem[] systemsByPopulation = ColonizedStarSystems.OrderByDescending((ColonizedStarSystem starSystem) => starSystem.PopulationCount).ToArray();
			bool transferred = false;
			foreach (ColonizedStarSystem colonizedStarSystem in systemsByPopulation)
			{
				Population populationByAffinity = colonizedStarSystem.GetPopulationByAffinity(assimilatedAffinity);
				if (populationByAffinity != null && populationByAffinity.Count > 0)
				{
					// Asks for a change of -1 on this affinity in the chosen system; the break
					// then restarts the search from a fresh sort.
					TransferPopulationOnStarSystem(colonizedStarSystem, assimilatedAffinity, -1, true, null, false);
					remainingThreshold -= 1f;
					transferred = true;
					break;
				}
			}
			// When no system holds the affinity any more, the error is logged and the loop ends by
			// forcing the remainder below zero; the affinity is still recorded as assimilated
			// below.
			if (!transferred)
			{
				Game.LogError("Can't find any star system with population {0}", new object[1]
				{
					assimilatedAffinity
				});
				remainingThreshold = -1f;
			}
		}
		// Recorded before the refreshes so that each population and every system, lost ones
		// included, sees the new assimilation state.
		AssimilatedPopulationAffinities.Add(assimilatedAffinity);
		foreach (KeyValuePair<StaticString, Population> item in PopulationsByAffinity)
		{
			Population value = item.Value;
			value.RefreshAssimilation(empire);
		}
		foreach (ColonizedStarSystem allColonizedStarSystem in AllColonizedStarSystems)
		{
			allColonizedStarSystem.RefreshPopulationsRelationToEmpire();
		}
		// Recomputed only after the count has grown, so the next assimilation is measured against
		// the next formula value.
		ComputeAssimilationThreshold();
		Cyrotor.Unity.Event.IEventService eventServiceTarget = eventService.Target;
		EventPopulationAssimilated _gameEvent = new EventPopulationAssimilated(empire, assimilatedAffinity);
		eventServiceTarget.Notify(_gameEvent);
		if (this.PopulationAssimilated != null)
		{
			this.PopulationAssimilated();
		}
	}

	// Evaluates the registry formula with AssimilatedPopulationsCount set to n for the current
	// threshold and to n + 1 for the next one. If evaluation throws, the exception is logged and
	// the threshold values not yet assigned keep their previous values.
	private void ComputeAssimilationThreshold()
	{
		string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(AssimilationThresholdFormulaRegistryKey);
		if (assimilationThresholdFormulaTokens == null)
		{
			assimilationThresholdFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
		lock (interpreterContext)
		{
			interpreterContext.Clear();
			interpreterContext.Register("AssimilatedPopulationsCount", AssimilatedPopulationAffinities.Count);
			try
			{
				AssimilationPopulationThreshold = (float)Interpreter.Execute(assimilationThresholdFormulaTokens, interpreterContext);
				interpreterContext.Register("AssimilatedPopulationsCount", AssimilatedPopulationAffinities.Count + 1);
				AssimilationPopulationNextThreshold = (float)Interpreter.Execute(assimilationThresholdFormulaTokens, interpreterContext);
			}
			catch (Exception ex)
			{
				Game.LogException(ex);
			}
		}
	}

	public event CollectionChangeEventHandler ColonizedStarSystemCollectionChange;

	// A lazy iterator that indexes the lists and rereads Count on each step, so systems added to
	// either list during enumeration are still reached.
	public IEnumerable<ColonizedStarSystem> AllColonizedStarSystems
	{
		get
		{
			for (int index = 0; index < starSystems.Count; index++)
			{
				yield return starSystems[index];
			}
			for (int index = 0; index < starSystemsLost.Count; index++)
			{
				yield return starSystemsLost[index];
			}
		}
	}

	// Walks both lists and counts only non-null entries, so lost systems are included.
	public int AllColonizedStarSystemsCount
	{
		get
		{
			int count = 0;
			foreach (ColonizedStarSystem allColonizedStarSystem in AllColonizedStarSystems)
			{
				if (allColonizedStarSystem != null)
				{
					count++;
				}
			}
			return count;
		}
	}

	public ReadOnlyCollection<ColonizedStarSystem> ColonizedStarSystems
	{
		get
		{
			return cachedColonizedStarSystems ?? (cachedColonizedStarSystems = starSystems.AsReadOnly());
		}
	}

	// False for any empire with motherships. Otherwise false only when the runtime type is exactly
	// PirateEmpire, because the check compares types with != rather than an is test.
	public bool CanColonize
	{
		get
		{
			if (!empire.HasMotherships)
			{
				return empire.GetType() != typeof(PirateEmpire);
			}
			return false;
		}
	}

	// The property value is rounded to the nearest integer and must equal 1, so 0.6 counts as true
	// while 2 counts as false. CanBuyAllOutposts uses the same rule.
	public bool CanBuyOutposts
	{
		get
		{
			return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.CanBuyoutOutposts)) == 1;
		}
	}

	public bool CanBuyAllOutposts
	{
		get
		{
			return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.CanBuyoutAllOutposts)) == 1;
		}
	}

	public bool HasSuperColonizer
	{
		get
		{
			return empire.HasSuperColonizer;
		}
	}

	public HappinessStatusSetDefinition DefaultColonizedStarSystemHappinessStatusSet
	{
		get;
		private set;
	}

	// Run by ColonizeHome once the home colony exists, and emptied there whether or not they ran.
	public List<FactionTrait.Command> CommandsWaitingForHomeSystem
	{
		get;
		private set;
	}

	// Scans every system the repository holds at the planet's node. The last system owned by this
	// empire becomes the target, and the first existing colonized planet for this planet supplies
	// its GUID. New GUIDs are generated only for what is missing: a new system gets system, hangar
	// and propaganda GUIDs, while an existing system gets only a hangar GUID if it has no hangar.
	// The propaganda GUID stays zero for an existing system, and the method always returns true.
	public bool GetOrGenerateGUIDsForColonization(Planet planet, out GameEntityGUID colonizedStarSystemGUID, out GameEntityGUID colonizedPlanetGUID, out GameEntityGUID hangarGUID, out GameEntityGUID propagandaGUID)
	{
		ColonizedStarSystem colonizedStarSystem = null;
		colonizedStarSystemGUID = GameEntityGUID.Zero;
		colonizedPlanetGUID = GameEntityGUID.Zero;
		hangarGUID = GameEntityGUID.Zero;
		propagandaGUID = GameEntityGUID.Zero;
		foreach (ColonizedStarSystem value in colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition))
		{
			if (value.Empire == empire)
			{
				colonizedStarSystem = value;
			}
			if (!colonizedPlanetGUID.IsValid)
			{
				ColonizedPlanet colonizedPlanet = value.GetColonizedPlanet(planet);
				if (colonizedPlanet != null)
				{
					colonizedPlanetGUID = colonizedPlanet.GUID;
				}
			}
		}
		if (colonizedStarSystem == null)
		{
			colonizedStarSystemGUID = gameEntityRepository.Target.GenerateGUID();
			Game.Assert(colonizedStarSystemGUID.IsValid, "GUID generation failed");
			hangarGUID = gameEntityRepository.Target.GenerateGUID();
			Game.Assert(hangarGUID.IsValid, "GUID generation failed");
		}
		else
		{
			colonizedStarSystemGUID = colonizedStarSystem.GUID;
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			Hangar hangar = departmentOfDefense.GetHangar(colonizedStarSystem);
			if (hangar == null)
			{
				hangarGUID = gameEntityRepository.Target.GenerateGUID();
				Game.Assert(hangarGUID.IsValid, "GUID generation failed");
			}
		}
		if (!colonizedPlanetGUID.IsValid)
		{
			colonizedPlanetGUID = gameEntityRepository.Target.GenerateGUID();
			Game.Assert(colonizedPlanetGUID.IsValid, "GUID generation failed");
		}
		if (colonizedStarSystem == null)
		{
			propagandaGUID = gameEntityRepository.Target.GenerateGUID();
			Game.Assert(propagandaGUID.IsValid, "GUID generation failed");
		}
		return true;
	}

	// HomeSystemNode is assigned before the CanColonize check, so an empire that cannot colonize
	// still gets a home node and is flagged as needing a home system.
	public bool ColonizeHome(Planet planet, GameEntityGUID colonizedStarSystemGUID, GameEntityGUID colonizedPlanetGUID, GameEntityGUID hangarGUID, ColonizationContext context)
	{
		HomeSystemNode = planet.StarSystemNode;
		if (!CanColonize)
		{
			needsAHomeSystem = true;
			return false;
		}
		TransitingPopulation[] minorPopulations = null;
		// The major population takes its count from the faction definition; minor populations are
		// built only when the faction lists any, and otherwise null is passed on.
		TransitingPopulation majorPopulation = new TransitingPopulation(empire.Faction.MajorPopulationAffinity.Count, empire.Faction.MajorPopulationAffinity.Affinity, true);
		if (empire.Faction.MinorPopulationAffinities != null)
		{
			minorPopulations = new TransitingPopulation[empire.Faction.MinorPopulationAffinities.Length];
			for (int i = 0; i < empire.Faction.MinorPopulationAffinities.Length; i++)
			{
				Faction.StartingPopulation startingPopulation = empire.Faction.MinorPopulationAffinities[i];
				minorPopulations[i] = new TransitingPopulation(startingPopulation.Count, startingPopulation.Affinity, false);
			}
		}
		// Founded as a Colony. The final true argument sets this call apart from other uses of
		// ColonizePlanetAndStarSystem; a failure here returns before ownership, roots or waiting
		// commands are touched.
		if (!ColonizePlanetAndStarSystem(planet, colonizedStarSystemGUID, colonizedPlanetGUID, hangarGUID, majorPopulation, StarSystemState.Colony, minorPopulations, context, true))
		{
			return false;
		}
		HomeSystem.SetFullOwnership(true);
		if (CanUseRoots())
		{
			SpaceRoots roots = planet.StarSystemNode.Roots;
			roots.BindAndComplete(empire);
		}
		// Waiting commands are executed only where the empire has a server controller.
		if (empire.PlayerControllers.Server != null)
		{
			for (int j = 0; j < CommandsWaitingForHomeSystem.Count; j++)
			{
				Game.ServerExecuteFactionTraitCommand(empire, CommandsWaitingForHomeSystem[j], false, true);
			}
		}
		// Cleared on every machine, whether or not it ran the commands, so the same commands never
		// run again on a later home colonization.
		CommandsWaitingForHomeSystem.Clear();
		if (planet != null && planet.ColonizedPlanet != null)
		{
			ShowColonizationVideo(planet.ColonizedPlanet);
		}
		return true;
	}

	// Rejects a zero system or hangar GUID and an empty planet GUID array. It also rejects a node
	// that already has a system of this empire which is not lost, looking it up with the true flag
	// of GetStarSystem.
	public ExploitedStarSystem CreateExploitedStarSystem(StarSystemNode node, Mothership mothership, GameEntityGUID systemGuid, GameEntityGUID hangarGUID, GameEntityGUID[] planetsGUID, out Empire decayingSystemOwnerEmpire)
	{
		decayingSystemOwnerEmpire = null;
		IColonizedStarSystemRepositoryService systemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		if (systemGuid == GameEntityGUID.Zero || hangarGUID == GameEntityGUID.Zero || planetsGUID.Length == 0)
		{
			Diagnostics.LogError("Exploited star system creation failed because the provided GUIDs are not valid");
			return null;
		}
		ColonizedStarSystem starSystem = GetStarSystem(node.NodePosition, true);
		if (starSystem != null && starSystem.State != StarSystemState.Lost)
		{
			Game.LogError("There already is a ColonizedStarSystem on this node.");
			return null;
		}
		ExploitedStarSystem exploitedStarSystem = new ExploitedStarSystem(systemGuid, empire, node, mothership);
		InitializeColonizedStarSystem(exploitedStarSystem, hangarGUID);
		// Planet GUIDs are consumed in node order, one per uncolonized colonizable planet, and the
		// loop stops once they run out. With 3 GUIDs and 5 eligible planets, only the first three
		// are colonized; with 5 GUIDs and 2 eligible planets, three GUIDs go unused.
		int planetGUIDIndex = 0;
		for (int i = 0; i < node.Planets.Count; i++)
		{
			Planet planet = node.Planets[i];
			if (!planet.IsColonized && planet.IsColonizable(empire, null))
			{
				ColonizeExploitedStarSystemPlanet(planetsGUID[planetGUIDIndex], exploitedStarSystem, planet, mothership);
				planetGUIDIndex++;
				if (planetGUIDIndex == planetsGUID.Length)
				{
					break;
				}
			}
		}
		empire.Refresh(false);
		node.NotifyColonizationChanged();
		node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, exploitedStarSystem);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		// Every decaying system on the node now credits its decay to this empire. The out value
		// keeps the previous cause from the last such system visited, or stays null when none is
		// decaying.
		foreach (ColonizedStarSystem value in colonizedStarSystemRepositoryService.GetValues(node.NodePosition))
		{
			if (value.IsInDecay)
			{
				decayingSystemOwnerEmpire = value.EmpireWhoCausedDecay;
				value.SetEmpireWhoCausedDecay(empire, empire, true);
			}
		}
		exploitedStarSystem.RefreshHappinessStatus(false);
		return exploitedStarSystem;
	}

	public ColonizedPlanet ColonizeExploitedStarSystemPlanet(GameEntityGUID colonizedPlanetGUID, ExploitedStarSystem exploitedStarSystem, Planet planet, IPopulationOwner<Population> populationOwner)
	{
		// The planet is bound, registered, loaded and added to the system in this order before any
		// population is placed on it.
		ColonizedPlanet colonizedPlanet = new ColonizedPlanet(colonizedPlanetGUID, exploitedStarSystem, planet);
		colonizedPlanet.Bind(exploitedStarSystem, true);
		gameEntityRepository.Target.Register(colonizedPlanet);
		colonizedPlanet.Load();
		exploitedStarSystem.AddColonizedPlanet(colonizedPlanet);
		AddColonizedPlanetTypesFromSystem(exploitedStarSystem);
		((Game)gameService.Target.Game).Galaxy.NotifyPlanetColonization(empire, planet);
		// An owner with no population or no affinities leaves the planet empty.
		if (populationOwner.PopulationCount <= 0 || populationOwner.PopulationsByAffinity.Count <= 0)
		{
			return colonizedPlanet;
		}
		// Only populations whose definition is not unmovable are copied onto the planet.
		List<TransitingPopulation> movablePopulations = new List<TransitingPopulation>();
		int movablePopulationCount = 0;
		foreach (KeyValuePair<StaticString, Population> item in populationOwner.PopulationsByAffinity)
		{
			if (!item.Value.PopulationDefinition.IsUnmovable)
			{
				movablePopulations.Add(new TransitingPopulation(item.Value.Affinity, item.Value.Count, false));
				movablePopulationCount += item.Value.Count;
			}
		}
		float maxPopulation = colonizedPlanet.MaxPopulation;
		// When the movable total exceeds the planet's maximum, each affinity is scaled by the same
		// factor and rounded. For example, a maximum of 6 with 8 of one affinity and 4 of another
		// gives a factor of 0.5, placing 4 and 2; because each count is rounded separately, the
		// sum can differ slightly from the maximum.
		if (maxPopulation < movablePopulationCount)
		{
			float scale = maxPopulation / movablePopulationCount;
			for (int i = 0; i < movablePopulations.Count; i++)
			{
				int scaledCount = Mathf.RoundToInt(movablePopulations[i].Count * scale);
				exploitedStarSystem.AddPopulationOnPlanet(movablePopulations[i].Affinity, scaledCount, colonizedPlanet, false);
			}
		}
		else
		{
			for (int j = 0; j < movablePopulations.Count; j++)
			{
				exploitedStarSystem.AddPopulationOnPlanet(movablePopulations[j].Affinity, movablePopulations[j].Count, colonizedPlanet, false);
			}
		}
		colonizedPlanet.Refresh(false);
		return colonizedPlanet;
	}

	public PirateLair CreatePirateLair(StarSystemNode node, GameEntityGUID lairGUID, GameEntityGUID hangarGUID, int targetEmpireIndex)
	{
		// The lair is given an entry with count 0 for every affinity this empire holds and starts
		// with a full local manpower stock.
		PirateLair pirateLair = new PirateLair(lairGUID, empire, node, targetEmpireIndex);
		InitializeColonizedStarSystem(pirateLair, hangarGUID);
		foreach (KeyValuePair<StaticString, Population> item in PopulationsByAffinity)
		{
			pirateLair.AddPopulation(item.Key, 0, null, true, false);
		}
		pirateLair.SetLocalManpowerStock(pirateLair.GetMaximumLocalManpower());
		node.NotifyColonizationChanged();
		node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, pirateLair);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		// Every other system on the node, whatever its state, is marked as decayed by this empire.
		foreach (ColonizedStarSystem value in colonizedStarSystemRepositoryService.GetValues(node.NodePosition))
		{
			if (value != pirateLair)
			{
				value.SetEmpireWhoCausedDecay(empire, empire, true);
			}
		}
		return pirateLair;
	}

	public void RemoveColonizedPlanet(ColonizedPlanet colonizedPlanet)
	{
		// The owning system is read before the planet is unregistered and removed, then the planet
		// is decolonized, released and disposed in that order.
		ColonizedStarSystem colonizedStarSystem = colonizedPlanet.ColonizedStarSystem;
		gameEntityRepository.Target.Unregister(colonizedPlanet);
		colonizedStarSystem.RemovePlanetColonized(colonizedPlanet);
		colonizedPlanet.Decolonize();
		colonizedPlanet.Release();
		colonizedPlanet.Dispose();
	}
}
