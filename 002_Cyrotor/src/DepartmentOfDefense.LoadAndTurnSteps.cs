/*
 * Manages an empire's fleets, probes and hangars, and hooks the department into the turn cycle.
 * Fleets are kept in a list sorted by GUID: AddFleet and RemoveFleet maintain that list, link each
 * fleet to the empire as a child, and raise the collection-change event, which also marks the
 * manpower refill as dirty. OnInitialize resolves services and sibling agencies, subscribes to
 * their events and registers the turn passes. OnLoad and OnLoadGame then rebuild entities from
 * saved data. OnRelease undoes those subscriptions and disposes the owned entities. The pass
 * handlers run per-turn work over fleets and hangars, such as experience, auto-repair, manpower
 * transfer and elimination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Agency;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>
{
	/// <summary>
	/// Adds a flat amount of health to the core section of each ship, then destroys any ship whose
	/// total health ends at or below zero. A negative amount therefore damages the ships. The ships
	/// are copied into a new list first, so any change DestroyShip makes to the fleet's own
	/// collection does not disturb this loop. The hero ship is included only when asked.
	/// </summary>
	public void HealFleet(Fleet fleet, float healthAmount, bool includeHeroShip = false)
	{
		Game.Assert(Fleets.Contains(fleet));
		List<Ship> shipsToHeal = null;
		if (includeHeroShip)
		{
			shipsToHeal = new List<Ship>(fleet.ShipsIncludingHero);
		}
		else
		{
			shipsToHeal = new List<Ship>(fleet.Ships);
		}
		for (int i = 0; i < shipsToHeal.Count; i++)
		{
			Ship ship = shipsToHeal[i];
			Game.AssertNotNull(ship);
			ShipSection coreSection = ship.GetCoreSection();
			Game.AssertNotNull(coreSection);
			// The core section takes a health ratio, not a raw value. For example, with health 40,
			// an amount of 30 and a maximum of 100, ResetHealth receives 0.7.
			float newHealth = coreSection.GetPropertyValue(SimulationProperties.ShipSection.Health) + healthAmount;
			float maximumHealth = coreSection.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth);
			coreSection.ResetHealth(newHealth / maximumHealth);
			// The ship is refreshed before its total health is read, so the check below sees the
			// section's new value.
			ship.Refresh(false);
			float remainingHealth = ship.GetPropertyValue(SimulationProperties.Ship.Health);
			if (remainingHealth <= 0f)
			{
				this.DestroyShip(ship, true, true, true, -1, false);
			}
		}
	}

	/// <summary>
	/// Walks the list backwards because RemoveAndDestroyFleet may shrink it, and reverse order
	/// keeps the remaining indices valid. Fleets in an encounter are left untouched. Without
	/// includeMotherships, a fleet holding a mothership keeps its mothership and loses only its
	/// other ships.
	/// </summary>
	public void RemoveAndDestroyAllFleets(bool includeMotherships)
	{
		for (int i = this.fleets.Count - 1; i >= 0; i--)
		{
			Fleet fleet = this.fleets[i];
			if (fleet.IsInEncounter)
			{
				continue;
			}
			if (Mothership.FleetContainsMothership(fleet) && !includeMotherships)
			{
				this.DestroyAllShipsButMothership(fleet);
			}
			else
			{
				this.RemoveAndDestroyFleet(fleet, false);
			}
		}
	}

	/// <summary>
	/// Checks run in this order: null ship, full health, no garrison, frozen garrison, then the
	/// shared availability test. Only the null ship and the frozen garrison record a failure flag
	/// here. Full health and a missing garrison return false silently, so callers collecting
	/// failures get no reason for those two cases.
	/// </summary>
	private static bool CanRepairShip(Ship ship, List<FailureInfo> failureInfos = null)
	{
		if (ship == null)
		{
			FailureInfo.Add(FailureFlags.NoShipsSelected, failureInfos);
			return false;
		}
		if (ship.Health >= ship.MaximumHealth)
		{
			return false;
		}
		if (ship.Garrison == null)
		{
			return false;
		}
		if (ship.Garrison.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}
		if (!IsShipAvailableForRepair(ship, failureInfos))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Null fleets are ignored. A fleet that already has a different empire is rejected with an
	/// error. A fleet with no empire, or already this empire, can be added.
	/// </summary>
	public void AddFleet(Fleet fleet)
	{
		if (fleet == null)
		{
			return;
		}
		if (fleet.Empire != null && fleet.Empire != base.empire)
		{
			Game.LogError("Trying to add a fleet for empire #{0} that is already owned by another empire.", new object[]
			{
				base.empire.Index
			});
			return;
		}
		// The lookup compares GUIDs, so the fleets list must stay ordered by GUID for the search
		// to be valid.
		int searchIndex = this.fleets.BinarySearch((Fleet match) => match.GUID.CompareTo(fleet.GUID));
		if (searchIndex >= 0)
		{
			Diagnostics.LogWarning("The fleet #{0} could not be added to the empire #{1} because it is already present in its list of fleets.", new object[]
			{
				fleet.GUID,
				base.empire.Index
			});
			return;
		}
		// A negative search result is the bitwise complement of the insertion point. Inserting at
		// ~searchIndex places the fleet so the list stays sorted.
		this.fleets.Insert(~searchIndex, fleet);
		fleet.Empire = base.empire;
		base.empire.AddChild(fleet);
		base.empire.Refresh(false);
		this.OnFleetsCollectionChange(CollectionChangeAction.Add, fleet);
	}

	/// <summary>
	/// Only a fleet owned by this empire is detached. Any assigned hero loses its role before the
	/// fleet leaves the list.
	/// </summary>
	public void RemoveFleet(Fleet fleet)
	{
		if (fleet == null)
		{
			return;
		}
		if (fleet.Empire == null || fleet.Empire != base.empire)
		{
			return;
		}
		if (fleet.AssignedHero != null)
		{
			fleet.AssignedHero.SetRole(null, false);
		}
		// The event and the parent-child unlink happen only if the fleet was in the list. The
		// fleet's Empire is cleared in either case.
		if (this.fleets.Remove(fleet))
		{
			this.OnFleetsCollectionChange(CollectionChangeAction.Remove, fleet);
			base.empire.RemoveChild(fleet);
			base.empire.Refresh(false);
		}
		fleet.Empire = null;
	}

	/// <summary>
	/// A fleet that has lost all its ships is removed and destroyed right away.
	/// </summary>
	public void OnFleetEmptied(Fleet fleet)
	{
		this.RemoveAndDestroyFleet(fleet, false);
	}

	/// <summary>
	/// Every add or remove flags the manpower refill as dirty, even when no listener is attached to
	/// the event.
	/// </summary>
	private void OnFleetsCollectionChange(CollectionChangeAction action, Fleet element)
	{
		if (this.FleetsCollectionChange != null)
		{
			this.FleetsCollectionChange.Invoke(this, new CollectionChangeEventArgs(action, element));
		}
		this.ManpowerRefillDirty = true;
	}

	/// <summary>
	/// Relabels population carried by ships in fleets and hangars from the old affinity to the new
	/// one. Each matching entry is replaced in its array slot by a new entry with the same count.
	/// Ships with no population array are skipped, and entries of other affinities are left as they
	/// are.
	/// </summary>
	public void SwitchFaction(StaticString oldMajorPopulationAffinity, StaticString newMajorPopulationAffinity)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			foreach (Ship ship in this.Fleets[i].ShipsIncludingHero)
			{
				if (ship.PopulationOnBoard == null)
				{
					continue;
				}
				for (int j = 0; j < ship.PopulationOnBoard.Length; j++)
				{
					if (ship.PopulationOnBoard[j].Affinity == oldMajorPopulationAffinity)
					{
						TransitingPopulation transitingPopulation = new TransitingPopulation(newMajorPopulationAffinity, ship.PopulationOnBoard[j].Count, false);
						ship.PopulationOnBoard[j] = transitingPopulation;
					}
				}
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.HangarsByGameEntityGUID)
		{
			foreach (Ship hangarShip in hangarEntry.Value.ShipsIncludingHero)
			{
				if (hangarShip.PopulationOnBoard != null)
				{
					for (int k = 0; k < hangarShip.PopulationOnBoard.Length; k++)
					{
						if (hangarShip.PopulationOnBoard[k].Affinity == oldMajorPopulationAffinity)
						{
							TransitingPopulation swappedHangarPopulation = new TransitingPopulation(newMajorPopulationAffinity, hangarShip.PopulationOnBoard[k].Count, false);
							hangarShip.PopulationOnBoard[k] = swappedHangarPopulation;
						}
					}
				}
			}
		}
	}

	public void PostFactionTraitCommandsExecution()
	{
		this.ResetPlayDeck();
	}

	/// <summary>
	/// Forwards every step of the base load first, so the base state is ready before this agency
	/// rebuilds its own entities. Each fleet and probe is loaded, registered in the entity
	/// repository and marked for a vision and fog-of-war update. The phantom garrison is created
	/// before any design ship is bound to it.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		IEnumerator baseSteps = base.OnLoad();
		while (baseSteps.MoveNext())
		{
			object step = baseSteps.Current;
			yield return step;
		}
		// The name generator is built only if none exists, using the mapping found for the
		// empire's faction.
		if (this.fleetNameGenerator == null)
		{
			this.fleetNameGenerator = new FleetNameGenerator(FleetNameGenerator.FindFleetNameMappingDefinition(base.empire.Faction));
		}
		for (int i = 0; i < this.fleets.Count; i++)
		{
			Fleet fleet = this.fleets[i];
			fleet.Load();
			this.gameEntityRepositoryService.Target.Register(fleet);
			fleet.SetVisionAndFogOfWarDirty();
		}
		for (int j = 0; j < this.probes.Count; j++)
		{
			Probe probe = this.probes[j];
			probe.Load(base.empire);
			this.gameEntityRepositoryService.Target.Register(probe);
			probe.SetVisionAndFogOfWarDirty();
		}
		this.CreatePhantomGarrison();
		// Saved design GUIDs are resolved back into ShipDesign entities. A GUID the repository
		// cannot find is logged and skipped, so the rebuilt list may be shorter than the saved
		// one. Only available designs get their ship bound to the phantom garrison.
		if (this.availableShipDesignsGuids != null)
		{
			this.availableShipDesigns.Clear();
			for (int k = 0; k < this.availableShipDesignsGuids.Count; k++)
			{
				ShipDesign shipDesign;
				if (!this.gameEntityRepositoryService.Target.TryGetValue(this.availableShipDesignsGuids[k], out shipDesign))
				{
					Game.LogWarning("Could not retrieve entity #{0}", new object[]
					{
						this.availableShipDesignsGuids[k]
					});
				}
				else
				{
					this.availableShipDesigns.Add(shipDesign);
					this.BindShipToPhantomGarrison(shipDesign.Ship, false);
				}
			}
		}
		if (this.outdatedShipDesignsGuids != null)
		{
			this.outdatedShipDesigns.Clear();
			for (int l = 0; l < this.outdatedShipDesignsGuids.Count; l++)
			{
				ShipDesign outdatedShipDesign;
				if (!this.gameEntityRepositoryService.Target.TryGetValue(this.outdatedShipDesignsGuids[l], out outdatedShipDesign))
				{
					Game.LogWarning("Could not retrieve entity #{0}", new object[]
					{
						this.outdatedShipDesignsGuids[l]
					});
				}
				else
				{
					this.outdatedShipDesigns.Add(outdatedShipDesign);
				}
			}
		}
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = base.empire.GetAgency<DepartmentOfDomesticAffairs>();
		// The senate subscription is made only when the domestic affairs agency and its senate
		// both exist. OnRelease checks the same field before unsubscribing.
		if (departmentOfDomesticAffairs != null && departmentOfDomesticAffairs.Senate != null)
		{
			this.senate = departmentOfDomesticAffairs.Senate;
			this.senate.OnActiveLawCollectionChanged += this.Senate_OnActiveLawCollectionChanged;
		}
		if (this.playDeckController == null)
		{
			// The slot count is rounded from the empire property. For example, 4.6 gives 5 slots.
			this.playDeckController = new EncounterPlayDeckController(Mathf.RoundToInt(base.empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckSlotsCount)));
		}
		this.playDeckController.Deck.UnlockedSlotsCountChanged += this.EncounterPlayDeck_UnlockedSlotCountsChanged;
		this.ResetPlayDeckCostInterpreterContext();
		base.Empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// After the base steps, each fleet receives the loaded game. Hangars not yet in the entity
	/// repository are then loaded and attached to their owning star system. A hangar whose owner
	/// cannot be recovered is logged and queued for deletion.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		IEnumerator baseSteps = base.OnLoadGame(game);
		while (baseSteps.MoveNext())
		{
			object step = baseSteps.Current;
			yield return step;
		}
		for (int i = 0; i < this.fleets.Count; i++)
		{
			Fleet fleet = this.fleets[i];
			fleet.LoadGame((Game)game);
		}
		// Failed keys are collected and handled after the foreach, because changing a Dictionary
		// while enumerating it would invalidate the enumerator.
		List<GameEntityGUID> failureList = new List<GameEntityGUID>();
		foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.hangarsByGameEntityGUID)
		{
			Hangar value = hangarEntry.Value;
			if (!this.gameEntityRepositoryService.Target.Contains(value.GUID))
			{
				value.Load();
				if (value.OwnerEntity == null)
				{
					Game.LogError("Hangar {0} failed to retrieve its ColonizedStarSystem. It will be deleted.", new object[]
					{
						value.GUID
					});
					failureList.Add(hangarEntry.Key);
				}
				else
				{
					ColonizedStarSystem colonizedStarSystem = value.OwnerEntity as ColonizedStarSystem;
					colonizedStarSystem.AddChild(value);
					this.gameEntityRepositoryService.Target.Register(value);
				}
			}
		}
		for (int j = 0; j < failureList.Count; j++)
		{
			GameEntityGUID key = failureList[j];
			Hangar hangar = this.hangarsByGameEntityGUID[key];
			this.hangarsByGameEntityGUID.Remove(key);
			// Ships are destroyed from the last index down. Only the ship at index 0 is destroyed
			// without the occupied-garrison exception being ignored.
			for (int k = hangar.Ships.Count - 1; k >= 0; k--)
			{
				bool freeFromHero = k == 0;
				Ship ship = hangar.Ships[k];
				bool ignoreOccupiedGarrisonException = !freeFromHero;
				this.DestroyShip(ship, true, true, true, -1, ignoreOccupiedGarrisonException);
			}
			// The hangar is detached from its empire and owner before being disposed.
			hangar.Empire = null;
			hangar.OwnerEntity = null;
			hangar.Dispose();
		}
		yield break;
	}

	/// <summary>
	/// Resolves the services and sibling agencies this department depends on, subscribes to their
	/// change events, and registers its turn passes. OnRelease removes each of these subscriptions.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		IEnumerator baseSteps = base.OnInitialize();
		while (baseSteps.MoveNext())
		{
			object step = baseSteps.Current;
			yield return step;
		}
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		// Services are held through weak references. OnRelease checks IsAlive before using them to
		// unsubscribe.
		this.gameEntityRepositoryService = new Cyrotor.WeakReference<IGameEntityRepositoryService>(gameEntityRepository);
		this.shipDesignRepositoryService = Services.GetServiceWeakRef<IShipDesignRepositoryService>();
		Game.Assert(this.shipDesignRepositoryService != null && this.shipDesignRepositoryService.IsAlive);
		this.shipDesignRepositoryService.Target.ShipDesignRepositoryChange += this.ShipDesignRepositoryService_ShipDesignRepositoryChange;
		this.minigamesManagementService = Services.GetServiceWeakRef<IMinigamesManagementService>();
		Game.Assert(this.minigamesManagementService != null && this.minigamesManagementService.IsAlive);
		this.minigamesManagementService.Target.MinigamesUpdated += this.MinigamesManagementService_MinigamesUpdated;
		this.colonizedStarSystemRepositoryService = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
		Game.Assert(this.colonizedStarSystemRepositoryService != null && this.colonizedStarSystemRepositoryService.IsAlive);
		this.departmentOfIndustry = base.empire.GetAgency<DepartmentOfIndustry>();
		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.AddConstructionChangeEventHandler<ShipDesign>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfDefense_ShipDesignConstructionchange));
		}
		this.departmentOfScience = base.empire.GetAgency<DepartmentOfScience>();
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
		}
		this.departmentOfTheInterior = base.empire.GetAgency<DepartmentOfTheInterior>();
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
		}
		IDatabase<ShipConditionalConstructionEffectDefinition> database = Databases.GetDatabase<ShipConditionalConstructionEffectDefinition>(false);
		Game.AssertNotNull(database);
		// The definitions are copied from the database once, when the agency initializes.
		this.shipBonusEffectDefinitions.AddRange(database.GetValues());
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "HandleElimination", new Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Begin_HandleElimination), new string[0]);
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "AutoUpgradeDefaultShipDesigns", new Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Begin_AutoUpgradeUnlockableShipDesigns), new string[0]);
		// This pass names AutoUpgradeDefaultShipDesigns as a dependency, so starting ships are
		// upgraded after the default designs have been auto-upgraded in the same turn-begin state.
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "UpgradeStartingShips", new Cyrotor.Unity.Game.Agency.Action(this.GameServerState_Turn_Begin_UpgradeStartingShips), new string[]
		{
			"AutoUpgradeDefaultShipDesigns"
		});
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "TransferExcessManpower", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_TransferExcessManpower), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "HandleElimination", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_HandleElimination), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "ManpowerUpgradeAutoUnlock", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_ManpowerUpgradeAutoUnlock), new string[0]);
		// Depends on ManpowerUpgradeAutoUnlock, so the refill is computed with any manpower
		// upgrade unlocked earlier in this turn begin.
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "RefreshManpowerRefill", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_RefreshManpowerRefill), new string[]
		{
			"ManpowerUpgradeAutoUnlock"
		});
		base.Empire.RegisterPass("GameClientState_Turn_Finished", "RefuseEncountersReplay", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Finished_RefuseEncountersReplay), new string[0]);
		// Repair and experience run in the pre-resource-collection state, even though their
		// handler names say turn end.
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "AutoRepairShips", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_AutoRepairShips), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "ComputeShipExperience", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeShipExperience), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdatePlayDeckChangeCostRemainingTurns", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdatePlayDeckChangeCostRemainingTurns), new string[0]);
		// Declares a dependency on a pass named ComputeBuildConstruction in the turn-end state.
		base.Empire.RegisterPass("GameClientState_Turn_End", "RefreshManpowerRefill", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_RefreshManpowerRefill), new string[]
		{
			"ComputeBuildConstruction"
		});
		base.Empire.RegisterPass("GameClientState_Turn_End", "ResetFleetInterceptionStatus", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ResetFleetInterceptionStatus), new string[0]);
		base.Empire.Refreshed += this.Empire_Refreshed;
		yield break;
	}

	/// <summary>
	/// Disposes owned fleets, probes and hangars, then removes the event subscriptions made during
	/// initialize and load. The fleet and probe lists are set to null, but the hangar dictionary is
	/// only cleared.
	/// </summary>
	protected override void OnRelease()
	{
		base.OnRelease();
		this.interpreterContext = null;
		if (this.fleets != null)
		{
			for (int i = 0; i < this.fleets.Count; i++)
			{
				this.fleets[i].Dispose();
			}
			this.fleets.Clear();
			this.fleets = null;
		}
		if (this.probes != null)
		{
			for (int j = 0; j < this.probes.Count; j++)
			{
				this.probes[j].Dispose();
			}
			this.probes.Clear();
			this.probes = null;
		}
		if (this.hangarsByGameEntityGUID != null)
		{
			foreach (Hangar hangar in this.hangarsByGameEntityGUID.Values)
			{
				hangar.Dispose();
			}
			this.hangarsByGameEntityGUID.Clear();
		}
		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<ShipDesign>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfDefense_ShipDesignConstructionchange));
			this.departmentOfIndustry = null;
		}
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
			this.departmentOfTheInterior = null;
		}
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			this.departmentOfScience = null;
		}
		// A service reference is cleared only when it is still alive. A dead reference stays
		// assigned and its handler is not removed.
		if (this.shipDesignRepositoryService != null && this.shipDesignRepositoryService.IsAlive)
		{
			this.shipDesignRepositoryService.Target.ShipDesignRepositoryChange -= this.ShipDesignRepositoryService_ShipDesignRepositoryChange;
			this.shipDesignRepositoryService = null;
		}
		if (this.minigamesManagementService != null && this.minigamesManagementService.IsAlive)
		{
			this.minigamesManagementService.Target.MinigamesUpdated -= this.MinigamesManagementService_MinigamesUpdated;
			this.minigamesManagementService = null;
		}
		if (this.colonizedStarSystemRepositoryService != null && this.colonizedStarSystemRepositoryService.IsAlive)
		{
			this.colonizedStarSystemRepositoryService = null;
		}
		if (this.senate != null)
		{
			this.senate.OnActiveLawCollectionChanged -= this.Senate_OnActiveLawCollectionChanged;
			this.senate = null;
		}
		this.manpowerUpgradeDatabase = null;
		this.ReleaseShipDesigns();
		this.ReleasePhantomGarrison();
		this.ReleaseBattleActions();
		this.fleetNameGenerator = null;
		if (base.Empire != null)
		{
			base.Empire.Refreshed -= this.Empire_Refreshed;
		}
		// The deck's handler is removed before the controller is disposed. The controller field
		// itself is not set to null.
		if (this.playDeckController != null)
		{
			if (this.playDeckController.Deck != null)
			{
				this.playDeckController.Deck.UnlockedSlotsCountChanged -= this.EncounterPlayDeck_UnlockedSlotCountsChanged;
			}
			this.playDeckController.Dispose();
		}
	}

	/// <summary>
	/// For an eliminated empire, the server wrecks every mothership at turn begin. The client-side
	/// pass handles the other entities.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_HandleElimination(string context, string name)
	{
		if (base.empire.HasBeenEliminated)
		{
			this.ServerWreckAllMotherships();
		}
		yield break;
	}

	private IEnumerator GameServerState_Turn_Begin_AutoUpgradeUnlockableShipDesigns(string context, string name)
	{
		this.ServerAutoUpgradeUnlockableShipDesigns();
		yield break;
	}

	/// <summary>
	/// The flag is set before the order is posted, so the upgrade order goes out at most once while
	/// the flag stays true.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_UpgradeStartingShips(string context, string name)
	{
		if (!this.startingShipsUpgraded)
		{
			this.startingShipsUpgraded = true;
			OrderUpgradeStartingShips order = new OrderUpgradeStartingShips(base.empire.Index);
			base.empire.PlayerControllers.Server.PostOrder(order);
		}
		yield break;
	}

	/// <summary>
	/// For an eliminated empire, the client destroys everything except motherships, then refreshes
	/// the empire so its properties match the smaller set of entities.
	/// </summary>
	private IEnumerator GameClientState_Turn_Begin_HandleElimination(string context, string name)
	{
		if (!base.empire.HasBeenEliminated)
		{
			yield break;
		}
		this.ClientDestroyAllEntitiesButMotherships();
		base.Empire.Refresh(false);
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_ManpowerUpgradeAutoUnlock(string context, string name)
	{
		this.CheckManpowerUpgradeAutoUnlock();
		// Yields once instead of ending at once, so the pass takes one extra step after the unlock
		// check.
		yield return null;
	}

	private IEnumerator GameClientState_Turn_Begin_RefreshManpowerRefill(string context, string name)
	{
		this.RefreshManpowerRefill();
		yield break;
	}

	/// <summary>
	/// Excess manpower is returned to the empire from fleets, then hangars, then colonized star
	/// systems. This needs departmentOfTheInterior, which OnInitialize assigns only if that agency
	/// exists.
	/// </summary>
	private IEnumerator GameClientState_Turn_Begin_TransferExcessManpower(string context, string name)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			this.TransferExcessManpowerToEmpire(fleet);
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.hangarsByGameEntityGUID)
		{
			Hangar value = hangarEntry.Value;
			this.TransferExcessManpowerToEmpire(value);
		}
		for (int j = 0; j < this.departmentOfTheInterior.ColonizedStarSystems.Count; j++)
		{
			ColonizedStarSystem colonizedStarSystem = this.departmentOfTheInterior.ColonizedStarSystems[j];
			this.TransferExcessManpowerToEmpire(colonizedStarSystem);
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_RefreshManpowerRefill(string context, string name)
	{
		this.RefreshManpowerRefill();
		yield break;
	}

	/// <summary>
	/// Each ship in fleets and hangars gains its own per-turn experience. Then a single empire
	/// refresh applies all the changes. The loops use Ships, not ShipsIncludingHero.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeShipExperience(string context, string name)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			for (int j = 0; j < fleet.ShipsCount; j++)
			{
				fleet.Ships[j].AddExperience(fleet.Ships[j].ExperiencePerTurn);
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.HangarsByGameEntityGUID)
		{
			Hangar value = hangarEntry.Value;
			for (int k = 0; k < value.ShipsCount; k++)
			{
				value.Ships[k].AddExperience(value.Ships[k].ExperiencePerTurn);
			}
		}
		base.Empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Besides fleet and hangar ships, the ship of each active hero known to the education agency
	/// is also auto-repaired.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_AutoRepairShips(string context, string name)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			for (int j = 0; j < fleet.ShipsCount; j++)
			{
				fleet.Ships[j].AutoRepair();
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.HangarsByGameEntityGUID)
		{
			Hangar value = hangarEntry.Value;
			for (int k = 0; k < value.ShipsCount; k++)
			{
				value.Ships[k].AutoRepair();
			}
		}
		DepartmentOfEducation departmentOfEducation = base.empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation != null)
		{
			for (int l = 0; l < departmentOfEducation.ActiveHeroes.Count; l++)
			{
				departmentOfEducation.ActiveHeroes[l].Ship.AutoRepair();
			}
		}
		yield break;
	}

	/// <summary>
	/// Clears every fleet's interception flag, so it covers only the turn that is ending.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ResetFleetInterceptionStatus(string context, string name)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			fleet.HasBeenIntercepted = false;
		}
		yield break;
	}

	/// <summary>
	/// Greedily merges pirate fleets that share a node. For each fleet with at least one free
	/// command point, later fleets at the same node are taken in list order while their command
	/// points still fit. For example, with a maximum of 10 and 6 used, 4 points are free.
	/// Candidates of 3, 2 and 1 points give: 3 fits and leaves 1, 2 is skipped, 1 fits and leaves
	/// 0.
	/// </summary>
	private IEnumerator GameServerState_Turn_End_MergeFleets(string context, string name)
	{
		Game.Assert(base.empire is PirateEmpire, "Only PirateEmpire should merge its fleets.");
		List<GameEntityGUID> alreadyMergingGuids = new List<GameEntityGUID>();
		List<GameEntityGUID> mergingGuids = new List<GameEntityGUID>();
		// The last fleet is skipped as a merge target, because no later fleet exists to be
		// compared with it.
		for (int i = 0; i < this.Fleets.Count - 1; i++)
		{
			Fleet fleet = this.Fleets[i];
			if (!alreadyMergingGuids.Contains(fleet.GUID))
			{
				NodePosition nodePosition = fleet.NodePosition;
				if (nodePosition.IsValid)
				{
					float freeCommandPoints = fleet.MaximumCommandPoints - fleet.CommandPoints;
					if (freeCommandPoints >= 1f)
					{
						mergingGuids.Clear();
						for (int j = i + 1; j < this.Fleets.Count; j++)
						{
							Fleet candidateFleet = this.Fleets[j];
							// A fleet already claimed by an earlier merge cannot join a second one
							// or act as a target.
							if (!alreadyMergingGuids.Contains(candidateFleet.GUID))
							{
								if (candidateFleet.NodePosition == nodePosition)
								{
									if (candidateFleet.CommandPoints <= freeCommandPoints)
									{
										freeCommandPoints -= candidateFleet.CommandPoints;
										mergingGuids.Add(candidateFleet.GUID);
									}
								}
							}
						}
						if (mergingGuids.Count > 0)
						{
							// The target fleet's GUID is added after the candidates, and is also
							// passed as the fleet that receives the merge.
							mergingGuids.Add(fleet.GUID);
							alreadyMergingGuids.AddRange(mergingGuids);
							Game.Log("Merged pirate fleets around {0}", new object[]
							{
								fleet.GetGameNode()
							});
							Order order = new OrderMergeFleets(base.empire.Index, mergingGuids.ToArray(), fleet.GUID);
							base.empire.PlayerControllers.Server.PostOrder(order);
						}
					}
				}
			}
		}
		yield break;
	}
}
