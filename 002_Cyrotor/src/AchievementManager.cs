/*
 * Records Steam statistics and achievements for the empire of the local active player, using the
 * Get/Set/Increment/Commit calls of SteamAchievementManager. BindServices waits for the game,
 * session, event and runtime services and subscribes to them. Runtime creation and game creation
 * both call Load, which, once the Steam data has arrived, marks it loaded and builds a table from
 * game-event type to handler. A change of active player controller runs Unbind then Bind, which
 * caches that empire's faction name and department agencies and hooks two department events.
 * EventService_EventRaised routes each game event through the table; most handlers ignore other
 * empires, raise best-so-far statistics only upward, set achievements and Commit. Modding tools or
 * a gameplay-modifying runtime module set IsDisabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using AI;

public class AchievementManager : SteamAchievementManager
{
	/// <summary>
	/// Set to true only inside Load, once the base class reports the Steam data both requested and
	/// received; nothing shown sets it back to false. Until it is true, the two department handlers
	/// do nothing and no event table exists, so game events are ignored.
	/// </summary>
	public bool SteamStatsAndAchievementsLoaded { get; private set; }

	/// <summary>
	/// Coroutine: each BindService yield suspends until that service is available and its callback
	/// has stored it in a field. That is why each subscription comes right after its own bind. If a
	/// service never appears, the coroutine stays at that step and none of the later subscriptions
	/// are made.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();

		base.SetLastError(0, "Waiting for service dependencies...");

		yield return base.BindService<IGameService>(delegate(IGameService service)
		{
			this.gameService = service;
		});

		this.gameService.CreateGameComplete += this.GameService_CreateGameComplete;

		yield return base.BindService<ISessionService>(delegate(ISessionService service)
		{
			this.sessionService = service;
		});

		yield return base.BindService<IEventService>((IEventService service) => this.eventService = service);

		this.eventService.EventRaised += this.EventService_EventRaised;

		yield return base.BindService<IRuntimeService>(delegate(IRuntimeService service)
		{
			this.runtimeService = service;
		});

		this.runtimeService.RuntimeChange += this.RuntimeService_RuntimeChange;

		yield break;
	}

	/// <summary>
	/// Returns at once after a successful load, so repeated calls from game creation and runtime
	/// creation are harmless. When base.Load has not yet received the Steam data, the flag stays
	/// false and a later call tries again. The null check keeps the handler table from being built
	/// twice.
	/// </summary>
	public override void Load()
	{
		if (this.SteamStatsAndAchievementsLoaded)
		{
			return;
		}

		base.Load();

		if (base.SteamStatsAndAchievementsRequested && base.SteamStatsAndAchievementsReceived)
		{
			this.SteamStatsAndAchievementsLoaded = true;
			if (this.eventHandlers == null)
			{
				this.RegisterEventHandlers();
			}
		}
	}

	/// <summary>
	/// Every unsubscription is guarded because BindServices can stop before all services are bound,
	/// and the player controller service is only fetched after a game is created. Unbind runs
	/// before base.Releasing so the treasury and labour subscriptions of the bound empire are
	/// removed too.
	/// </summary>
	protected override void Releasing()
	{
		if (this.gameService != null)
			this.gameService.CreateGameComplete -= this.GameService_CreateGameComplete;

		if (this.playerControllerRepositoryService != null)
			this.playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;

		if (this.eventService != null)
			this.eventService.EventRaised -= this.EventService_EventRaised;

		if (this.runtimeService != null)
			this.runtimeService.RuntimeChange -= this.RuntimeService_RuntimeChange;

		this.Unbind();

		base.Releasing();
	}

	/// <summary>
	/// Fires only while an empire is bound, because Bind subscribes this and Unbind removes it.
	/// Only positive amounts of the EmpireMoney resource count: spending, zero amounts and every
	/// other resource are skipped.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourceCollected(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (this.SteamStatsAndAchievementsLoaded)
		{
			if (e.Amount > 0f && e.ResourceDefinition.Name == DepartmentOfTheTreasury.Resources.EmpireMoney)
			{
				base.AddToStatistic("DUST_GAINED", e.Amount, false);
			}
		}
	}

	/// <summary>
	/// Fires when the bound empire's entity actions change. It reacts only to an added portal fleet
	/// action whose fleet has at least 7 command points, for example 6.5 does not qualify. The
	/// fleet's movement goal must hold a colonized system in the Colony state that is a PirateLair.
	/// </summary>
	private void DepartmentOfLabour_EntityActionsChanged(object sender, CollectionChangeEventArgs e)
	{
		if (this.SteamStatsAndAchievementsLoaded)
		{
			if (!base.GetAchievement("VAULTERS_TELEPORTTOPIRATE"))
			{
				if (e.Action == CollectionChangeAction.Add)
				{
					UsePortalFleetAction usePortalFleetAction = e.Element as UsePortalFleetAction;
					if (usePortalFleetAction != null)
					{
						Fleet fleet = usePortalFleetAction.Fleet;
						Game.AssertNotNull(fleet);
						if (fleet.CommandPoints >= 7.0)
						{
							IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
							Game.AssertNotNull(colonizedStarSystemRepositoryService);
							// Several systems can share the goal position; the loop stops at the
							// first pirate lair colony.
							IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(usePortalFleetAction.Context_Movement.GoalPosition);
							foreach (ColonizedStarSystem colonizedStarSystem in values)
							{
								if (colonizedStarSystem.State == StarSystemState.Colony)
								{
									if (colonizedStarSystem is PirateLair)
									{
										base.SetAchievement("VAULTERS_TELEPORTTOPIRATE");
										break;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks up the concrete runtime type of the event, so a subclass of a registered event type
	/// finds no entry. Before Load has succeeded the table is null and every event is dropped.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		AchievementManager.AchievementEventHandler achievementEventHandler;
		if (this.eventHandlers != null && e.RaisedEvent != null && this.eventHandlers.TryGetValue(e.RaisedEvent.GetType(), out achievementEventHandler))
		{
			achievementEventHandler(e.RaisedEvent);
		}
	}

	/// <summary>
	/// A failed game creation (Exception set) stops the method before anything is done. Otherwise
	/// it retries Load, caches the game, and subscribes to active-player changes, which is where an
	/// empire gets bound. It then fills the difficulty names and the planet-type tags that later
	/// handlers depend on. A missing database entry logs an error and returns early, leaving the
	/// later step undone.
	/// </summary>
	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		if (e.Exception != null)
		{
			return;
		}

		this.Load();

		if (!this.SteamStatsAndAchievementsLoaded)
		{
			Game.LogWarning("[Achievement] Steam user statistics and achievements haven't been loaded yet.", new object[0]);
		}

		Game.AssertNotNull(this.gameService);
		this.game = (this.gameService.Game as global::Game);
		Game.AssertNotNull(this.game);

		this.playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(this.playerControllerRepositoryService);
		this.playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;

		IDatabase<GameSettingDefinition> database = Databases.GetDatabase<GameSettingDefinition>(false);
		Game.AssertNotNull(database);

		GameSettingDefinition gameSettingDefinition;

		if (!database.TryGetValue("GameDifficulty", out gameSettingDefinition))
		{
			Data.LogError("[Achievement] Could not retrieve GameSettingDefinition 'GameDifficulty'", new object[0]);
			return;
		}

		// Difficulty names keep the item order of the setting definition. OnEventVictoryAchieved
		// treats a name's position in this list as its difficulty number.
		for (int i = 0; i < gameSettingDefinition.ItemDefinitions.Length; i++)
		{
			this.gameDifficulties.Add(gameSettingDefinition.ItemDefinitions[i].Name);
		}

		IDatabase<GalaxyGeneratorWeightTableDefinition> weightTableDatabase = Databases.GetDatabase<GalaxyGeneratorWeightTableDefinition>(false);
		Game.AssertNotNull(weightTableDatabase);

		GalaxyGeneratorWeightTableDefinition galaxyGeneratorWeightTableDefinition;

		if (!weightTableDatabase.TryGetValue("ExistingPlanets", out galaxyGeneratorWeightTableDefinition))
		{
			Data.LogError("Could not retrieve GalaxyGeneratorWeightTable 'ExistingPlanets'", new object[0]);
			return;
		}

		// Holds the tag of each entry of the ExistingPlanets weight table;
		// COLONIZE_EACH_PLANET_TYPE requires every one of them to be colonized.
		this.planetTypes = new StaticString[galaxyGeneratorWeightTableDefinition.Entries.Count];

		for (int j = 0; j < galaxyGeneratorWeightTableDefinition.Entries.Count; j++)
		{
			this.planetTypes[j] = galaxyGeneratorWeightTableDefinition.Entries[j].Tag;
		}
	}

	/// <summary>
	/// Any runtime change first clears IsDisabled, and only a Created change carries on. A new
	/// runtime is then disabled again if modding tools are on. Otherwise its modules are scanned,
	/// for example [vanilla standalone, module without plugins, module with plugins that modifies
	/// gameplay] disables at the third. A runtime whose Configuration is null is not scanned and
	/// stays enabled.
	/// </summary>
	private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
	{
		if (base.IsDisabled)
		{
			Game.Log("[Achievement] Steam achievements restored.", new object[0]);
			base.IsDisabled = false;
		}
		if (e.Action != RuntimeChangeAction.Created)
		{
			return;
		}

		this.Load();

		if (Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
		{
			Game.LogWarning("[Achievement] Steam achievements are disabled when using modding tools.", new object[0]);
			base.IsDisabled = true;
		}
		if (base.IsDisabled)
		{
			return;
		}
		if (e.Action == RuntimeChangeAction.Created)
		{
			if (e.Runtime != null && e.Runtime.Configuration != null)
			{
				for (int i = 0; i < e.Runtime.RuntimeModules.Count; i++)
				{
					RuntimeModule runtimeModule = e.Runtime.RuntimeModules[i];
					// The vanilla (standalone) module and modules without plugins never disable
					// achievements. The first module that modifies gameplay does, and the loop
					// stops there.
					if (runtimeModule.Type == RuntimeModuleType.Standalone && runtimeModule.Name == this.runtimeService.VanillaModuleName)
					{
						continue;
					}

					if (runtimeModule.Plugins == null)
					{
						continue;
					}

					if (runtimeModule.ModifiesGameplay)
					{
						Game.LogWarning("[Achievement] Steam achievements are disabled when playing a modified game.", new object[0]);
						base.IsDisabled = true;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// A null controller or a controller without an empire leaves the current binding as it is.
	/// Unbind runs first so the previous empire's department subscriptions are dropped before new
	/// ones are added.
	/// </summary>
	private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		if (e.ActivePlayerController != null)
		{
			if (e.ActivePlayerController.Empire != null)
			{
				this.Unbind();
				this.Bind(e.ActivePlayerController.Empire as MajorEmpire);
			}
		}
	}

	/// <summary>
	/// Runs once per turn end and sweeps the bound empire's state. It counts the turn and raises
	/// best-so-far statistics only when the new value is higher than the stored one. It also checks
	/// several achievements, then commits everything with the single Commit at the end.
	/// </summary>
	private void OnEventPostEndTurn(GameEvent eventRaised)
	{
		base.IncrementStatistic("TURNS_PLAYED", false);

		// Faction names are compared in upper case because Bind stores activeFactionName
		// upper-cased.
		if (this.activeFactionName == Faction.Names.Vampirilis.ToString().ToUpper())
		{
			float propertyValue;

			if (!this.departmentOfTheTreasury.TryGetNetResourceValue(this.activeEmpire, DepartmentOfTheTreasury.Resources.EmpireLifeforce, out propertyValue, true))
			{
				Game.LogError("[Achievement] Could not retrieve NetEmpireLifeForce on '{0}'", new object[]
				{
					this.activeEmpire
				});
			}

			if (propertyValue > base.GetStatisticValue("MAX_NETEMPIRELIFEFORCE"))
			{
				base.SetStatisticValue("MAX_NETEMPIRELIFEFORCE", propertyValue, false);
			}
		}

		// One maximum per entry of SystemNetProperties, taken over all colonized systems. The
		// slots start at 0, so with no systems, or only negative values, the maximums stay 0.
		float[] maxSystemNetValues = new float[AchievementManager.SystemNetProperties.Length];

		for (int i = 0; i < this.departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.departmentOfTheInterior.ColonizedStarSystems[i];

			for (int j = 0; j < maxSystemNetValues.Length; j++)
			{
				float propertyValue = colonizedStarSystem.GetPropertyValue(AchievementManager.SystemNetProperties[j]);

				if (propertyValue > maxSystemNetValues[j])
				{
					maxSystemNetValues[j] = propertyValue;
				}
			}
		}

		for (int k = 0; k < maxSystemNetValues.Length; k++)
		{
			// The statistic name is built from the property name, for example NetSystemGrowth
			// becomes MAX_NETSYSTEMGROWTH.
			string statisticName = "MAX_" + AchievementManager.SystemNetProperties[k].ToUpper();

			if (maxSystemNetValues[k] > base.GetStatisticValue(statisticName))
			{
				base.SetStatisticValue(statisticName, maxSystemNetValues[k], false);
			}
		}

		// Finds the smallest stock of Strategic1 to Strategic6. The start value is very large so
		// the first stock read replaces it. If any lookup fails the result becomes 0 and the loop
		// stops. For example, stocks 12, 5, 30, 8, 9, 40 give 5, which is stored only if
		// MIN_STRATEGIC_STOCK is below 5.
		float minimumStrategicStock = 2.1474836E+09f;

		for (int l = 1; l <= 6; l++)
		{
			StaticString propertyName = "Strategic" + l;
			float propertyValue;

			if (!this.departmentOfTheTreasury.TryGetResourceStockValue(this.activeEmpire, propertyName, out propertyValue, false))
			{
				Game.LogError("[Achievement] Could not retrieve {1} on '{0}'", new object[]
				{
					this.activeEmpire,
					propertyName
				});
				minimumStrategicStock = 0f;

				break;
			}

			if (propertyValue < minimumStrategicStock)
			{
				minimumStrategicStock = propertyValue;
			}
		}

		if (minimumStrategicStock > base.GetStatisticValue("MIN_STRATEGIC_STOCK"))
		{
			base.SetStatisticValue("MIN_STRATEGIC_STOCK", minimumStrategicStock, false);
		}

		// With no home system node the home position stays NodePosition.Invalid, and the
		// headquarters comparison below uses that value.
		int highLevelCompanyCount = 0;
		NodePosition homeNodePosition = NodePosition.Invalid;

		if (this.departmentOfTheInterior.HomeSystemNode != null)
		{
			homeNodePosition = this.departmentOfTheInterior.HomeSystemNode.NodePosition;
		}

		// Starting from the stored achievement skips the route search once it is unlocked; the
		// SetAchievement below then only sets it again.
		bool auriga = base.GetAchievement("OWN_TRADEROUTE_FROM_HOME_TO_AURIGA");

		// For every trading company, counts those at level 6 or above. While Auriga is not yet
		// found, it also searches the routes of companies headquartered at home for a subsidiary
		// star system that has the UniquePlanetAuriga planet.
		for (int m = 0; m < this.departmentOfCommerce.TradingCompanies.Count; m++)
		{
			TradingCompany tradingCompany = this.departmentOfCommerce.TradingCompanies[m];

			if (tradingCompany.Level >= 6)
			{
				highLevelCompanyCount++;
			}

			if (!auriga)
			{
				if (tradingCompany.HeadquartersNodePosition == homeNodePosition)
				{
					foreach (TradingRoute tradingRoute in tradingCompany.EnumerableTradingRoutes)
					{
						StarSystemNode starSystemNode = tradingRoute.TradingCompanySubsidiaryGameNode as StarSystemNode;

						if (starSystemNode == null)
						{
							continue;
						}

						for (int n = 0; n < starSystemNode.Planets.Count; n++)
						{
							Planet planet = starSystemNode.Planets[n];

							if (planet.UniquePlanetName == "UniquePlanetAuriga")
							{
								auriga = true;
								break;
							}
						}

						if (auriga)
						{
							break;
						}
					}
				}
			}
		}

		if (highLevelCompanyCount > base.GetStatisticValue("TRADECOMPANIES_LEVEL_7"))
		{
			base.SetStatisticValue("TRADECOMPANIES_LEVEL_7", highLevelCompanyCount, false);
		}

		if (auriga)
		{
			base.SetAchievement("OWN_TRADEROUTE_FROM_HOME_TO_AURIGA");
		}

		// Counts stolen systems in which every planet is fully depleted. A stolen system with no
		// planets counts as depleted, because the flag starts true and no planet can clear it.
		if (this.activeFactionName == Faction.Names.Cravers.ToString().ToUpper())
		{
			int depletedStolenSystemCount = 0;

			for (int systemIndex = 0; systemIndex < this.departmentOfTheInterior.ColonizedStarSystems.Count; systemIndex++)
			{
				ColonizedStarSystem stolenSystem = this.departmentOfTheInterior.ColonizedStarSystems[systemIndex];

				if (!stolenSystem.WasStolen)
				{
					continue;
				}

				bool allPlanetsDepleted = true;

				for (int planetIndex = 0; planetIndex < stolenSystem.Node.Planets.Count; planetIndex++)
				{
					Planet stolenSystemPlanet = stolenSystem.Node.Planets[planetIndex];

					if (stolenSystemPlanet.GetDepletionState() != Planet.DepletionState.FullyDepleted)
					{
						allPlanetsDepleted = false;

						break;
					}
				}

				if (allPlanetsDepleted)
				{
					depletedStolenSystemCount++;
				}
			}

			if (depletedStolenSystemCount > base.GetStatisticValue("INVADED_SYSTEMS_DEPLETED"))
			{
				base.SetStatisticValue("INVADED_SYSTEMS_DEPLETED", depletedStolenSystemCount, false);
			}
		}

		// Requires one colonized planet of every type tag in planetTypes; if that array is empty
		// the loop never runs and the achievement is set.
		if (!base.GetAchievement("COLONIZE_EACH_PLANET_TYPE"))
		{
			bool allPlanetTypesColonized = true;

			for (int planetTypeIndex = 0; planetTypeIndex < this.planetTypes.Length; planetTypeIndex++)
			{
				StaticString planetType = this.planetTypes[planetTypeIndex];

				if (!this.departmentOfTheInterior.HasColonizedPlanetType(planetType))
				{
					allPlanetTypesColonized = false;

					break;
				}
			}

			if (allPlanetTypesColonized)
			{
				base.SetAchievement("COLONIZE_EACH_PLANET_TYPE");
			}
		}

		// All three conditions must hold together: the government has changed, the main politics
		// have changed, and at least 4 laws are active.
		if (this.departmentOfDomesticAffairs.Senate.HasChangedGovernment && this.departmentOfDomesticAffairs.Senate.HasChangedMainPolitics && this.departmentOfDomesticAffairs.Senate.ActiveLaws.Count >= 4)
		{
			base.SetAchievement("CHANGE_GOVERNMENT_POLITICS_AND_LAWS");
		}

		// For each relation with a major empire, counts up to three agreements: vision sharing,
		// science agreement and shared trading-route branches. The highest count for any single
		// empire is the candidate. For example, vision and science with one empire and only trade
		// with another gives 2.
		int maxAgreementCount = 0;

		for (int relationIndex = 0; relationIndex < this.departmentOfForeignAffairs.DiplomaticRelations.Count; relationIndex++)
		{
			DiplomaticRelation diplomaticRelation = this.departmentOfForeignAffairs.DiplomaticRelations[relationIndex];
			// Relations with empires that are not MajorEmpire, looked up by OtherEmpireIndex in
			// the game's empire array, are skipped.
			MajorEmpire majorEmpire = this.game.Empires[diplomaticRelation.OtherEmpireIndex] as MajorEmpire;

			if (majorEmpire == null)
			{
				continue;
			}

			int agreementCount = 0;

			if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.VisionSharing))
			{
				agreementCount++;
			}

			if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.ScienceAgreement))
			{
				agreementCount++;
			}

			if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches))
			{
				agreementCount++;
			}

			if (agreementCount > maxAgreementCount)
			{
				maxAgreementCount = agreementCount;
			}
		}

		if (maxAgreementCount > base.GetStatisticValue("BENEFICIAL_DIPLOMATIC_AGREEMENTS"))
		{
			base.SetStatisticValue("BENEFICIAL_DIPLOMATIC_AGREEMENTS", maxAgreementCount, false);
		}

		if (this.activeFactionName == Faction.Names.Unfallen.ToString().ToUpper())
		{
			// Counts roots that sit in a colonized system owned by another empire with which the
			// bound empire has the Peace ability. Roots without a system, or in systems that are
			// its own or have no owner, are skipped.
			int peacefulRootCount = 0;

			for (int rootIndex = 0; rootIndex < this.departmentOfTheInterior.Roots.Count; rootIndex++)
			{
				SpaceRoots spaceRoots = this.departmentOfTheInterior.Roots[rootIndex];

				if (spaceRoots.ColonizedStarSystem == null)
				{
					continue;
				}

				Empire empire = spaceRoots.ColonizedStarSystem.Empire;

				if (empire == this.activeEmpire || empire == null)
				{
					continue;
				}

				DiplomaticRelation rootOwnerRelation = this.departmentOfForeignAffairs.GetDiplomaticRelation(empire);
				Game.AssertNotNull(rootOwnerRelation);

				if (!rootOwnerRelation.HasAbility(DiplomaticAbilityDefinition.Names.Peace))
				{
					continue;
				}

				peacefulRootCount++;
			}

			if (peacefulRootCount > base.GetStatisticValue("UNFALLEN_SYMBIOSES"))
			{
				base.SetStatisticValue("UNFALLEN_SYMBIOSES", peacefulRootCount, false);
			}
		}

		// Recorded for every faction, not only when the bound empire is Unfallen.
		float up = this.activeEmpire.GetPropertyValue(SimulationProperties.Empire.UnrootedSystemsCount);

		if (up > base.GetStatisticValue("UNROOTED_ENEMY_UNFALLEN"))
			base.SetStatisticValue("UNROOTED_ENEMY_UNFALLEN", up, false);

		// Also unlocks the achievement when Opbot was assigned earlier. Each active hero with the
		// HeroOpbot01 definition and a role whose assignation is a colonized system is checked for
		// a colonized UniquePlanetAuriga planet. The first match commits and stops the loop.
		if (!base.GetAchievement("VAULTERS_OPBOT_ON_AURIGA") && this.activeFactionName == Faction.Names.Vaulters.ToString().ToUpper())
		{
			for (int n = 0; n < this.departmentOfEducation.ActiveHeroes.Count; n++)
			{
				Hero hero = this.departmentOfEducation.ActiveHeroes[n];

				if (!(hero.Definition.Name != "HeroOpbot01") && hero.Role != null)
				{
					ColonizedStarSystem assignedSystem = hero.Role.Assignation as ColonizedStarSystem;

					if (assignedSystem != null)
					{
						bool holdsAuriga = false;

						for (int colonizedPlanetIndex = 0; colonizedPlanetIndex < assignedSystem.PlanetsColonized.Count; colonizedPlanetIndex++)
						{
							ColonizedPlanet colonizedPlanet = assignedSystem.PlanetsColonized[colonizedPlanetIndex];

							if (colonizedPlanet.Planet.UniquePlanetName == "UniquePlanetAuriga")
							{
								holdsAuriga = true;

								break;
							}
						}

						if (holdsAuriga)
						{
							base.SetAchievement("VAULTERS_OPBOT_ON_AURIGA");
							base.Commit();

							break;
						}
					}
				}
			}
		}

		// This one Commit sends every statistic and achievement changed above in this turn sweep.
		base.Commit();
	}

	/// <summary>
	/// Sets several achievements only when the winner is the bound empire. The victory-type
	/// achievement drops "Victory" from the type name, so a type named FooVictory gives
	/// WIN_FOO_VICTORY. Custom factions share WIN_FACTIONCUSTOM_VICTORY; other factions use their
	/// upper-cased name, with Sheredyn and Mezari already mapped to United Empire by Bind.
	/// </summary>
	private void OnEventVictoryAchieved(GameEvent eventRaised)
	{
		EventVictoryAchieved eventVictoryAchieved = eventRaised as EventVictoryAchieved;

		if (eventVictoryAchieved.Empire != this.activeEmpire)
		{
			return;
		}

		base.SetAchievement((StaticString)string.Format("WIN_{0}_VICTORY", eventVictoryAchieved.VictoryType.ToString().Replace("Victory", string.Empty).ToUpper()));

		if (this.activeFactionIsCustom)
		{
			base.SetAchievement("WIN_FACTIONCUSTOM_VICTORY");
		}
		else
		{
			base.SetAchievement((StaticString)string.Format("WIN_{0}_VICTORY", this.activeFactionName));
		}

		// Only single-player sessions award difficulty achievements. A win at difficulty index 2
		// sets WIN_DIFFICULTY2_VICTORY, WIN_DIFFICULTY1_VICTORY and WIN_DIFFICULTY0_VICTORY. A
		// difficulty missing from gameDifficulties logs an error and awards none.
		if (this.sessionService.Session.SessionMode == SessionMode.Single)
		{
			int difficultyIndex = this.gameDifficulties.IndexOf(this.game.GameDifficulty);

			if (difficultyIndex == -1)
			{
				Game.LogError("[Achievement] Couldn't get difficulty index for: " + this.game.GameDifficulty, new object[0]);
			}
			else
			{
				for (int i = difficultyIndex; i >= 0; i--)
				{
					base.SetAchievement((StaticString)string.Format("WIN_DIFFICULTY{0}_VICTORY", i.ToString()));
				}
			}
		}

		if (this.activeFactionName == Faction.Names.Cravers.ToString().ToUpper() && this.departmentOfDomesticAffairs.Senate.Government.Definition.Name == "GovernmentDemocracy" && this.departmentOfDomesticAffairs.Senate.MainPoliticsName == "Politics04")
		{
			base.SetAchievement("CRAVERS_WIN_ECOLOGIST_DEMOCRACY_VICTORY");
		}

		// The battle-won stock is cast to int, so any value below 1, fractional ones included,
		// counts as winning without a battle.
		int propertyValue = (int)this.activeEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireBattleWonStock);

		if (propertyValue <= 0)
		{
			 base.SetAchievement("WIN_NO_BATTLE_VICTORY");
		}

		base.Commit();
	}

	/// <summary>
	/// Reads the empire's running PirateLairsDestroyed property after each ground battle win and
	/// stores it only if it beats the statistic. This stops once DESTROY_MANY_PIRATE_LAIRS is
	/// unlocked.
	/// </summary>
	private void OnEventGroundBattleWon(GameEvent eventRaised)
	{
		EventGroundBattleWon eventGroundBattleWon = eventRaised as EventGroundBattleWon;

		if (eventGroundBattleWon.Empire != this.activeEmpire)
		{
			return;
		}

		if (!base.GetAchievement("DESTROY_MANY_PIRATE_LAIRS"))
		{
			float propertyValue = this.activeEmpire.GetPropertyValue(SimulationProperties.Empire.PirateLairsDestroyed);

			if (propertyValue > base.GetStatisticValue("PIRATE_LAIRS_DESTROYED"))
			{
				base.SetStatisticValue("PIRATE_LAIRS_DESTROYED", propertyValue, false);
				base.Commit();
			}
		}
	}

	/// <summary>
	/// Two separate checks. Horatio invading the home system of another Horatio major empire,
	/// matched by the system node against that empire's HomeSystemNode. Any faction invading a
	/// Sisters of Mercy minor empire. Each commits on its own.
	/// </summary>
	private void OnEventSystemGainedFromGroundBattle(GameEvent eventRaised)
	{
		EventSystemGainedFromGroundBattle eventSystemGainedFromGroundBattle = eventRaised as EventSystemGainedFromGroundBattle;

		if (eventSystemGainedFromGroundBattle.Empire != this.activeEmpire)
		{
			return;
		}

		if (!base.GetAchievement("HORATIO_INVADE_HORATIO") && this.activeFactionName == Faction.Names.Horatio.ToString().ToUpper())
		{
			MajorEmpire majorEmpire = eventSystemGainedFromGroundBattle.InvadedEmpire as MajorEmpire;

			if (majorEmpire != null && majorEmpire.Faction.Name.ToString().ToUpper() == Faction.Names.Horatio.ToString().ToUpper())
			{
				DepartmentOfTheInterior agency = majorEmpire.GetAgency<DepartmentOfTheInterior>();
				Game.AssertNotNull(agency);

				if (eventSystemGainedFromGroundBattle.ColonizedStarSystem.Node == agency.HomeSystemNode)
				{
					base.SetAchievement("HORATIO_INVADE_HORATIO");
					base.Commit();
				}
			}
		}

		if (!base.GetAchievement("INVADE_SISTERSOFMERCY"))
		{
			MinorEmpire minorEmpire = eventSystemGainedFromGroundBattle.InvadedEmpire as MinorEmpire;

			if (minorEmpire != null && minorEmpire.Faction.Name.ToString().ToUpper() == Faction.Names.SistersOfMercy.ToString().ToUpper())
			{
				base.SetAchievement("INVADE_SISTERSOFMERCY");
				base.Commit();
			}
		}
	}

	/// <summary>
	/// For Sophons, stores the count of technologies unlocked first, cast to int, when it exceeds
	/// the statistic. Technologies without a stage skip the quadrant check.
	/// </summary>
	private void OnEventTechnologyUnlocked(GameEvent eventRaised)
	{
		EventTechnologyUnlocked eventTechnologyUnlocked = eventRaised as EventTechnologyUnlocked;

		if (eventTechnologyUnlocked.Empire != this.activeEmpire)
		{
			return;
		}

		if (this.activeFactionName == Faction.Names.Sophons.ToString().ToUpper())
		{
			int propertyValue = (int)this.activeEmpire.GetPropertyValue(SimulationProperties.Empire.TechnologiesUnlockedFirst);

			if (base.GetStatisticValue("SOPHONS_TECHNOLOGIES_RESEARCHED_FIRST") < propertyValue)
			{
				base.SetStatisticValue("SOPHONS_TECHNOLOGIES_RESEARCHED_FIRST", propertyValue, false);
				base.Commit();
			}
		}

		TechnologyDefinition technologyDefinition = eventTechnologyUnlocked.TechnologyDefinition;
		Game.AssertNotNull(technologyDefinition);

		if (technologyDefinition.TechnologyStage != null)
		{
			Game.AssertNotNull(technologyDefinition.TechnologyStage.TechnologyQuadrant);

			// For example, a quadrant named TechnologyQuadrantFoo gives RESEARCH_QUADRANT_FOO; it
			// is set only once the science department reports the whole quadrant researched.
			string quadrantAchievementName = string.Format("RESEARCH_QUADRANT_{0}", technologyDefinition.TechnologyStage.TechnologyQuadrant.Name.ToString().Replace("TechnologyQuadrant", string.Empty).ToUpper());

			if (!base.GetAchievement(quadrantAchievementName) && this.departmentOfScience.IsTechnologyQuadrantFullyResearched(technologyDefinition.TechnologyStage.TechnologyQuadrant.Name))
			{
				base.SetAchievement(quadrantAchievementName);
				base.Commit();
			}
		}
	}

	/// <summary>
	/// Compares the integrated minor faction's upper-cased name with one faction per achievement:
	/// Sophons with Mavros, Unfallen with Eyder.
	/// </summary>
	private void OnEventMinorEmpireIntegrated(GameEvent eventRaised)
	{
		EventMinorEmpireIntegrated eventMinorEmpireIntegrated = eventRaised as EventMinorEmpireIntegrated;

		if (eventMinorEmpireIntegrated.Empire != this.activeEmpire)
		{
			return;
		}

		string mode = eventMinorEmpireIntegrated.IntegratedMinorEmpire.Faction.Name.ToString().ToUpper();

		if (this.activeFactionName == Faction.Names.Sophons.ToString().ToUpper() && mode == Faction.Names.Mavros.ToString().ToUpper())
		{
			base.SetAchievement("SOPHONS_INTEGRATE_MAVROS");
			base.Commit();
		}

		if (this.activeFactionName == Faction.Names.Unfallen.ToString().ToUpper() && mode == Faction.Names.Eyder.ToString().ToUpper())
		{
			base.SetAchievement("UNFALLEN_INTEGRATE_EYDER");
			base.Commit();
		}
	}

	/// <summary>
	/// Only quests of the bound empire that are in the Completed state and whose definition has
	/// tags are considered. Several branches below can fire for the same quest.
	/// </summary>
	private void OnEventQuestCompleted(GameEvent eventRaised)
	{
		EventQuestCompleted eventQuestCompleted = eventRaised as EventQuestCompleted;

		if (eventQuestCompleted.Empire != this.activeEmpire)
		{
			return;
		}

		Quest quest = eventQuestCompleted.Quest;
		Game.AssertNotNull(quest);

		Tags tags = quest.QuestDefinition.Tags;

		if (tags == null)
		{
			return;
		}

		if (quest.State != QuestState.Completed)
		{
			return;
		}

		// The achievement is set every time this quest completes. The statistic is set to 1 and
		// the unlock event is sent only while the statistic is still 0, so the notification is not
		// repeated once it has been recorded.
		if (quest.Name == AchievementManager.ArchivistQuestName)
		{
			base.SetAchievement(AchievementManager.ArchivistAchievementName);

			float statisticValue = base.GetStatisticValue(AchievementManager.ArchivistStatisticName);

			if (statisticValue == 0f)
			{
				base.SetStatisticValue(AchievementManager.ArchivistStatisticName, 1f, true);

				EventNewUnlockedContent gameEvent = new EventNewUnlockedContent(this.activeEmpire, AchievementManager.ArchivistGuiElementName);
				this.eventService.Notify(gameEvent);
			}
		}

		if (tags.Contains("MetaplotFinalQuest"))
		{
			// The winner team's name, upper-cased, forms the achievement name
			// WIN_METAPLOT_AS_<TEAM>.
			string teamName = quest.GetWinnerTeam().ToString().ToUpper();
			StaticString achievementName = (StaticString)string.Format("WIN_METAPLOT_AS_{0}", teamName);

			base.SetAchievement(achievementName);
			base.Commit();
		}

		// Uses the first tag that begins with FactionQuest, for example FactionQuestHoratio gives
		// COMPLETE_FACTION_QUEST_HORATIO. It is set before the check for the ALL achievement so
		// that this quest already counts.
		if (tags.Contains("FactionFinalQuest"))
		{
			for (int i = 0; i < tags.Length; i++)
			{
				if (tags[i].ToString().StartsWith("FactionQuest"))
				{
					string factionName = tags[i].ToString().Replace("FactionQuest", string.Empty).ToUpper();
					string achievementName = string.Format("COMPLETE_FACTION_QUEST_{0}", factionName);

					base.SetAchievement(achievementName);

					if (this.HasUnlockedAllQuestAchievements())
					{
						base.SetAchievement("COMPLETE_FACTION_QUEST_ALL");
					}

					base.Commit();

					break;
				}
			}
		}
	}

	/// <summary>
	/// For Horatio, the statistic follows the number of distinct assimilated population affinities
	/// held by the interior department, stored when it is higher.
	/// </summary>
	private void OnEventPopulationAssimilated(GameEvent eventRaised)
	{
		EventPopulationAssimilated eventPopulationAssimilated = eventRaised as EventPopulationAssimilated;

		if (eventPopulationAssimilated.Empire != this.activeEmpire)
		{
			return;
		}

		if (this.activeFactionName == Faction.Names.Horatio.ToString().ToUpper())
		{
			int count = this.departmentOfTheInterior.AssimilatedPopulationAffinities.Count;

			if (count > base.GetStatisticValue("POPULATIONS_SPLICED"))
			{
				base.SetStatisticValue("POPULATIONS_SPLICED", count, false);
				base.Commit();
			}
		}
	}

	/// <summary>
	/// Ownership is read from the system in the exchange, so this counts when the exchanged system
	/// belongs to the bound empire. For Venetians the empire's OutpostsSold property is stored when
	/// it beats the statistic.
	/// </summary>
	private void OnEventSystemExchange(GameEvent eventRaised)
	{
		EventSystemExchange eventSystemExchange = eventRaised as EventSystemExchange;

		if (eventSystemExchange.ColonizedStarSystem.Empire != this.activeEmpire)
		{
			return;
		}

		if (this.activeFactionName == Faction.Names.Venetians.ToString().ToUpper())
		{
			float propertyValue = this.activeEmpire.GetPropertyValue(SimulationProperties.Empire.OutpostsSold);

			if (propertyValue > base.GetStatisticValue("VENETIAN_OUTPOSTS_SOLD"))
			{
				base.SetStatisticValue("VENETIAN_OUTPOSTS_SOLD", propertyValue, false);
				base.Commit();
			}
		}
	}

	private void OnEventElectionActionApplied(GameEvent eventRaised)
	{
		EventElectionActionApplied eventElectionActionApplied = eventRaised as EventElectionActionApplied;

		if (eventElectionActionApplied.Empire != this.activeEmpire)
		{
			return;
		}

		if (this.activeFactionName == Faction.Names.Venetians.ToString().ToUpper())
		{
			// The empire property name is built by formatting the
			// MoneyBasedElectionActionsOnPolitics pattern with Politics03.
			string propertyName = string.Format(SimulationProperties.Empire.MoneyBasedElectionActionsOnPolitics, "Politics03");
			float propertyValue = this.activeEmpire.GetPropertyValue(propertyName);

			if (propertyValue > base.GetStatisticValue("VENETIAN_ELECTIONS_INFLUENCED"))
			{
				base.SetStatisticValue("VENETIAN_ELECTIONS_INFLUENCED", propertyValue, false);
				base.Commit();
			}
		}
	}

	/// <summary>
	/// Reacts only when the bound empire is a member of the alliance that changed.
	/// </summary>
	private void OnEventEmpireJoinedAlliance(GameEvent eventRaised)
	{
		EventEmpireJoinedAlliance eventEmpireJoinedAlliance = eventRaised as EventEmpireJoinedAlliance;

		if (eventEmpireJoinedAlliance.Alliance.GetAllianceEmpire(this.activeEmpire) == null)
		{
			return;
		}

		if (this.activeFactionName == Faction.Names.TimeLords.ToString().ToUpper())
		{
			// Members whose upper-cased faction name differs from activeFactionName are counted,
			// so the Time Lords member itself and any other Time Lords members are left out.
			int otherFactionMemberCount = 0;

			IEnumerator<AllianceEmpire> enumerator = eventEmpireJoinedAlliance.Alliance.AllianceEmpires;

			while (enumerator.MoveNext())
			{
				AllianceEmpire allianceEmpire = enumerator.Current;

				if (allianceEmpire.Empire.Faction.Name.ToString().ToUpper() != this.activeFactionName)
				{
					otherFactionMemberCount++;
				}
			}

			if (otherFactionMemberCount > base.GetStatisticValue("TIMELORD_ALLIANCE_NOT_TIMELORDS"))
			{
				base.SetStatisticValue("TIMELORD_ALLIANCE_NOT_TIMELORDS", otherFactionMemberCount, false);
				base.Commit();
			}
		}
	}

	/// <summary>
	/// Set when a time bubble refills the movement of one of the bound empire's fleets across a
	/// WormholeLink.
	/// </summary>
	private void OnEventFleetMovementRefilledByTimeBubble(GameEvent eventRaised)
	{
		EventFleetMovementRefilledByTimeBubble eventFleetMovementRefilledByTimeBubble = eventRaised as EventFleetMovementRefilledByTimeBubble;

		if (eventFleetMovementRefilledByTimeBubble.Empire != this.activeEmpire)
		{
			return;
		}

		if (base.GetAchievement("TIMELORDS_FASTFORWARD_WORMHOLE"))
		{
			return;
		}

		if (eventFleetMovementRefilledByTimeBubble.Link is WormholeLink)
		{
			base.SetAchievement("TIMELORDS_FASTFORWARD_WORMHOLE");
			base.Commit();
		}
	}

	/// <summary>
	/// Sheredyn and Mezari also pass the United Empire check because Bind maps them to that name. A
	/// carrier-role ship design must be bought out in the same turn as a buyout of any technology
	/// listed under TechnologyHull6Terrans.
	/// </summary>
	private void OnEventConstructionBuyout(GameEvent eventRaised)
	{
		EventConstructionBuyout eventConstructionBuyout = eventRaised as EventConstructionBuyout;

		if (eventConstructionBuyout.Empire != this.activeEmpire)
		{
			return;
		}

		if (base.GetAchievement("UNITEDEMPIRE_BUYOUT_CARRIER"))
		{
			return;
		}

		if (this.activeFactionName == Faction.Names.UnitedEmpire.ToString().ToUpper())
		{
			ShipDesign shipDesign = eventConstructionBuyout.Construction.ConstructibleElement as ShipDesign;

			if (shipDesign == null)
			{
				return;
			}

			if (shipDesign.Role == null || !(shipDesign.Role.Name == "ShipRoleCarrier"))
			{
				return;
			}

			bool hullTechnologyBoughtThisTurn = false;
			List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor("TechnologyHull6Terrans");

			for (int i = 0; i < technologyNamesByDescriptor.Count; i++)
			{
				if (this.departmentOfScience.HasBuyoutTechnologyThisTurn(technologyNamesByDescriptor[i]))
				{
					hullTechnologyBoughtThisTurn = true;

					break;
				}
			}

			if (hullTechnologyBoughtThisTurn)
			{
				base.SetAchievement("UNITEDEMPIRE_BUYOUT_CARRIER");
				base.Commit();
			}
		}
	}

	/// <summary>
	/// Needs no faction check: the reclaimed mothership must have been wrecked by the bound empire,
	/// compared by empire index.
	/// </summary>
	private void OnEventMothershipReclaimed(GameEvent eventRaised)
	{
		EventMothershipReclaimed eventMothershipReclaimed = eventRaised as EventMothershipReclaimed;

		if (eventMothershipReclaimed.Empire != this.activeEmpire)
		{
			return;
		}

		if (base.GetAchievement("VAMPIRILIS_STEAL_ARK"))
		{
			return;
		}


		if (eventMothershipReclaimed.Mothership.EmpireWhichWreckedIndex != this.activeEmpire.Index)
		{
			return;
		}

		base.SetAchievement("VAMPIRILIS_STEAL_ARK");
		base.Commit();
	}

	/// <summary>
	/// The event's Ratio is compared with 100, while other empires' identified-node progress is
	/// compared with 1f. If any other major empire is already at 1 or above, nothing is set.
	/// </summary>
	private void OnEventGalaxyDiscoveryMilestoneReached(GameEvent eventRaised)
	{
		EventGalaxyDiscoveryMilestoneReached eventGalaxyDiscoveryMilestoneReached = eventRaised as EventGalaxyDiscoveryMilestoneReached;

		if (eventGalaxyDiscoveryMilestoneReached.Empire != this.activeEmpire)
		{
			return;
		}

		if (base.GetAchievement("EXPLORE_GALAXY_FIRST"))
		{
			return;
		}

		if (eventGalaxyDiscoveryMilestoneReached.Ratio < 100)
		{
			return;
		}

		for (int i = 0; i < this.game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = this.game.Empires[i] as MajorEmpire;

			if (majorEmpire == null || majorEmpire == this.activeEmpire)
			{
				continue;
			}

			DepartmentOfTheInterior agency = majorEmpire.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(agency);

			float nodesExplorationProgressRatio = agency.GetNodesExplorationProgressRatio(EntityExploration.State.Identified);

			if (nodesExplorationProgressRatio >= 1f)
			{
				return;
			}
		}

		base.SetAchievement("EXPLORE_GALAXY_FIRST");
		base.Commit();
	}

	/// <summary>
	/// Only the discovery of the academy node counts. A fleet with an assigned hero qualifies when
	/// its vision range is larger than the distance to the academy minus the academy's visibility
	/// radius. For example, distance 10 and radius 3 leave a gap of 7, so vision 8 qualifies and
	/// vision 7 does not.
	/// </summary>
	private void OnEventStarSystemNodeDiscovered(GameEvent eventRaised)
	{
		EventStarSystemNodeDiscovered eventStarSystemNodeDiscovered = eventRaised as EventStarSystemNodeDiscovered;

		if (eventStarSystemNodeDiscovered.Empire != this.activeEmpire)
		{
			return;
		}

		if (base.GetAchievement("DISCOVER_ACADEMY_WITH_HERO"))
		{
			return;
		}

		if (game.Academy == null || game.Academy.WorldAcademy != eventStarSystemNodeDiscovered.StarSystemNode)
			return;

		for (int i = 0; i < this.departmentOfDefense.Fleets.Count; i++)
		{
			Fleet fleet = this.departmentOfDefense.Fleets[i];

			if (fleet.AssignedHero == null)
			{
				continue;
			}

			float gapToVisibilityRadius = GalaxyPosition.Distance(fleet.GalaxyPosition, game.Academy.WorldAcademy.GalaxyPosition) - game.Academy.WorldAcademy.VisibilityRadius;

			if (fleet.VisionRange > gapToVisibilityRadius)
			{
				base.SetAchievement("DISCOVER_ACADEMY_WITH_HERO");
				base.Commit();

				return;
			}
		}
	}

	/// <summary>
	/// Stores the level of the hero that leveled up when it beats MAX_HERO_LEVEL; a lower-level
	/// hero leveling up changes nothing.
	/// </summary>
	private void OnEventHeroLevelup(GameEvent eventRaised)
	{
		EventHeroLevelup eventHeroLevelup = eventRaised as EventHeroLevelup;

		if (eventHeroLevelup.Empire != this.activeEmpire)
		{
			return;
		}

		int level = eventHeroLevelup.Hero.Level;

		if (level > base.GetStatisticValue("MAX_HERO_LEVEL"))
		{
			base.SetStatisticValue("MAX_HERO_LEVEL", level, false);
			base.Commit();
		}
	}

	/// <summary>
	/// Assignment-time version of the Opbot check in the turn sweep: Vaulters, hero HeroOpbot01,
	/// and a colonized star system with a colonized UniquePlanetAuriga planet.
	/// </summary>
	private void OnEventHeroAssigned(GameEvent eventRaised)
	{
		EventHeroAssigned eventHeroAssigned = eventRaised as EventHeroAssigned;

		if (eventHeroAssigned.Empire != this.activeEmpire)
		{
			return;
		}
		if (base.GetAchievement("VAULTERS_OPBOT_ON_AURIGA"))
		{
			return;
		}

		if (this.activeFactionName != Faction.Names.Vaulters.ToString().ToUpper())
		{
			return;
		}
		if (eventHeroAssigned.Hero.Definition.Name != "HeroOpbot01")
		{
			return;
		}
		ColonizedStarSystem colonizedStarSystem = eventHeroAssigned.HeroAssignation as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			return;
		}

		for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[i];

			if (colonizedPlanet.Planet.UniquePlanetName == "UniquePlanetAuriga")
			{
				base.SetAchievement("VAULTERS_OPBOT_ON_AURIGA");
				base.Commit();

				break;
			}
		}
	}

	/// <summary>
	/// A privateering fleet of the bound empire must attack another empire that is in the Alliance
	/// diplomatic state with it; attacks on itself are ignored.
	/// </summary>
	private void OnEventFleetHasAttackedAnEnemy(GameEvent eventRaised)
	{
		EventFleetHasAttackedAnEnemy eventFleetHasAttackedAnEnemy = eventRaised as EventFleetHasAttackedAnEnemy;

		if (eventFleetHasAttackedAnEnemy.Empire != this.activeEmpire)
		{
			return;
		}

		if (eventFleetHasAttackedAnEnemy.AttackedEmpire == eventFleetHasAttackedAnEnemy.Empire)
		{
			return;
		}

		if (base.GetAchievement("ATTACK_ALLY_WITH_PRIVATEERS"))
		{
			return;
		}

		if (!eventFleetHasAttackedAnEnemy.Fleet.IsPrivateering)
		{
			return;
		}

		DiplomaticRelation diplomaticRelation = this.departmentOfForeignAffairs.GetDiplomaticRelation(eventFleetHasAttackedAnEnemy.AttackedEmpire);
		Game.AssertNotNull(diplomaticRelation);

		if (diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.Alliance)
		{
			return;
		}

		base.SetAchievement("ATTACK_ALLY_WITH_PRIVATEERS");
		base.Commit();
	}

	/// <summary>
	/// The destroying fleet's empire must be the bound one, the destroyed planet's source type must
	/// be PlanetTypeTerran, and at least one ship of that fleet, hero included, must carry a
	/// destruction-type weapon module.
	/// </summary>
	private void OnEventPlanetDestroyed(GameEvent eventRaised)
	{
		EventPlanetDestroyed eventPlanetDestroyed = eventRaised as EventPlanetDestroyed;

		if (eventPlanetDestroyed.Destroyer.Empire != this.activeEmpire)
		{
			return;
		}

		if (base.GetAchievement("UNITEDEMPIRE_DESTROY_TERRAN_PLANET"))
		{
			return;
		}

		if (this.activeFactionName == Faction.Names.UnitedEmpire.ToString().ToUpper())
		{
			if (eventPlanetDestroyed.SourceType != "PlanetTypeTerran")
			{
				return;
			}

			bool hasDestructionWeapons = false;

			foreach (Ship ship in eventPlanetDestroyed.Destroyer.ShipsIncludingHero)
			{
				if (!ship.HasWeaponModulesOfType(WeaponType.Destruction))
					continue;
				
				hasDestructionWeapons = true;
			}

			if (!hasDestructionWeapons)
			{
				return;
			}

			base.SetAchievement("UNITEDEMPIRE_DESTROY_TERRAN_PLANET");
			base.Commit();
		}
	}

	/// <summary>
	/// Stores the empire's running PirateMarksBought property when it beats the statistic, until
	/// BUY_MANY_PIRATE_MARKS is unlocked.
	/// </summary>
	private void OnEventPirateMarkBought(GameEvent eventRaised)
	{
		EventPirateMarkBought eventPirateMarkBought = eventRaised as EventPirateMarkBought;

		if (eventPirateMarkBought.Empire != this.activeEmpire)
		{
			return;
		}

		if (!base.GetAchievement("BUY_MANY_PIRATE_MARKS"))
		{
			float propertyValue = this.activeEmpire.GetPropertyValue(SimulationProperties.Empire.PirateMarksBought);

			if (propertyValue > base.GetStatisticValue("PIRATE_MARKS_BOUGHT"))
			{
				base.SetStatisticValue("PIRATE_MARKS_BOUGHT", propertyValue, false);
				base.Commit();
			}
		}
	}

	/// <summary>
	/// Set the first time the bound empire captures ships whose instigator is a PirateEmpire.
	/// </summary>
	private void OnEventShipsCaptured(GameEvent eventRaised)
	{
		EventShipsCaptured eventShipsCaptured = eventRaised as EventShipsCaptured;
		if (eventShipsCaptured.Empire != this.activeEmpire)
		{
			return;
		}

		if (base.GetAchievement("CAPTURE_PIRATE_SHIP"))
		{
			return;
		}

		if (eventShipsCaptured.Instigator is PirateEmpire)
		{
			base.SetAchievement("CAPTURE_PIRATE_SHIP");
			base.Commit();
		}
	}

	/// <summary>
	/// Maps each concrete event type to exactly one handler; a new tracked event needs both a
	/// handler method and an entry here. A type listed twice makes the initializer's Add throw
	/// ArgumentException.
	/// </summary>
	private void RegisterEventHandlers()
	{
		this.eventHandlers = new Dictionary<Type, AchievementEventHandler>
		{
			{
				typeof(EventVictoryAchieved),
				new AchievementEventHandler(this.OnEventVictoryAchieved)
			},
			{
				typeof(EventPostEndTurn),
				new AchievementEventHandler(this.OnEventPostEndTurn)
			},
			{
				typeof(EventGroundBattleWon),
				new AchievementEventHandler(this.OnEventGroundBattleWon)
			},
			{
				typeof(EventSystemGainedFromGroundBattle),
				new AchievementEventHandler(this.OnEventSystemGainedFromGroundBattle)
			},
			{
				typeof(EventTechnologyUnlocked),
				new AchievementEventHandler(this.OnEventTechnologyUnlocked)
			},
			{
				typeof(EventMinorEmpireIntegrated),
				new AchievementEventHandler(this.OnEventMinorEmpireIntegrated)
			},
			{
				typeof(EventQuestCompleted),
				new AchievementEventHandler(this.OnEventQuestCompleted)
			},
			{
				typeof(EventPopulationAssimilated),
				new AchievementEventHandler(this.OnEventPopulationAssimilated)
			},
			{
				typeof(EventSystemExchange),
				new AchievementEventHandler(this.OnEventSystemExchange)
			},
			{
				typeof(EventElectionActionApplied),
				new AchievementEventHandler(this.OnEventElectionActionApplied)
			},
			{
				typeof(EventEmpireJoinedAlliance),
				new AchievementEventHandler(this.OnEventEmpireJoinedAlliance)
			},
			{
				typeof(EventFleetMovementRefilledByTimeBubble),
				new AchievementEventHandler(this.OnEventFleetMovementRefilledByTimeBubble)
			},
			{
				typeof(EventConstructionBuyout),
				new AchievementEventHandler(this.OnEventConstructionBuyout)
			},
			{
				typeof(EventMothershipReclaimed),
				new AchievementEventHandler(this.OnEventMothershipReclaimed)
			},
			{
				typeof(EventGalaxyDiscoveryMilestoneReached),
				new AchievementEventHandler(this.OnEventGalaxyDiscoveryMilestoneReached)
			},
			{
				typeof(EventStarSystemNodeDiscovered),
				new AchievementEventHandler(this.OnEventStarSystemNodeDiscovered)
			},
			{
				typeof(EventHeroLevelup),
				new AchievementEventHandler(this.OnEventHeroLevelup)
			},
			{
				typeof(EventHeroAssigned),
				new AchievementEventHandler(this.OnEventHeroAssigned)
			},
			{
				typeof(EventFleetHasAttackedAnEnemy),
				new AchievementEventHandler(this.OnEventFleetHasAttackedAnEnemy)
			},
			{
				typeof(EventPlanetDestroyed),
				new AchievementEventHandler(this.OnEventPlanetDestroyed)
			},
			{
				typeof(EventPirateMarkBought),
				new AchievementEventHandler(this.OnEventPirateMarkBought)
			},
			{
				typeof(EventShipsCaptured),
				new AchievementEventHandler(this.OnEventShipsCaptured)
			}
		};
	}

	/// <summary>
	/// Caches the empire, its custom flag and its upper-cased faction name, with Sheredyn and
	/// Mezari both recorded as UnitedEmpire. It then fetches every department agency the handlers
	/// read. The two subscriptions at the end must stay mirrored in Unbind.
	/// </summary>
	private void Bind(MajorEmpire empire)
	{
		this.activeEmpire = empire;
		this.activeFactionIsCustom = empire.Faction.IsCustom;
		this.activeFactionName = empire.Faction.Name.ToString().ToUpper();

		if (this.activeFactionName == Faction.Names.Sheredyn.ToString().ToUpper() || this.activeFactionName == Faction.Names.Mezari.ToString().ToUpper())
		{
			this.activeFactionName = Faction.Names.UnitedEmpire.ToString().ToUpper();
		}

		this.departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(this.departmentOfTheInterior);

		this.departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(this.departmentOfLabour);

		this.departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		Game.AssertNotNull(this.departmentOfEducation);

		this.departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(this.departmentOfTheTreasury);

		this.departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
		Game.AssertNotNull(this.departmentOfInternalAffairs);

		this.departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		Game.AssertNotNull(this.departmentOfDomesticAffairs);

		this.departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(this.departmentOfForeignAffairs);

		this.departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		Game.AssertNotNull(this.departmentOfScience);

		this.departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(this.departmentOfDefense);

		this.departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		Game.AssertNotNull(this.departmentOfCommerce);

		this.departmentOfTheTreasury.ResourceCollected += this.DepartmentOfTheTreasury_ResourceCollected;
		this.departmentOfLabour.EntityActionsChanged += this.DepartmentOfLabour_EntityActionsChanged;
	}

	/// <summary>
	/// Only the treasury and labour departments carry subscriptions, so only they are unhooked
	/// before being cleared; the other agencies are just dropped. Clearing activeEmpire makes the
	/// handlers that compare event empires skip events that belong to another empire.
	/// </summary>
	private void Unbind()
	{
		if (this.departmentOfCommerce != null)
		{
			this.departmentOfCommerce = null;
		}

		if (this.departmentOfDefense != null)
		{
			this.departmentOfDefense = null;
		}

		if (this.departmentOfScience != null)
		{
			this.departmentOfScience = null;
		}

		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs = null;
		}

		if (this.departmentOfDomesticAffairs != null)
		{
			this.departmentOfDomesticAffairs = null;
		}

		if (this.departmentOfInternalAffairs != null)
		{
			this.departmentOfInternalAffairs = null;
		}

		if (this.departmentOfTheTreasury != null)
		{
			this.departmentOfTheTreasury.ResourceCollected -= this.DepartmentOfTheTreasury_ResourceCollected;
			this.departmentOfTheTreasury = null;
		}

		if (this.departmentOfLabour != null)
		{
			this.departmentOfLabour.EntityActionsChanged -= this.DepartmentOfLabour_EntityActionsChanged;
			this.departmentOfLabour = null;
		}

		if (this.departmentOfEducation != null)
		{
			this.departmentOfEducation = null;
		}

		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior = null;
		}
		this.activeEmpire = null;
	}

	/// <summary>
	/// True only when every achievement in FactionQuestAchievements is already set; the first
	/// missing one ends the check.
	/// </summary>
	private bool HasUnlockedAllQuestAchievements()
	{
		for (int i = 0; i < AchievementManager.FactionQuestAchievements.Length; i++)
		{
			if (!base.GetAchievement(AchievementManager.FactionQuestAchievements[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// These names must match those built from FactionQuest tags in OnEventQuestCompleted for the
	/// ALL achievement to be reachable.
	/// </summary>
	private static readonly string[] FactionQuestAchievements = new string[]
	{
		"COMPLETE_FACTION_QUEST_HORATIO",
		"COMPLETE_FACTION_QUEST_CRAVERS",
		"COMPLETE_FACTION_QUEST_VENETIANS",
		"COMPLETE_FACTION_QUEST_TIMELORDS",
		"COMPLETE_FACTION_QUEST_SOPHONS",
		"COMPLETE_FACTION_QUEST_UNFALLEN",
		"COMPLETE_FACTION_QUEST_TERRANS",
		"COMPLETE_FACTION_QUEST_VAMPIRILIS"
	};

	/// <summary>
	/// Read for every colonized system at turn end; each maps to a statistic named MAX_ plus the
	/// name in upper case.
	/// </summary>
	private static readonly string[] SystemNetProperties = new string[]
	{
		"NetSystemGrowth",
		"NetSystemProduction",
		"NetSystemMoney",
		"NetSystemResearch",
		"NetSystemEmpirePoint"
	};

	/// <summary>
	/// Completing this quest sets the archivist achievement, the ARCH_POINTS statistic and the
	/// unlock notification.
	/// </summary>
	private static readonly StaticString ArchivistQuestName = new StaticString("ExplorationQuest28");

	private static readonly StaticString ArchivistStatisticName = new StaticString("ARCH_POINTS");

	private static readonly StaticString ArchivistAchievementName = new StaticString("ARCHIVIST_UNLOCKED");

	/// <summary>
	/// Passed with the new-unlocked-content event that goes out when the archivist statistic is
	/// first set.
	/// </summary>
	private static readonly StaticString ArchivistGuiElementName = new StaticString("UnlockedContentArchivist");

	private IRuntimeService runtimeService;

	private IGameService gameService;

	private ISessionService sessionService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private IEventService eventService;

	private global::Game game;

	/// <summary>
	/// Filled at game creation from the ExistingPlanets weight table.
	/// </summary>
	private StaticString[] planetTypes;

	/// <summary>
	/// Set by Bind and cleared by Unbind; event handlers compare event empires against it.
	/// </summary>
	private MajorEmpire activeEmpire;

	private bool activeFactionIsCustom;

	/// <summary>
	/// Upper-cased, with Sheredyn and Mezari stored as UnitedEmpire, so comparisons must use
	/// upper-cased faction names.
	/// </summary>
	private string activeFactionName;

	private DepartmentOfTheInterior departmentOfTheInterior;

	private DepartmentOfDefense departmentOfDefense;

	private DepartmentOfLabour departmentOfLabour;

	private DepartmentOfEducation departmentOfEducation;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private DepartmentOfInternalAffairs departmentOfInternalAffairs;

	private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	private DepartmentOfScience departmentOfScience;

	private DepartmentOfCommerce departmentOfCommerce;

	/// <summary>
	/// Null until Load succeeds; the null check in Load and in EventService_EventRaised also serves
	/// as the registered flag.
	/// </summary>
	private Dictionary<Type, AchievementManager.AchievementEventHandler> eventHandlers;

	/// <summary>
	/// Difficulty names in database order; a name's index is the number used in WIN_DIFFICULTY
	/// achievement names.
	/// </summary>
	private List<StaticString> gameDifficulties = new List<StaticString>();

	private float dustAmountBeforeCollection;

	/// <summary>
	/// Signature shared by every entry of the event table; handlers cast the event to their own
	/// event type.
	/// </summary>
	private delegate void AchievementEventHandler(GameEvent raisedEvent);
}
