/*
 * Validates and carries out empire orders that set a spaceport destination, assign or clear a
 * system supervisor, spawn curiosities and improvements, and hand a colonized star system to
 * another empire. For the spaceport, supervisor, curiosity and improvement orders, a bool
 * preprocessor checks the order against the entity repository, the databases and this department's
 * systems, and may write generated GUIDs into the order. A processor coroutine then reads those
 * GUIDs back, looks the entities up again and applies the change. Each processor logs and stops
 * with `yield break` on the first failed lookup, leaving the game state unchanged. The swap
 * preprocessor resolves which system and hangar GUIDs the new owner will use, and what fleets to
 * build from the garrison, and stores them on the order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;
using Base.Simulation.Game.Orders.GameClient;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Accepts the order only if the spaceport GUID is valid and resolves to a ColonizedStarSystem
	/// that has a Spaceport. The destination must be either GameEntityGUID.Zero or a GUID that
	/// resolves to a ColonizedStarSystem. Every failure logs a warning and returns false.
	/// </summary>
	private bool SetSpaceportDestinationPreprocessor(OrderSetSpaceportDestination order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (order.SpaceportStarSystemGUID.IsValid)
		{
			if (!gameEntityRepositoryService.TryGetValue(order.SpaceportStarSystemGUID, out ColonizedStarSystem source))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystem '{2}' cannot be found", new object[]
				{
					base.Empire,
					order.GetType(),
					order.SpaceportStarSystemGUID
				});
				return false;
			}
			if (source.Spaceport == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: StarSystem '{2}' has no spaceport", new object[]
				{
					base.Empire,
					order.GetType(),
					order.SpaceportStarSystemGUID
				});
				return false;
			}
			// A Zero destination skips the lookup and counts as valid. The processor then hands
			// null to SetDestination.
			if (order.DestinationStarSystemGUID != GameEntityGUID.Zero && !gameEntityRepositoryService.TryGetValue(order.DestinationStarSystemGUID, out ColonizedStarSystem destination))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: DestinationStarSystem '{2}' cannot be found", new object[]
				{
					base.Empire,
					order.GetType(),
					order.DestinationStarSystemGUID
				});
				return false;
			}
			return true;
		}
		Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystemGUID GUID is invalid", new object[]
		{
			base.Empire,
			order.GetType()
		});
		return false;
	}

	/// <summary>
	/// Repeats the preprocessor's three checks and logs each failure as an error. On any failure
	/// the coroutine ends without touching the spaceport, so SetDestination runs only after every
	/// lookup has succeeded.
	/// </summary>
	private IEnumerator SetSpaceportDestinationProcessor(OrderSetSpaceportDestination order)
	{
		Game.AssertNotNull(order);
		order.Log();
		IGameEntityRepositoryService repository = Services.GetService<IGameEntityRepositoryService>();
		if (!order.SpaceportStarSystemGUID.IsValid)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystemGUID GUID is invalid", new object[]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		if (!repository.TryGetValue(order.SpaceportStarSystemGUID, out ColonizedStarSystem source))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystem '{2}' cannot be found", new object[]
			{
				base.Empire,
				order.GetType(),
				order.SpaceportStarSystemGUID
			});
			yield break;
		}
		if (source.Spaceport == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: StarSystem '{2}' has no spaceport", new object[]
			{
				base.Empire,
				order.GetType(),
				order.SpaceportStarSystemGUID
			});
			yield break;
		}
		// Starts as null so that a Zero destination GUID, which skips TryGetValue, reaches
		// SetDestination as null.
		ColonizedStarSystem destination = null;
		if (order.DestinationStarSystemGUID != GameEntityGUID.Zero && !repository.TryGetValue(order.DestinationStarSystemGUID, out destination))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: DestinationStarSystem '{2}' cannot be found", new object[]
			{
				base.Empire,
				order.GetType(),
				order.DestinationStarSystemGUID
			});
			yield break;
		}
		source.Spaceport.SetDestination(destination);
		yield break;
	}

	/// <summary>
	/// Requires a valid GUID for an entity in the agency's repository. That entity must be a
	/// ColonizedStarSystem whose Empire equals this department's empire field. A non-empty
	/// supervisor name must also exist in the SystemSupervisorDefinition database.
	/// </summary>
	private bool SetSystemSupervisorPreprocessor(OrderSetSystemSupervisor order)
	{
		Game.AssertNotNull(order);
		if (!order.StarSystemGUID.IsValid)
		{
			Game.LogError("Preprocessor failed because the GUID is not valid.", new object[0]);
			return false;
		}
		if (!this.gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out IGameEntity gameEntity))
		{
			Game.LogWarning("Preprocessor failed because the entity #{0} could no be found in the repository.", new object[]
			{
				order.StarSystemGUID
			});
			return false;
		}
		if (!(gameEntity is ColonizedStarSystem colonizedStarSystem))
		{
			Game.LogError("Preprocessor failed because the game entity #{0} is not of type ColonizedStarSystem.", new object[]
			{
				order.StarSystemGUID
			});
			return false;
		}
		if (colonizedStarSystem.Empire != empire)
		{
			Game.LogWarning("Preprocessor failed because the star system #{0} is not owned by empire #{1}", new object[]
			{
				colonizedStarSystem.GUID,
				empire.Index
			});
			return false;
		}
		// An empty name skips the database check and is accepted. For such an order the processor
		// only removes the current supervisor and binds no new one.
		if (!StaticString.IsNullOrEmpty(order.SystemSupervisorDefinitionName))
		{
			IDatabase<SystemSupervisorDefinition> database = Databases.GetDatabase<SystemSupervisorDefinition>(false);
			if (!database.TryGetValue(order.SystemSupervisorDefinitionName, out SystemSupervisorDefinition systemSupervisorDefinition))
			{
				Game.LogWarning("Preprocessor failed because the definition '{0}' could not be found in the database.", new object[]
				{
					order.SystemSupervisorDefinitionName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Nests the same checks as the preprocessor, apart from ownership, in if/else blocks that fall
	/// through to the final `yield break` on failure. Only after the name has resolved does it swap
	/// the system's supervisor.
	/// </summary>
	private IEnumerator SetSystemSupervisorProcessor(OrderSetSystemSupervisor order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		if (!order.StarSystemGUID.IsValid)
		{
			Game.LogError("Processor failed because the GUID is not valid.", new object[0]);
		}
		else
		{
			if (!this.gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out IGameEntity gameEntity))
			{
				Game.LogWarning("Processor failed because the entity #{0} could no be found in the repository.", new object[]
				{
					order.StarSystemGUID
				});
			}
			else
			{
				if (!(gameEntity is ColonizedStarSystem colonizedStarSystem))
				{
					Game.LogError("Processor failed because the game entity #{0} is not of type ColonizedStarSystem.", new object[]
					{
						order.StarSystemGUID
					});
				}
				else
				{
					SystemSupervisorDefinition systemSupervisorDefinition = null;
					if (!StaticString.IsNullOrEmpty(order.SystemSupervisorDefinitionName))
					{
						IDatabase<SystemSupervisorDefinition> database = Databases.GetDatabase<SystemSupervisorDefinition>(false);
						if (!database.TryGetValue(order.SystemSupervisorDefinitionName, out systemSupervisorDefinition))
						{
							Game.LogError("Processor failed because the definition '{0}' could not be found in the database.", new object[]
							{
								order.SystemSupervisorDefinitionName
							});
							// Leaving here, before the unbind below, keeps the system's current
							// supervisor when the requested definition is unknown.
							yield break;
						}
					}
					// The old supervisor is unbound and cleared before any new one is created.
					// Both a replacement and an empty name therefore leave at most one supervisor
					// bound to the system.
					if (colonizedStarSystem.Supervisor != null)
					{
						colonizedStarSystem.Supervisor.Unbind();
						colonizedStarSystem.Supervisor = null;
					}
					if (systemSupervisorDefinition != null)
					{
						// The new supervisor is bound to the system before ProcessConstruction and
						// ProcessPopulationFull run, so both act on that system at once rather
						// than waiting for a later update.
						colonizedStarSystem.Supervisor = new SystemSupervisor(systemSupervisorDefinition);
						colonizedStarSystem.Supervisor.Bind(colonizedStarSystem);
						SystemSupervisor.Result result = colonizedStarSystem.Supervisor.ProcessConstruction();
						SystemSupervisor.Result populationResult = colonizedStarSystem.Supervisor.ProcessPopulationFull();
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Checks that the controller GUID resolves to an entity implementing ICuriosityController. If
	/// the order carries no valid curiosity GUID, one is generated and written into the order. The
	/// definition name is not checked here; only the processor looks it up.
	/// </summary>
	private bool SpawnCuriosityPreprocessor(OrderSpawnCuriosity order)
	{
		Game.AssertNotNull(order);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		if (!gameEntityRepositoryService.TryGetValue(order.ControllerGUID, out IGameEntity gameEntity))
		{
			Game.LogError("Preprocessor failed because no entity was found with GUID {0}", new object[]
			{
				order.ControllerGUID
			});
			return false;
		}
		if (!(gameEntity is ICuriosityController))
		{
			Game.LogError("Preprocessor failed because entity {0} is not an ICuriosityController", new object[]
			{
				gameEntity
			});
			return false;
		}
		if (!order.CuriosityGUID.IsValid)
		{
			// The generated GUID is stored in order.CuriosityGUID, and the processor registers the
			// new curiosity under that same value. A generator result that is not valid rejects
			// the order.
			GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
			if (!gameEntityGUID.IsValid)
			{
				Game.LogError("Preprocessor failed because curiosity GUID generation failed", new object[0]);
				return false;
			}
			order.CuriosityGUID = gameEntityGUID;
		}
		return true;
	}

	/// <summary>
	/// Resolves the controller again and then looks up the CuriosityDefinition by name. The
	/// controller creates the curiosity, which is then registered in the repository. A missing
	/// definition ends the coroutine before anything is created.
	/// </summary>
	private IEnumerator SpawnCuriosityProcessor(OrderSpawnCuriosity order)
	{
		Game.AssertNotNull(order);
		IGameEntityRepositoryService repository = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(repository);
		IDatabase<CuriosityDefinition> curiosityDatabase = Databases.GetDatabase<CuriosityDefinition>(false);
		Game.AssertNotNull(curiosityDatabase);
		if (!repository.TryGetValue(order.ControllerGUID, out IGameEntity controllerEntity))
		{
			Game.LogError("Preprocessor failed because no entity was found with GUID {0}", new object[]
			{
				order.ControllerGUID
			});
			yield break;
		}
		if (!(controllerEntity is ICuriosityController curiosityController))
		{
			Game.LogError("Preprocessor failed because entity {0} is not an ICuriosityController", new object[]
			{
				controllerEntity
			});
			yield break;
		}
		if (!curiosityDatabase.TryGetValue(order.CuriosityDefinitionName, out CuriosityDefinition curiosityDefinition))
		{
			Game.LogError("Processor failed because CuriosityDefinition '{0}' was not found in database", new object[]
			{
				order.CuriosityDefinitionName
			});
			yield break;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		// The current empire count from the Game instance is passed to AddCuriosity together with
		// the order's GUID and the definition.
		int empiresCount = game.EmpiresCount;
		Curiosity curiosity = curiosityController.AddCuriosity(order.CuriosityGUID, curiosityDefinition, empiresCount, null);
        // Registering makes the curiosity retrievable by its GUID through the repository, just
        // like the entities looked up elsewhere in this class.
        repository.Register(curiosity);
		Game.Log("[Curiosities] Spawned Curiosity #{0} ({1}) on {2}", new object[]
		{
			curiosity.GUID,
			curiosity.CuriosityDefinition.Name,
			curiosityController
		});
		// RestrictToEmpires is called only when the order carries a list. A null AuthorizedEmpires
		// skips the call entirely.
		if (order.AuthorizedEmpires != null)
		{
			curiosity.RestrictToEmpires(order.AuthorizedEmpires);
		}
		yield break;
	}

	/// <summary>
	/// Validates a target and an improvement definition whose kinds must match. A
	/// StarSystemImprovementDefinition needs a ColonizedStarSystem, and a
	/// PlanetImprovementDefinition needs a ColonizedPlanet. The target must also belong to this
	/// department's starSystems list. Finally it ensures the order has an improvement GUID for the
	/// processor to use.
	/// </summary>
	private bool SpawnImprovementPreprocessor(OrderSpawnImprovement order)
	{
		Game.AssertNotNull(order);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		IGameEntity gameEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.TargetGUID, out gameEntity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.TargetGUID
			});
			return false;
		}
		ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
		ColonizedPlanet colonizedPlanet = gameEntity as ColonizedPlanet;
		if (colonizedStarSystem == null && colonizedPlanet == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a ColonizedStarSystem or ColonizedPlanet", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			return false;
		}
		IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
		Game.AssertNotNull(constructibleRepositoryService);
		IConstructible constructible = null;
		if (!constructibleRepositoryService.TryGetValue(order.ImprovementDefinitionName, out constructible))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve constructible '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.ImprovementDefinitionName
			});
			return false;
		}
		// A constructible that casts to neither improvement type is rejected just below, so at
		// least one of these two locals is non-null after that check.
		StarSystemImprovementDefinition starSystemImprovementDefinition = constructible as StarSystemImprovementDefinition;
		PlanetImprovementDefinition planetImprovementDefinition = constructible as PlanetImprovementDefinition;
		if (starSystemImprovementDefinition == null && planetImprovementDefinition == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a valid improvement", new object[]
			{
				this.empire,
				order.GetType(),
				constructible
			});
			return false;
		}
		// For example, a PlanetImprovementDefinition aimed at a ColonizedStarSystem leaves
		// colonizedPlanet null, so the second clause is true and the order is rejected.
		if ((starSystemImprovementDefinition != null && colonizedStarSystem == null) || (planetImprovementDefinition != null && colonizedPlanet == null))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Inconsistency between improvement and target", new object[]
			{
				this.empire,
				order.GetType(),
				constructible
			});
			return false;
		}
		if (colonizedStarSystem != null && !this.starSystems.Contains(colonizedStarSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not owned by the empire", new object[]
			{
				this.empire,
				order.GetType(),
				colonizedStarSystem
			});
			return false;
		}
		// A planet's ownership is decided through its parent ColonizedStarSystem, since only
		// systems are held in starSystems.
		if (colonizedPlanet != null && !this.starSystems.Contains(colonizedPlanet.ColonizedStarSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not owned by the empire", new object[]
			{
				this.empire,
				order.GetType(),
				colonizedPlanet
			});
			return false;
		}
		// As with curiosities, a missing GUID is generated here and stored on the order, and an
		// invalid generated GUID rejects the order.
		if (!order.ImprovementGUID.IsValid)
		{
			GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
				{
					this.empire,
					order.GetType()
				});
				return false;
			}
			order.ImprovementGUID = gameEntityGUID;
		}
		return true;
	}

	/// <summary>
	/// Re-resolves the target and the constructible but does not repeat the kind-matching and
	/// ownership checks. It then builds the improvement with the GUID the order carries and
	/// attaches it through this department's Create and Add helpers.
	/// </summary>
	private IEnumerator SpawnImprovementProcessor(OrderSpawnImprovement order)
	{
		Game.AssertNotNull(order);
		order.Log();
		// Reads through this agency's repository reference and asserts that its target is still
		// alive, rather than fetching the service as the preprocessor does.
		Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);
		IGameEntity target = null;
		if (!this.gameEntityRepository.Target.TryGetValue(order.TargetGUID, out target))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.TargetGUID
			});
			yield break;
		}
		ColonizedStarSystem colonizedStarSystem = target as ColonizedStarSystem;
		ColonizedPlanet colonizedPlanet = target as ColonizedPlanet;
		if (colonizedStarSystem == null && colonizedPlanet == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a ColonizedStarSystem or ColonizedPlanet", new object[]
			{
				this.empire,
				order.GetType(),
				target
			});
			yield break;
		}
		IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
		Game.AssertNotNull(constructibleRepositoryService);
		IConstructible constructible = null;
		if (!constructibleRepositoryService.TryGetValue(order.ImprovementDefinitionName, out constructible))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve constructible '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.ImprovementDefinitionName
			});
			yield break;
		}
		// The earlier null check guarantees that one cast succeeded. If the target is not a star
		// system, colonizedPlanet is therefore non-null in the else branch.
		if (colonizedStarSystem != null)
		{
			StarSystemImprovement improvement = this.CreateStarSystemImprovement(constructible, order.ImprovementGUID, colonizedStarSystem);
			this.AddStarSystemImprovement(colonizedStarSystem, improvement, true);
			// Only the star-system branch calls Refresh(false) after adding the improvement; the
			// planet branch stops after AddPlanetImprovement.
			colonizedStarSystem.Refresh(false);
		}
		else
		{
			PlanetImprovement planetImprovement = this.CreatePlanetImprovement(constructible, order.ImprovementGUID);
			this.AddPlanetImprovement(colonizedPlanet, planetImprovement);
		}
		yield break;
	}

	/// <summary>
	/// Prepares a transfer of one of this empire's colonized systems to another empire by filling
	/// GUIDs and fleet data into the order. Rejection happens if either the real or the displayed
	/// new owner equals the current owner, or if the system is missing or Lost. Out-of-range empire
	/// indices, an invalid state pairing or failed fleet creation also reject it.
	/// </summary>
	private bool SwapColonizedStarSystemOwnerPreprocessor(OrderSwapColonizedStarSystemOwner order)
	{
		Game.AssertNotNull(order);
		if (base.Empire.Index == order.NewOwnerEmpireIndex)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Owner is the same", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		if (base.Empire.Index == order.DisplayedNewOwnerEmpireIndex)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: DisplayedOwner is the same", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out ColonizedStarSystem colonizedStarSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve planet with GUID {2}", new object[]
			{
				base.Empire,
				order.GetType(),
				order.ColonizedStarSystemGUID
			});
			return false;
		}
		if (colonizedStarSystem.State == StarSystemState.Lost)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is Lost", new object[]
			{
				base.Empire,
				order.GetType(),
				colonizedStarSystem
			});
			return false;
		}
		IGameService currentGameService = Services.GetService<IGameService>();
		Game.AssertNotNull(currentGameService);
		Game game = currentGameService.Game as Game;
		Game.AssertNotNull(game);
		// Both indices must lie in [0, Empires.Length); for 4 empires, valid values are 0 to 3.
		// Only after this check is it safe to index game.Empires.
		if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid new owner empire index {2}", new object[]
			{
				base.Empire,
				order.GetType(),
				order.NewOwnerEmpireIndex
			});
			return false;
		}
		if (order.DisplayedNewOwnerEmpireIndex < 0 || order.DisplayedNewOwnerEmpireIndex >= game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid displayed new owner empire index {2}", new object[]
			{
				base.Empire,
				order.GetType(),
				order.DisplayedNewOwnerEmpireIndex
			});
			return false;
		}
		// This local `empire` is the new owner and shadows the field. From here on, `empire` means
		// the receiver and `this.empire` means the current owner.
		Empire empire = game.Empires[order.NewOwnerEmpireIndex];
		Empire displayedNewOwner = game.Empires[order.DisplayedNewOwnerEmpireIndex];
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		// The receiver takes the colony only if the system has colonized planets, its department
		// can colonize, and the displayed owner is the real one. A receiver that roots systems
		// also needs the node to be connected to its root network.
		bool takesColony = colonizedStarSystem.PlanetsColonized.Count > 0 && departmentOfTheInterior.CanColonize && empire == displayedNewOwner;
		if (takesColony && empire.CanRootSystems && !departmentOfTheInterior.IsNodeConnectedToRootNetwork(colonizedStarSystem.Node))
		{
			takesColony = false;
		}
		if (takesColony)
		{
			ColonizedStarSystem reusedSystem = null;
			// Only the receiver's systems at the same node position matter. An Outpost or Colony
			// there is reused if the transferred system is an Outpost. A Lost one is reused if the
			// transferred system is a Colony. Any other pairing at that position rejects the whole
			// order.
			foreach (ColonizedStarSystem ownerSystem in departmentOfTheInterior.AllColonizedStarSystems)
			{
				if (ownerSystem.NodePosition != colonizedStarSystem.NodePosition)
				{
					continue;
				}
				if (ownerSystem.State == StarSystemState.Outpost || ownerSystem.State == StarSystemState.Colony)
				{
					if (colonizedStarSystem.State == StarSystemState.Outpost)
					{
						reusedSystem = ownerSystem;
						break;
					}
				}
				if (ownerSystem.State == StarSystemState.Lost && colonizedStarSystem.State == StarSystemState.Colony)
				{
					reusedSystem = ownerSystem;
					break;
				}
				Game.LogWarning("{0} has an invalid state for swap: {1}. {2} has: {3}.", new object[]
				{
					colonizedStarSystem,
					colonizedStarSystem.State,
					ownerSystem,
					ownerSystem.State
				});
				return false;
			}
			// Without a system to reuse, a new system GUID is generated unless the order already
			// carries one. A new hangar GUID is always generated in this case.
			if (reusedSystem == null)
			{
				if (!order.NewColonizedStarSystemGUID.IsValid)
				{
					order.NewColonizedStarSystemGUID = this.gameEntityRepository.Target.GenerateGUID();
				}
				order.NewColonizedStarSystemHangarGUID = this.gameEntityRepository.Target.GenerateGUID();
			}
			else
			{
				// A reused system keeps its own GUID. Its existing hangar GUID is reused when the
				// receiver's DepartmentOfDefense has a hangar for it, and otherwise a fresh one is
				// generated.
				order.NewColonizedStarSystemGUID = reusedSystem.GUID;
				Hangar hangar = empire.GetAgency<DepartmentOfDefense>().GetHangar<ColonizedStarSystem>(reusedSystem);
				if (hangar == null)
				{
					order.NewColonizedStarSystemHangarGUID = this.gameEntityRepository.Target.GenerateGUID();
				}
				else
				{
					order.NewColonizedStarSystemHangarGUID = hangar.GUID;
				}
			}
		}
		// When ships are kept, fleet descriptions are built from all ships in the current owner's
		// hangar at the system's position. The descriptions are stored on the order, and a null
		// result rejects it.
		if (!order.DestroyShips)
		{
			DepartmentOfDefense defense = this.empire.GetAgency<DepartmentOfDefense>();
			Hangar currentHangar = defense.GetHangar(colonizedStarSystem.NodePosition);
			OrderCreateFleetsFromGarrison.FleetDescription[] fleetsFromHangar = defense.CreateFleetDescriptions(currentHangar, (from match in currentHangar.Ships
			select match.GUID).ToArray<GameEntityGUID>());
			if (fleetsFromHangar == null)
			{
				return false;
			}
			order.FleetsFromHangar = fleetsFromHangar;
		}
		// Losing a minor empire's home system posts one more swap order for each of its other
		// systems, all to the same real and displayed owner. They go through the server player
		// controller while this order is still being preprocessed.
		if (this.HomeSystem == colonizedStarSystem && this.empire is MinorEmpire)
		{
			for (int j = 0; j < this.starSystems.Count; j++)
			{
				ColonizedStarSystem otherSystem = this.starSystems[j];
				if (otherSystem != colonizedStarSystem)
				{
					OrderSwapColonizedStarSystemOwner swapOrder = new OrderSwapColonizedStarSystemOwner(this.empire.Index, otherSystem, empire, displayedNewOwner, true, false, false, false);
					this.empire.PlayerControllers.Server.PostOrder(swapOrder);
				}
			}
		}
		return true;
	}
}
