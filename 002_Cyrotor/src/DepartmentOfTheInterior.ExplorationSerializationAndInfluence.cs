/*
 * Handles several parts of an empire's interior state. It plays the colonization cutscene for the
 * local player's planets, keeps a list of colonized planet types, and re-raises changes to the
 * star system collection. It counts galaxy nodes per exploration state to give a discovery ratio,
 * fires milestone events, and reveals wormhole links once. It saves and loads version-gated data;
 * SerializeElements reads the versionNumber that SerializeAttributes stores, so attributes must be
 * serialized first. It evaluates registry formulas through a shared interpreter to get influence
 * conversion gains, which are added each turn, and enrollment costs.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Plays the planet type's default movie, but only when the colonized planet belongs to the
	/// active player controller's empire. A missing GUI element for the type is logged and ends the
	/// call. A missing window or movie file makes it return with nothing shown.
	/// </summary>
	private void ShowColonizationVideo(ColonizedPlanet colonizedPlanet)
	{
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		// A missing gameplay options service does not block the video; only the cutscene option
		// being off or the NoVideo command-line flag does.
		if (gameplayOptionsService != null && (!gameplayOptionsService.EnableColonizationCutscenes || EndlessSpace2Application.CommandLineArguments.NoVideo))
		{
			return;
		}
		Game.AssertNotNull(colonizedPlanet);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
		{
			Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			if (empire != null && empire == colonizedPlanet.Empire)
			{
				// The planet type, cast to a string, is the key for the GUI element that lists the
				// type's movies.
				string name = (string)colonizedPlanet.Planet.Type;
				ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement((StaticString)name);
				if (extendedGuiElement == null)
				{
					Data.LogError("Missing gui element for planet type {0}", new object[]
					{
						name
					});
					return;
				}
				if (extendedGuiElement.Movies != null)
				{
					// Movie paths are stored relative to the streaming assets folder, and only the
					// Default movie type is used.
					string path = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, extendedGuiElement.Movies[Gui.MovieType.Default]);
					ColonizationCutsceneModalWindow window = Gui.GuiService.GetWindow<ColonizationCutsceneModalWindow>(true);
					if (null != window && File.Exists(path))
					{
						Cyrotor.Diagnostics.Log("Playing colonization video '{0}'...", new object[]
						{
							path
						});
						if (window != null)
						{
							IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
							if (mouseCursorService != null)
							{
								// The "Video" cursor key is added before the window opens, and
								// CutsceneModalWindow.RemoveCursorKeyVideo is passed to ShowWindow
								// as the callback.
								mouseCursorService.AddKey("Video");
							}
							window.Bind(colonizedPlanet.Planet);
							window.ShowWindow(path, new System.Action(CutsceneModalWindow.RemoveCursorKeyVideo), true, null, true, null);
						}
					}
					return;
				}
			}
		}
	}

	/// <summary>
	/// Adds each colonized planet's type to colonizedPlanetTypes at most once. The Contains check
	/// keeps the list free of duplicates, so the list holds distinct types in the order they were
	/// first seen.
	/// </summary>
	private void AddColonizedPlanetTypesFromSystem(ColonizedStarSystem colonizedStarSystem)
	{
		for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
		{
			Planet planet = colonizedStarSystem.PlanetsColonized[i].Planet;
			Game.AssertNotNull(planet);
			if (!this.colonizedPlanetTypes.Contains(planet.Type))
			{
				this.colonizedPlanetTypes.Add(planet.Type);
			}
		}
	}

	/// <summary>
	/// Re-raises a change to the colonized star systems as a standard CollectionChangeEventArgs
	/// with this department as sender; it does nothing when no handler is attached.
	/// </summary>
	private void OnColonizedStarSystemsCollectionChange(CollectionChangeAction action, ColonizedStarSystem colonizedStarSystem)
	{
		if (this.ColonizedStarSystemCollectionChange != null)
		{
			this.ColonizedStarSystemCollectionChange(this, new CollectionChangeEventArgs(action, colonizedStarSystem));
		}
	}

	/// <summary>
	/// Runs only where a server player controller exists, which the assert checks. It posts an
	/// order for this empire's index that executes the commands queued until a home system exists.
	/// </summary>
	private void OnMothershipAttachedOnHomeSystem(object sender, TicketRaisedEventArgs args)
	{
		Game.Assert(!(this.empire.PlayerControllers.Server == null), "Server-only function.");
		Order order = new OrderExecuteCommandsWaitingForHomeSystem(this.empire.Index);
		this.empire.PlayerControllers.Server.PostOrder(order);
	}

	/// <summary>
	/// Returns the share of discovery-counted nodes whose recorded state is at or above the
	/// requested one. The denominator is recounted on every call by scanning all galaxy nodes and
	/// skipping those ignored for discovery. Example: with 40 counted nodes, and counts of 10 at
	/// the requested state and 6 at a higher state, the result is 16 / 40 = 0.4.
	/// </summary>
	public float GetNodesExplorationProgressRatio(EntityExploration.State state)
	{
		Game game = this.gameService.Target.Game as Game;
		Game.AssertNotNull(game);
		int countedNodeCount = 0;
		for (int i = 0; i < game.Galaxy.GameNodes.Length; i++)
		{
			if (!game.Galaxy.GameNodes[i].IgnoreForGalaxyDiscovery)
			{
				countedNodeCount++;
			}
		}
		// Returns 0 and logs when no node counts, or when LoadExplorationProgress has not yet
		// created the dictionaries.
		if (countedNodeCount == 0 || this.nodeExplorationStates == null || this.nodeExplorationStatesProgress == null)
		{
			Game.LogError("Empire exploration data queried before it is loaded!", new object[0]);
			return 0f;
		}
		int reachedNodeCount = 0;
		using (Dictionary<EntityExploration.State, int>.Enumerator stateProgressEnumerator = this.nodeExplorationStatesProgress.GetEnumerator())
		{
			while (stateProgressEnumerator.MoveNext())
			{
				KeyValuePair<EntityExploration.State, int> stateProgress = stateProgressEnumerator.Current;
				// Relies on the enum order of EntityExploration.State, so "at least this state"
				// means every key not below the requested value.
				if (stateProgress.Key >= state)
				{
					reachedNodeCount += stateProgress.Value;
				}
			}
		}
		return reachedNodeCount / (float)countedNodeCount;
	}

	/// <summary>
	/// Keeps nodeExplorationStates (the last recorded state per node) and
	/// nodeExplorationStatesProgress (the number of nodes per state) in step: the node's old state
	/// loses one and its new state gains one. A repeat notification with an unchanged state nets to
	/// zero. Nodes ignored for discovery are never recorded, so the counts match the denominator of
	/// GetNodesExplorationProgressRatio. When silent is true, milestone detection is skipped.
	/// </summary>
	public void NotifyNodeExplorationStateChange(GameNode node, bool silent = false)
	{
		EntityExploration.State state = node.Exploration.GetState(this.empire);
		if (this.nodeExplorationStates == null || this.nodeExplorationStatesProgress == null || node.IgnoreForGalaxyDiscovery)
		{
			return;
		}
		float previousProgressPercent = 0f;
		if (!silent)
		{
			// The percentage before the change is taken before any count moves, so it can be
			// compared with the percentage after the change.
			previousProgressPercent = this.GetNodesExplorationProgressRatio(EntityExploration.State.Identified) * 100f;
		}
		// Creates a zero entry for the new state so the increment below finds the key.
		if (!this.nodeExplorationStatesProgress.ContainsKey(state))
		{
			this.nodeExplorationStatesProgress[state] = 0;
		}
		// A node seen for the first time has no earlier state to decrement.
		if (this.nodeExplorationStates.ContainsKey(node))
		{
			Dictionary<EntityExploration.State, int> dictionary;
			EntityExploration.State key;
			(dictionary = this.nodeExplorationStatesProgress)[key = this.nodeExplorationStates[node]] = dictionary[key] - 1;
		}
		this.nodeExplorationStates[node] = state;
		Dictionary<EntityExploration.State, int> progressCounts;
		EntityExploration.State newStateKey;
		(progressCounts = this.nodeExplorationStatesProgress)[newStateKey = state] = progressCounts[newStateKey] + 1;
		if (!silent)
		{
			float nodesExplorationProgressRatio = this.GetNodesExplorationProgressRatio(EntityExploration.State.Identified);
			// A milestone fires only when the percentage crosses it in this call. Example:
			// milestones 50 and 100 with 40 nodes, and Identified-or-above going from 19 to 20
			// nodes, is 47.5% to 50%, so only 50 fires. One change that crosses several milestones
			// notifies each of them.
			for (int i = 0; i < this.discoveryMilestones.Length; i++)
			{
				int milestonePercent = this.discoveryMilestones[i];
				if (previousProgressPercent < milestonePercent && nodesExplorationProgressRatio * 100f >= milestonePercent)
				{
					IEventService currentEventService = Services.GetService<IEventService>();
					Game.AssertNotNull(currentEventService);
					currentEventService.Notify(new EventGalaxyDiscoveryMilestoneReached(this.empire, milestonePercent));
				}
			}
		}
	}

	/// <summary>
	/// Reads the milestone percentages from the registry, falling back to the semicolon-separated
	/// default. It then rebuilds both dictionaries from scratch and, for major empires only,
	/// replays every galaxy node silently to seed the counts without firing milestone events. Other
	/// empires keep empty dictionaries.
	/// </summary>
	private void LoadExplorationProgress()
	{
		this.discoveryMilestones = Runtime.Registry.GetArrayValue<int>("Gameplay/Empire/Agencies/DepartmentOfTheInterior/GalaxyDiscoveryMilestones", "50;100");
		this.nodeExplorationStates = new Dictionary<GameNode, EntityExploration.State>();
		this.nodeExplorationStatesProgress = new Dictionary<EntityExploration.State, int>();
		MajorEmpire majorEmpire = base.Empire as MajorEmpire;
		if (majorEmpire == null)
		{
			return;
		}
		Game game = this.gameService.Target.Game as Game;
		Game.AssertNotNull(game);
		GameNode[] gameNodes = game.Galaxy.GameNodes;
		Game.AssertNotNull(gameNodes);
		for (int i = 0; i < gameNodes.Length; i++)
		{
			GameNode gameNode = gameNodes[i];
			Game.AssertNotNull(gameNode);
			this.NotifyNodeExplorationStateChange(gameNode, true);
		}
	}

	/// <summary>
	/// A one-shot reaction to unlocked technologies: the first time the empire has wormhole
	/// technology, it refreshes every galaxy link's exploration state for this empire. The flag is
	/// set before the loop and is saved from version 1 on, so a reloaded game does not run it
	/// again.
	/// </summary>
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		if (this.revealWormholesProcessed)
		{
			return;
		}
		if (!this.empire.HasWormholeTechnology)
		{
			return;
		}
		this.revealWormholesProcessed = true;
		for (int i = 0; i < this.Game.Galaxy.Links.Count; i++)
		{
			Link link = this.Game.Galaxy.Links[i];
			link.RefreshExplorationState(this.empire);
		}
	}

	/// <summary>
	/// The same code reads and writes: each SerializeAttribute call returns the loaded value on
	/// read or the passed value on write, and the result is assigned back. The provider's version
	/// is stored for SerializeElements. RevealWormholesProcessed needs version 1 and RebellionValue
	/// version 4, while SuperColonizationWasFree is always serialized.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.versionNumber = versionProvider.GetVersionNumber();
		if (this.versionNumber >= 1u)
		{
			this.revealWormholesProcessed = serializer.SerializeAttribute<bool>("RevealWormholesProcessed", this.revealWormholesProcessed);
		}
		if (this.versionNumber >= 4u)
		{
			this.RebellionValue = serializer.SerializeAttribute<float>("RebellionValue", this.RebellionValue);
		}
		this.superColonizationWasFree = serializer.SerializeAttribute<bool>("SuperColonizationWasFree", this.superColonizationWasFree);
	}

	/// <summary>
	/// Serializes the element data in a fixed order, each block gated by the versionNumber that
	/// SerializeAttributes stored. On read it also attaches the live and lost star systems and
	/// every population as children of the empire.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.uniques = serializer.SerializeElement<SimulationObjectWrapper>("Uniques", this.uniques);
		// Writes the home node's GUID, or GameEntityGUID.Zero when there is no home system node.
		this.serializeHomeSystemNodeGUID = serializer.SerializeElement<GameEntityGUID>("HomeSystemNodeGUID", (this.HomeSystemNode != null) ? this.HomeSystemNode.GUID : GameEntityGUID.Zero);
		// The GUID lists are rebuilt from the live system lists before each call, so writing
		// stores current data; on read, the returned list replaces the field.
		this.starSystemGuids = this.starSystems.ConvertAll<GameEntityGUID>((ColonizedStarSystem match) => match.GUID);
		this.starSystemGuids = serializer.SerializeElement<GameEntityGUID>("StarSystems", this.starSystemGuids, "GUID");
		this.starSystemsLostGuids = this.starSystemsLost.ConvertAll<GameEntityGUID>((ColonizedStarSystem match) => match.GUID);
		this.starSystemsLostGuids = serializer.SerializeElement<GameEntityGUID>("StarSystemsLost", this.starSystemsLostGuids, "GUID");
		// The population dictionary is passed with type names and as references, and the call's
		// return value is not assigned back.
		serializer.SerializeElement<StaticString, Population>("Population", this.populationsByAffinity, SerializationOption.SerializeTypeName | SerializationOption.SerializeValueAsReferences);
		if (this.versionNumber >= 2u)
		{
			this.AssimilatedPopulationAffinities = serializer.SerializeElement<StaticString>("AssimilatedPopulationAffinities", this.AssimilatedPopulationAffinities);
			// After loading, the AI affinity list is rebuilt by looking up each assimilated
			// affinity in the PopulationDefinition database; affinities not found in the database
			// are skipped.
			if (serializer.Mode == Serializer.SerializationMode.Read && this.AssimilatedPopulationAffinities != null)
			{
				this.assimilatedPopulationForAI = new List<StaticString>();
				IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
				for (int i = 0; i < this.AssimilatedPopulationAffinities.Count; i++)
				{
					PopulationDefinition populationDefinition = null;
					if (database.TryGetValue(this.AssimilatedPopulationAffinities[i], out populationDefinition))
					{
						this.assimilatedPopulationForAI.Add(populationDefinition.GetPopulationAffinityName());
					}
				}
			}
		}
		if (this.versionNumber >= 3u)
		{
			this.populationCollectionBonusThresholdsNotified = serializer.SerializeElement<StaticString, List<int>>("PopulationCollectionBonusThresholdsNotified", this.populationCollectionBonusThresholdsNotified);
		}
		if (this.versionNumber >= 5u)
		{
			// The stock keyed by TimeBubbleDefinition is turned into a name-keyed dictionary
			// before serializing. When TimeBubblesStock is null, timeBubbleStockByName is left as
			// it is.
			if (this.TimeBubblesStock != null)
			{
				this.timeBubbleStockByName = new Dictionary<string, int>();
				using (Dictionary<TimeBubbleDefinition, int>.Enumerator stockEnumerator = this.TimeBubblesStock.GetEnumerator())
				{
					while (stockEnumerator.MoveNext())
					{
						KeyValuePair<TimeBubbleDefinition, int> stockEntry = stockEnumerator.Current;
						this.timeBubbleStockByName.Add((string)stockEntry.Key.Name, stockEntry.Value);
					}
				}
			}
			this.timeBubbleStockByName = serializer.SerializeElement<string, int>("TimeBubbleStock", this.timeBubbleStockByName, SerializationOption.SerializeValueAsReferences);
			this.timeBubbles = serializer.SerializeElement<TimeBubble>("TimeBubbles", this.timeBubbles, SerializationOption.SerializeTypeName | SerializationOption.SerializeValueAsReferences);
		}
		if (this.versionNumber >= 6u)
		{
			// The happiness status set is wrapped in a DatabaseElementSerializer together with its
			// database, and the returned wrapper is cast back to the definition.
			this.DefaultColonizedStarSystemHappinessStatusSet = (HappinessStatusSetDefinition)serializer.SerializeElement<DatabaseElementSerializer<HappinessStatusSetDefinition>>("DefaultColonizedStarSystemHappinessStatusSet", new DatabaseElementSerializer<HappinessStatusSetDefinition>(this.DefaultColonizedStarSystemHappinessStatusSet, Databases.GetDatabase<HappinessStatusSetDefinition>(false)));
		}
		if (this.versionNumber >= 7u)
		{
			this.colonizedPlanetTypes = serializer.SerializeElement<StaticString>("ColonizedPlanetTypes", this.colonizedPlanetTypes);
		}
		if (this.versionNumber >= 8u)
		{
			// Each space root is stored as the GUID of its node.
			this.rootedNodesGuids = this.roots.ConvertAll<GameEntityGUID>((SpaceRoots match) => match.Node.GUID);
			this.rootedNodesGuids = serializer.SerializeElement<GameEntityGUID>("RootingEntitiesGuids", this.rootedNodesGuids, "GUID");
		}
		// Children are attached only on read, after the star system and population blocks above.
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			for (int j = 0; j < this.starSystems.Count; j++)
			{
				base.Empire.AddChild(this.starSystems[j]);
			}
			for (int k = 0; k < this.starSystemsLost.Count; k++)
			{
				base.Empire.AddChild(this.starSystemsLost[k]);
			}
			using (Dictionary<StaticString, Population>.Enumerator populationEnumerator = this.PopulationsByAffinity.GetEnumerator())
			{
				while (populationEnumerator.MoveNext())
				{
					KeyValuePair<StaticString, Population> populationEntry = populationEnumerator.Current;
					base.Empire.AddChild(populationEntry.Value);
				}
			}
		}
		// Version 9 data comes after the read-time attachment step, so keep this block last when
		// adding fields, to preserve the element order.
		if (this.versionNumber >= 9u)
		{
			this.CommandsWaitingForHomeSystem = serializer.SerializeElement<FactionTrait.Command>("CommandsWaitingForHomeSystem", this.CommandsWaitingForHomeSystem);
		}
	}

	/// <summary>
	/// Lazily tokenizes the registry formula to reverse Polish notation and caches it in a static
	/// field shared by all instances. A missing formula or a tokenizer exception is logged and
	/// returns null without caching, so the next access tries again. The four properties below
	/// follow the same pattern.
	/// </summary>
	private static object[] InfluenceConversionGainNoneFormulaTokens
	{
		get
		{
			if (DepartmentOfTheInterior.influenceConversionGainNoneFormulaTokens == null)
			{
				string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.InfluenceConversionGainNoneFormulaRegistryKey);
				if (string.IsNullOrEmpty(formula))
				{
					Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
					{
						DepartmentOfTheInterior.InfluenceConversionGainNoneFormulaRegistryKey
					});
					return null;
				}
				try
				{
					DepartmentOfTheInterior.influenceConversionGainNoneFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
				}
				catch (Exception exception)
				{
					Game.LogException(exception);
					return null;
				}
			}
			return DepartmentOfTheInterior.influenceConversionGainNoneFormulaTokens;
		}
	}

	/// <summary>
	/// Formula used when the system exerting influence on the node belongs to the system's own
	/// owner.
	/// </summary>
	private static object[] InfluenceConversionGainOwnerFormulaTokens
	{
		get
		{
			if (DepartmentOfTheInterior.influenceConversionGainOwnerFormulaTokens == null)
			{
				string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.InfluenceConversionGainOwnerFormulaRegistryKey);
				if (string.IsNullOrEmpty(formula))
				{
					Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
					{
						DepartmentOfTheInterior.InfluenceConversionGainOwnerFormulaRegistryKey
					});
					return null;
				}
				try
				{
					DepartmentOfTheInterior.influenceConversionGainOwnerFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
				}
				catch (Exception exception)
				{
					Game.LogException(exception);
					return null;
				}
			}
			return DepartmentOfTheInterior.influenceConversionGainOwnerFormulaTokens;
		}
	}

	/// <summary>
	/// Formula used when the other empire influences the node and the system's influence state is
	/// Owner or OwnerFriend.
	/// </summary>
	private static object[] InfluenceConversionGainFriendFormulaTokens
	{
		get
		{
			if (DepartmentOfTheInterior.influenceConversionGainFriendFormulaTokens == null)
			{
				string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.InfluenceConversionGainFriendFormulaRegistryKey);
				if (string.IsNullOrEmpty(formula))
				{
					Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
					{
						DepartmentOfTheInterior.InfluenceConversionGainFriendFormulaRegistryKey
					});
					return null;
				}
				try
				{
					DepartmentOfTheInterior.influenceConversionGainFriendFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
				}
				catch (Exception exception)
				{
					Game.LogException(exception);
					return null;
				}
			}
			return DepartmentOfTheInterior.influenceConversionGainFriendFormulaTokens;
		}
	}

	/// <summary>
	/// Formula used when the other empire influences the node and the system's influence state is
	/// None.
	/// </summary>
	private static object[] InfluenceConversionGainNeutralFormulaTokens
	{
		get
		{
			if (DepartmentOfTheInterior.influenceConversionGainNeutralFormulaTokens == null)
			{
				string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.InfluenceConversionGainNeutralFormulaRegistryKey);
				if (string.IsNullOrEmpty(formula))
				{
					Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
					{
						DepartmentOfTheInterior.InfluenceConversionGainNeutralFormulaRegistryKey
					});
					return null;
				}
				try
				{
					DepartmentOfTheInterior.influenceConversionGainNeutralFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
				}
				catch (Exception exception)
				{
					Game.LogException(exception);
					return null;
				}
			}
			return DepartmentOfTheInterior.influenceConversionGainNeutralFormulaTokens;
		}
	}

	/// <summary>
	/// Formula used when the other empire influences the node and the system's influence state is
	/// OwnerFoe.
	/// </summary>
	private static object[] InfluenceConversionGainFoeFormulaTokens
	{
		get
		{
			if (DepartmentOfTheInterior.influenceConversionGainFoeFormulaTokens == null)
			{
				string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.InfluenceConversionGainFoeFormulaRegistryKey);
				if (string.IsNullOrEmpty(formula))
				{
					Game.LogError("Cannot retrieve '{0}' from Registry.", new object[]
					{
						DepartmentOfTheInterior.InfluenceConversionGainFoeFormulaRegistryKey
					});
					return null;
				}
				try
				{
					DepartmentOfTheInterior.influenceConversionGainFoeFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
				}
				catch (Exception exception)
				{
					Game.LogException(exception);
					return null;
				}
			}
			return DepartmentOfTheInterior.influenceConversionGainFoeFormulaTokens;
		}
	}

	/// <summary>
	/// Returns the per-turn conversion gain that otherEmpire applies to the system. It is 0 unless
	/// the system is a colony and otherEmpire has the CaptureSystemsWithInfluence ability toward
	/// its owner. The formula is chosen by who exerts influence on the system's node; its result,
	/// except for the Owner case, is multiplied by the owner's diplomatic multiplier for
	/// otherEmpire, which defaults to 1. Example: a Foe formula result of 3 with multiplier 0.5
	/// gives 1.5.
	/// </summary>
	public static float GetInfluenceConversionGain(ColonizedStarSystem colonizedStarSystem, Empire otherEmpire)
	{
		Game.Assert(colonizedStarSystem != null && !colonizedStarSystem.Destroyed, "Invalid system");
		if (colonizedStarSystem.State != StarSystemState.Colony)
		{
			return 0f;
		}
		if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(otherEmpire, colonizedStarSystem.Empire.Index, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence))
		{
			return 0f;
		}
		float gainMultiplier = 1f;
		DepartmentOfForeignAffairs systemOwnerForeignAffairs = colonizedStarSystem.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (systemOwnerForeignAffairs != null)
		{
			SimulationObjectWrapper diplomaticEmpireSimulationObject = systemOwnerForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
			if (diplomaticEmpireSimulationObject != null)
			{
				gainMultiplier = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.InfluenceConversionGainMultiplier);
			}
		}
		ColonizedStarSystem systemWhichInfluences = colonizedStarSystem.Node.SystemWhichInfluences;
		if (systemWhichInfluences != null && systemWhichInfluences.State == StarSystemState.Colony)
		{
			int index = systemWhichInfluences.InfluenceOwner.Index;
			// When the node's influence comes from the system's own owner, the Owner formula
			// applies and the diplomatic multiplier is not used.
			if (index == colonizedStarSystem.Empire.Index)
			{
				return DepartmentOfTheInterior.ComputeInfluenceConversionGain_Owner(colonizedStarSystem);
			}
			if (index == otherEmpire.Index)
			{
				switch (colonizedStarSystem.InfluenceState)
				{
				case ColonizedStarSystem.ColonizedInfluenceState.None:
					return DepartmentOfTheInterior.ComputeInfluenceConversionGain_Neutral(colonizedStarSystem, systemWhichInfluences) * gainMultiplier;
				case ColonizedStarSystem.ColonizedInfluenceState.Owner:
				case ColonizedStarSystem.ColonizedInfluenceState.OwnerFriend:
					return DepartmentOfTheInterior.ComputeInfluenceConversionGain_Friend(colonizedStarSystem, systemWhichInfluences) * gainMultiplier;
				case ColonizedStarSystem.ColonizedInfluenceState.OwnerFoe:
					return DepartmentOfTheInterior.ComputeInfluenceConversionGain_Foe(colonizedStarSystem, systemWhichInfluences) * gainMultiplier;
				}
			}
		}
		// Reached when the node has no colonized influencing system, when a third empire
		// influences it, or when the influence state matches no case above.
		return DepartmentOfTheInterior.ComputeInfluenceConversionGain_None(colonizedStarSystem) * gainMultiplier;
	}

	private static float ComputeInfluenceConversionGain_None(ColonizedStarSystem colonizedStarSystem)
	{
		return DepartmentOfTheInterior.ComputeInfluenceConversionGain(colonizedStarSystem, null, DepartmentOfTheInterior.InfluenceConversionGainNoneFormulaTokens);
	}

	private static float ComputeInfluenceConversionGain_Owner(ColonizedStarSystem colonizedStarSystem)
	{
		return DepartmentOfTheInterior.ComputeInfluenceConversionGain(colonizedStarSystem, null, DepartmentOfTheInterior.InfluenceConversionGainOwnerFormulaTokens);
	}

	private static float ComputeInfluenceConversionGain_Friend(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences)
	{
		return DepartmentOfTheInterior.ComputeInfluenceConversionGain(colonizedStarSystem, systemWhichInfluences, DepartmentOfTheInterior.InfluenceConversionGainFriendFormulaTokens);
	}

	private static float ComputeInfluenceConversionGain_Neutral(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences)
	{
		return DepartmentOfTheInterior.ComputeInfluenceConversionGain(colonizedStarSystem, systemWhichInfluences, DepartmentOfTheInterior.InfluenceConversionGainNeutralFormulaTokens);
	}

	private static float ComputeInfluenceConversionGain_Foe(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences)
	{
		return DepartmentOfTheInterior.ComputeInfluenceConversionGain(colonizedStarSystem, systemWhichInfluences, DepartmentOfTheInterior.InfluenceConversionGainFoeFormulaTokens);
	}

	/// <summary>
	/// Evaluates a formula against the system's simulation object, and also against the influencing
	/// system's object when one is given. Null tokens give 0, and an evaluation exception is logged
	/// and also gives 0.
	/// </summary>
	private static float ComputeInfluenceConversionGain(ColonizedStarSystem colonizedStarSystem, ColonizedStarSystem systemWhichInfluences, object[] tokens)
	{
		if (tokens == null)
		{
			return 0f;
		}
		// The interpreter context is static and shared, so the lock keeps concurrent callers from
		// mixing registrations. Clearing it first stops a previous call's SystemWhichInfluences
		// from leaking into the None or Owner formulas.
		lock (DepartmentOfTheInterior.influenceConversionGainInterpreterContext)
		{
			DepartmentOfTheInterior.influenceConversionGainInterpreterContext.Clear();
			DepartmentOfTheInterior.influenceConversionGainInterpreterContext.Register(InterpreterContext.ContextName, colonizedStarSystem.SimulationObject);
			if (systemWhichInfluences != null)
			{
				DepartmentOfTheInterior.influenceConversionGainInterpreterContext.Register("SystemWhichInfluences", systemWhichInfluences.SimulationObject);
			}
			try
			{
				return (float)Interpreter.Execute(tokens, DepartmentOfTheInterior.influenceConversionGainInterpreterContext);
			}
			catch (Exception exception)
			{
				Game.LogException(exception);
			}
		}
		return 0f;
	}

	/// <summary>
	/// A coroutine with no yields, so all its work runs on the first MoveNext. For each colonized
	/// system that is not lost and whose node is not locked, it adds every other major empire's
	/// gain to that empire's conversion progress. PostInfluenceComputation runs once per system
	/// after all empires have been processed.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeInfluenceConversionProgress(string context, string name)
	{
		Game.AssertNotNull(this.ColonizedStarSystems);
		foreach (ColonizedStarSystem colonizedStarSystem in this.ColonizedStarSystems)
		{
			Game.AssertNotNull(colonizedStarSystem);
			Game.AssertNotNull(colonizedStarSystem.Node);
			if (colonizedStarSystem.State != StarSystemState.Lost && !colonizedStarSystem.Node.IsLocked)
			{
				for (int j = 0; j < this.majorEmpires.Length; j++)
				{
					Empire empire = this.majorEmpires[j];
					if (empire.Index != this.empire.Index)
					{
						float influenceConversionProgress = colonizedStarSystem.GetInfluenceConversionProgress(empire);
						float influenceConversionGain = DepartmentOfTheInterior.GetInfluenceConversionGain(colonizedStarSystem, empire);
						// An influence event is raised only for systems in the OwnerFoe state,
						// when more turns than delayBetweenInfluenceEvents have passed since the
						// last event and the gain is positive.
						if (colonizedStarSystem.InfluenceState == ColonizedStarSystem.ColonizedInfluenceState.OwnerFoe && colonizedStarSystem.TurnsSinceLastInfluenceEvent > this.delayBetweenInfluenceEvents && influenceConversionGain > 0f)
						{
							colonizedStarSystem.NotifyInfluenceConversionEvent(influenceConversionGain);
						}
						// Progress accumulates: a gain of 0 leaves it unchanged, and a negative
						// gain lowers it.
						colonizedStarSystem.SetInfluenceConversionProgress(empire, influenceConversionProgress + influenceConversionGain);
					}
				}
				colonizedStarSystem.PostInfluenceComputation();
			}
		}
		yield break;
	}

	/// <summary>
	/// Wrapper that starts influenceCost at 0 with a fresh dictionary and sums the per-system
	/// growth costs into empireGrowthCost. Example: systems costing 2 and 3.5 give 5.5. It returns
	/// the manpower gain.
	/// </summary>
	public float CalculateEnrollCosts(out float influenceCost, out float empireGrowthCost)
	{
		Dictionary<GameEntityGUID, float> dictionary = new Dictionary<GameEntityGUID, float>();
		influenceCost = 0f;
		float result = this.CalculateEnrollCosts(ref influenceCost, ref dictionary);
		empireGrowthCost = 0f;
		foreach (KeyValuePair<GameEntityGUID, float> growthCostEntry in dictionary)
		{
			empireGrowthCost += growthCostEntry.Value;
		}
		return result;
	}

	/// <summary>
	/// Evaluates the enrollment formulas in one locked interpreter context: first the influence
	/// cost with the Empire registered, then a growth cost for each system that is not destroyed,
	/// blockaded or under siege and is a colony, then the manpower gain given the total growth
	/// cost. A failed formula is logged; influenceCost then keeps the caller's value, a system's
	/// cost becomes 0, and the result becomes 0.
	/// </summary>
	public float CalculateEnrollCosts(ref float influenceCost, ref Dictionary<GameEntityGUID, float> systemGrowthCostByGUID)
	{
		this.RetrieveManpowerFormulasTokensIFN();
		float result = 0f;
		lock (this.interpreterContext)
		{
			this.interpreterContext.Clear();
			this.interpreterContext.Register("Empire", this.empire.SimulationObject);
			try
			{
				influenceCost = (float)Interpreter.Execute(this.enrollInfluenceCostFormulaTokens, this.interpreterContext);
			}
			catch (Exception exception)
			{
				Game.LogException(exception);
			}
			float totalGrowthCost = 0f;
			for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
			{
				ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
				if (!colonizedStarSystem.Destroyed && !colonizedStarSystem.IsBeingBlockaded && !colonizedStarSystem.IsUnderSiege && colonizedStarSystem.State == StarSystemState.Colony)
				{
					this.interpreterContext.Register("ColonizedStarSystem", colonizedStarSystem.SimulationObject);
					float systemGrowthCost = 0f;
					try
					{
						systemGrowthCost = (float)Interpreter.Execute(this.enrollGrowthCostFormulaTokens, this.interpreterContext);
					}
					catch (Exception growthCostException)
					{
						Game.LogException(growthCostException);
					}
					float systemGrowthStock = colonizedStarSystem.SystemGrowthStock;
					// A system never pays more growth than it has in stock. Example: a formula
					// cost of 5 with a stock of 3 records 3.
					systemGrowthCost = Mathf.Min(systemGrowthCost, systemGrowthStock);
					// Dictionary.Add throws if the dictionary already holds a system's GUID, so
					// callers must pass a dictionary without these systems' keys.
					systemGrowthCostByGUID.Add(colonizedStarSystem.GUID, systemGrowthCost);
					totalGrowthCost += systemGrowthCost;
				}
			}
			// The summed growth cost is registered as "EmpireGrowthCost" so the manpower formula
			// can read it.
			this.interpreterContext.Register("EmpireGrowthCost", totalGrowthCost);
			try
			{
				result = (float)Interpreter.Execute(this.manpowerGainFormulaTokens, this.interpreterContext);
			}
			catch (Exception manpowerGainException)
			{
				Game.LogException(manpowerGainException);
			}
		}
		return result;
	}
}
