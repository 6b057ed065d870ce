/*
 * Each fleet or ship order has a preprocessor and a processor coroutine. The preprocessor checks
 * the order against the current game state, logs a warning and returns false to refuse it, and may
 * fill in or rewrite fields of the order. The processor looks the entities up again, logs an error
 * and stops on any miss, then applies the order and ends with yield break in a single step.
 * Preprocessors pass the manpower cost, the merge destination and the retrofit targets and costs
 * through the order itself, so a processor relies on its preprocessor having run first.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Looks the design up in the ship design repository service and removes it only when it is
	/// found; a missing design is logged and the order does nothing else.
	/// </summary>
	private IEnumerator DeleteShipDesignProcessor(OrderDeleteShipDesign order)
	{
		IShipDesignRepositoryService shipDesignRepository = Services.GetService<IShipDesignRepositoryService>();
		ShipDesign shipDesign;
		if (!shipDesignRepository.TryGetValue(order.ShipDesignGUID, out shipDesign))
		{
			Game.LogError("The ship design couldn't be fetched from the repository.");
		}
		else
		{
			this.RemoveShipDesign(shipDesign);
		}
		yield break;
	}

	/// <summary>
	/// Every listed ship must pass every check, or the whole order is refused at the first failure.
	/// Each ship needs a valid GUID and must be a known Ship that is neither a hero ship nor a
	/// mothership. It must be in a Fleet that CanDisbandFleet accepts, orbiting a star system
	/// colonized by this empire that has a hangar. An empty list is refused as well.
	/// </summary>
	private bool DisbandShipsPreprocessor(OrderDisbandShips order)
	{
		Game.AssertNotNull(order);
		if (order.ShipsGUID.Length == 0)
		{
			Game.LogWarning("[{0}] {1} preprocessor failed because there is no ships to disband.", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		for (int i = 0; i < order.ShipsGUID.Length; i++)
		{
			if (!order.ShipsGUID[i].IsValid)
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: Ship GUID is not valid.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
			IGameEntity gameEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out gameEntity))
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipsGUID[i]
				});
				return false;
			}
			Ship ship = gameEntity as Ship;
			if (ship == null)
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not a Ship.", new object[]
				{
					base.Empire,
					order.GetType(),
					ship
				});
				return false;
			}
			if (ship is HeroShip || ship is Mothership)
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: Moving {2} into a hangar is illegal.", new object[]
				{
					base.Empire,
					order.GetType(),
					ship
				});
				return false;
			}
			Fleet fleet = ship.Garrison as Fleet;
			if (fleet == null)
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not in a fleet.", new object[]
				{
					base.Empire,
					order.GetType(),
					ship
				});
				return false;
			}
			FailureInfo failure;
			if (!this.CanDisbandFleet(fleet, out failure))
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: {2}", new object[]
				{
					base.Empire,
					order.GetType(),
					failure
				});
				return false;
			}
			GameNode orbit = fleet.Position.GetOrbit();
			ColonizedStarSystem colonizedStarSystem;
			// The returned bool is not used; the null out value is what refuses a fleet outside
			// this empire's colonized systems.
			this.colonizedStarSystemRepositoryService.Target.TryGetValue(this.empire, orbit.NodePosition, out colonizedStarSystem);
			if (colonizedStarSystem == null)
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not orbiting a colonized star system.", new object[]
				{
					base.Empire,
					order.GetType(),
					fleet
				});
				return false;
			}
			Garrison hangar = this.GetHangar(colonizedStarSystem);
			if (hangar == null)
			{
				Game.LogWarning("[{0}] {1} preprocessor failed: {2} has no hangar.", new object[]
				{
					base.Empire,
					order.GetType(),
					colonizedStarSystem
				});
				return false;
			}
		}
		return true;
	}

	private IEnumerator DisbandShipsProcessor(OrderDisbandShips order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		// Keyed by ship, so a ship listed twice makes Add throw; each ship maps to the hangar of
		// the system its fleet orbits.
		Dictionary<Ship, Hangar> toBeDisbanded = new Dictionary<Ship, Hangar>();
		// Counts how many listed ships each source fleet gives up, so that the move loop can tell
		// which ship is the last one of each fleet. With three ships of fleet A listed, A counts
		// 3, then 2, 1 and 0 as they leave, and only the third ship passes false as RemoveShip's
		// last argument.
		Dictionary<GameEntityGUID, int> fleetGUIDCountdown = new Dictionary<GameEntityGUID, int>();
		// All checks run in this first loop, which only collects, and any failure stops the
		// coroutine here, so either every listed ship moves or none does.
		for (int index = 0; index < order.ShipsGUID.Length; index++)
		{
			if (!order.ShipsGUID[index].IsValid)
			{
				Game.LogError("[{0}] {1} processor failed: Ship GUID is not valid.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				yield break;
			}
			Ship ship;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[index], out ship))
			{
				Game.LogError("[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipsGUID[index]
				});
				yield break;
			}
			if (ship is HeroShip || ship is Mothership)
			{
				Game.LogError("[{0}] {1} processor failed: Moving {2} into a hangar is illegal.", new object[]
				{
					base.Empire,
					order.GetType(),
					ship
				});
				yield break;
			}
			Fleet fleet = ship.Garrison as Fleet;
			if (fleet == null)
			{
				Game.LogError("[{0}] {1} processor failed: {2} is not in a fleet.", new object[]
				{
					base.Empire,
					order.GetType(),
					ship
				});
				yield break;
			}
			FailureInfo failure;
			if (!this.CanDisbandFleet(fleet, out failure))
			{
				Game.LogError("[{0}] {1} processor failed: {2}", new object[]
				{
					base.Empire,
					order.GetType(),
					failure
				});
				yield break;
			}
			GameNode fleetOrbit = fleet.Position.GetOrbit();
			ColonizedStarSystem colonizedStarSystem;
			this.colonizedStarSystemRepositoryService.Target.TryGetValue(this.empire, fleetOrbit.NodePosition, out colonizedStarSystem);
			if (colonizedStarSystem == null)
			{
				Game.LogError("[{0}] {1} processor failed: {2} is not orbiting a colonized star system.", new object[]
				{
					base.Empire,
					order.GetType(),
					fleet
				});
				yield break;
			}
			Hangar hangar = this.GetHangar(colonizedStarSystem);
			if (hangar == null)
			{
				Game.LogError("[{0}] {1} processor failed: {2} has no hangar.", new object[]
				{
					base.Empire,
					order.GetType(),
					colonizedStarSystem
				});
				yield break;
			}
			toBeDisbanded.Add(ship, hangar);
			if (!fleetGUIDCountdown.ContainsKey(ship.Garrison.GUID))
			{
				fleetGUIDCountdown.Add(ship.Garrison.GUID, 0);
			}
			fleetGUIDCountdown[ship.Garrison.GUID]++;
		}
		// Ships still to move. It reaches 0 on the last ship overall, which alone passes false to
		// AddShip; with three ships the arguments are true, true, false.
		int count = toBeDisbanded.Count;
		foreach (KeyValuePair<Ship, Hangar> entry in toBeDisbanded)
		{
			Ship disbandedShip = entry.Key;
			// The garrison is read before RemoveShip, so it still names the source fleet.
			Fleet sourceFleet = disbandedShip.Garrison as Fleet;
			Hangar targetHangar = entry.Value;
			count--;
			fleetGUIDCountdown[sourceFleet.GUID]--;
			bool destroyEmptyFleet = fleetGUIDCountdown[sourceFleet.GUID] == 0;
			sourceFleet.RemoveShip(disbandedShip, true, !destroyEmptyFleet);
			bool autoMerge = count == 0;
			targetHangar.AddShip(disbandedShip, !autoMerge);
			// The event service is optional; without it the ship moves without a notification.
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventShipDisbanded(disbandedShip.Empire, disbandedShip, targetHangar, sourceFleet));
			}
			// A fleet that loses its last ship here is passed to OnFleetEmptied right after that
			// ship moves.
			if (sourceFleet.IsEmpty)
			{
				this.OnFleetEmptied(sourceFleet);
			}
		}
		yield break;
	}

	/// <summary>
	/// Each operation must be valid for this empire and has its cost computed. The costs are then
	/// aggregated into order.Cost, which the processor pays, and each aggregated cost must be
	/// affordable. A single invalid operation refuses the order without a log here.
	/// </summary>
	private bool ManageManpowerPreprocessor(OrderManageManpower order)
	{
		Game.AssertNotNull(order);
		for (int i = 0; i < order.Operations.Length; i++)
		{
			ManpowerOperation manpowerOperation = order.Operations[i];
			if (!manpowerOperation.CheckValidity(this.empire))
			{
				return false;
			}
			manpowerOperation.ComputeCost(this.empire, true);
		}
		order.Cost = ManpowerOperation.AggregateCosts(order.Operations);
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int j = 0; j < order.Cost.Length; j++)
		{
			ConstructionResourceStock constructionResourceStock = order.Cost[j];
			// The stock is negated because the transfer withdraws it; the value passed by ref is
			// not read afterwards.
			float pValue = -constructionResourceStock.Stock;
			if (!departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire.SimulationObject, constructionResourceStock.PropertyName, ref pValue))
			{
				Game.LogWarning("[{0}] {1} aborted: Cannot afford cost", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
		}
		return true;
	}

	private IEnumerator ManageManpowerProcessor(OrderManageManpower order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		// order.Cost is only filled by the preprocessor; when it is null nothing is paid and the
		// operations still apply.
		if (order.Cost != null)
		{
			for (int i = 0; i < order.Cost.Length; i++)
			{
				ConstructionResourceStock constructionResourceStock = order.Cost[i];
				// A transfer that fails is logged, and the loop goes on with the next cost and
				// then applies every operation regardless.
				if (!departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, constructionResourceStock.PropertyName, -constructionResourceStock.Stock))
				{
					Game.LogError("Cannot afford ManageManpower order ({0} {1})", new object[]
					{
						constructionResourceStock.Stock,
						constructionResourceStock.PropertyName
					});
				}
			}
		}
		for (int i = 0; i < order.Operations.Length; i++)
		{
			ManpowerOperation manpowerOperation = order.Operations[i];
			manpowerOperation.ApplyEffect(this.empire);
		}
		yield break;
	}

	private bool MergeFleetsPreprocessor(OrderMergeFleets order)
	{
		// At least two fleets are needed, and the destination counts among them.
		if (order.FleetsGUID.Length < 2)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: there is less than 2 fleets to merge.", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		List<Fleet> fleetsToMerge = new List<Fleet>();
		Fleet fleet = null;
		float totalCommandPoints = 0f;
		// heroLevel -1 and heroCooldown 100 stand until the first fleet with a hero becomes the
		// candidate. After that, a fleet with a hero replaces the candidate when that hero has a
		// higher level, or the same level and a higher assignment cooldown.
		int heroLevel = -1;
		int heroCooldown = 100;
		for (int i = 0; i < order.FleetsGUID.Length; i++)
		{
			IGameEntity gameEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.FleetsGUID[i], out gameEntity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.FleetsGUID[i]
				});
				return false;
			}
			Fleet currentFleet = gameEntity as Fleet;
			if (currentFleet == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Fleet.", new object[]
				{
					base.Empire,
					order.GetType(),
					currentFleet
				});
				return false;
			}
			if (!currentFleet.CanBeModified)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, or readonly).", new object[]
				{
					base.Empire,
					order.GetType(),
					currentFleet
				});
				return false;
			}
			if (currentFleet.IsDisbandOnly)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot transfer ships (can only be disbanded)", new object[]
				{
					base.Empire,
					order.GetType(),
					currentFleet
				});
				return false;
			}
			fleetsToMerge.Add(currentFleet);
			totalCommandPoints += currentFleet.CommandPoints;
			// With no destination given, the first fleet attached to a system is taken and its
			// GUID is written into the order at once, so later fleets only reach the branch below
			// and none replaces it. Otherwise the candidate is chosen by hero. For fleet A without
			// a hero, fleet B with a level 3 hero and cooldown 2, and fleet C with a level 3 hero
			// and cooldown 5, A is taken first, B replaces it on level, and C replaces B on
			// cooldown.
			if (order.DestinationFleetGUID == GameEntityGUID.Zero)
			{
				if (currentFleet.IsAttachedToSystem)
				{
					fleet = currentFleet;
					order.DestinationFleetGUID = currentFleet.GUID;
				}
				if (fleet == null)
				{
					fleet = currentFleet;
					if (currentFleet.AssignedHero != null)
					{
						heroCooldown = currentFleet.AssignedHero.GetAssignmentCooldown();
						heroLevel = currentFleet.AssignedHero.Level;
					}
				}
				else if (currentFleet.AssignedHero != null)
				{
					if (heroLevel < currentFleet.AssignedHero.Level)
					{
						fleet = currentFleet;
						heroCooldown = currentFleet.AssignedHero.GetAssignmentCooldown();
						heroLevel = currentFleet.AssignedHero.Level;
					}
					else if (heroLevel == currentFleet.AssignedHero.Level && heroCooldown < currentFleet.AssignedHero.GetAssignmentCooldown())
					{
						fleet = currentFleet;
						heroCooldown = currentFleet.AssignedHero.GetAssignmentCooldown();
						heroLevel = currentFleet.AssignedHero.Level;
					}
				}
			}
			else if (currentFleet.GUID == order.DestinationFleetGUID)
			{
				fleet = currentFleet;
			}
		}
		if (order.DestinationFleetGUID == GameEntityGUID.Zero)
		{
			// Reached only when no fleet was attached to a system; the candidate chosen by hero
			// becomes the destination that the processor will look for.
			order.DestinationFleetGUID = ((fleet != null) ? fleet.GUID : fleetsToMerge[0].GUID);
		}
		// The command points of all listed fleets, the destination included, must fit the
		// destination's maximum; fleets of 3 and 4 points are refused by a destination whose
		// maximum is 6.
		if (totalCommandPoints > fleet.MaximumCommandPoints)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MaximumCommandPoints (has {2}, needs {3})", new object[]
			{
				base.Empire,
				order.GetType(),
				fleet.MaximumCommandPoints,
				totalCommandPoints
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Needs DestinationFleetGUID to name one of the listed fleets, as set by the order or its
	/// preprocessor; otherwise it logs and stops before any ship moves.
	/// </summary>
	private IEnumerator MergeFleetsProcessor(OrderMergeFleets order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		List<Fleet> fleetsToMerge = new List<Fleet>();
		Fleet destinationFleet = null;
		for (int index = 0; index < order.FleetsGUID.Length; index++)
		{
			if (!order.FleetsGUID[index].IsValid)
			{
				Diagnostics.LogError(Order.LogFlags, "Processor failed because the fleet GUID is not valid.");
				yield break;
			}
			IGameEntity gameEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.FleetsGUID[index], out gameEntity))
			{
				Diagnostics.LogError(Order.LogFlags, "Processor failed because fleet entity could not be found in the repository.");
				yield break;
			}
			Fleet fleet = gameEntity as Fleet;
			if (fleet == null)
			{
				Diagnostics.LogError(Order.LogFlags, "Processor failed because fleet entity is not of type Fleet.");
				yield break;
			}
			fleetsToMerge.Add(fleet);
			if (fleet.GUID == order.DestinationFleetGUID)
			{
				destinationFleet = fleet;
			}
		}
		if (destinationFleet == null)
		{
			Diagnostics.LogError(Order.LogFlags, "Processor failed because the destination fleet cannot be found.");
			yield break;
		}
		// Ships are walked from the last index down, so removing ship i never shifts a ship that
		// has not yet moved.
		for (int index = fleetsToMerge.Count - 1; index >= 0; index--)
		{
			Fleet sourceFleet = fleetsToMerge[index];
			if (sourceFleet != destinationFleet)
			{
				for (int i = sourceFleet.Ships.Count - 1; i >= 0; i--)
				{
					Ship ship = sourceFleet.Ships[i];
					// Only the source's ship at index 0, the last one to leave, passes false as
					// RemoveShip's last argument. AddShip gets false for that ship and for every
					// ship of the first listed fleet. For a source at list index 2 with ships 0 to
					// 2, AddShip gets true, true, false.
					bool destroyEmptyFleet = i == 0;
					sourceFleet.RemoveShip(ship, true, !destroyEmptyFleet);
					bool autoMerge = i == 0 || index == 0;
					destinationFleet.AddShip(ship, !autoMerge);
				}
				if (sourceFleet.IsEmpty)
				{
					this.OnFleetEmptied(sourceFleet);
				}
			}
		}
		// The destination is refreshed once, after every ship has arrived.
		destinationFleet.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Checks that the GUID is valid and names a Fleet in the game entity repository service, which
	/// is fetched from Services here rather than from the cached field.
	/// </summary>
	private bool RenameFleetPreprocessor(OrderRenameFleet order)
	{
		if (!order.FleetGUID.IsValid)
		{
			Game.LogError("The fleet GUID is not valid");
			return false;
		}
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!gameEntityRepository.TryGetValue(order.FleetGUID, out gameEntity))
		{
			Game.LogError("The fleet couldn't be fetched from the entity repository.");
			return false;
		}
		Fleet fleet = gameEntity as Fleet;
		if (fleet == null)
		{
			Game.LogError("The fleet game entity is not a Fleet.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Looks the fleet up again and renames it only when it is still a Fleet; a miss is logged as a
	/// warning and the order then does nothing.
	/// </summary>
	private IEnumerator RenameFleetProcessor(OrderRenameFleet order)
	{
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!gameEntityRepository.TryGetValue(order.FleetGUID, out gameEntity))
		{
			Game.LogWarning("The fleet couldn't be fetched from the entity repository.");
		}
		else
		{
			Fleet fleet = gameEntity as Fleet;
			if (fleet == null)
			{
				Game.LogWarning("The fleet game entity is not a Fleet.");
			}
			else
			{
				fleet.UserName = order.FleetName;
			}
		}
		yield break;
	}

	/// <summary>
	/// The same three checks as for a fleet rename, applied to a Ship.
	/// </summary>
	private bool RenameShipPreprocessor(OrderRenameShip order)
	{
		if (!order.ShipGUID.IsValid)
		{
			Game.LogError("The fleet GUID is not valid");
			return false;
		}
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!gameEntityRepository.TryGetValue(order.ShipGUID, out gameEntity))
		{
			Game.LogError("The fleet couldn't be fetched from the entity repository.");
			return false;
		}
		Ship ship = gameEntity as Ship;
		if (ship == null)
		{
			Game.LogError("The fleet game entity is not a Fleet.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sets the ship's UserName only when the GUID still names a Ship; otherwise a warning is
	/// logged.
	/// </summary>
	private IEnumerator RenameShipProcessor(OrderRenameShip order)
	{
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!gameEntityRepository.TryGetValue(order.ShipGUID, out gameEntity))
		{
			Game.LogWarning("The fleet couldn't be fetched from the entity repository.");
		}
		else
		{
			Ship ship = gameEntity as Ship;
			if (ship == null)
			{
				Game.LogWarning("The fleet game entity is not a Fleet.");
			}
			else
			{
				ship.UserName = order.ShipName;
			}
		}
		yield break;
	}

	/// <summary>
	/// Every listed ship must exist and be a Ship, and CanRepairShips then decides for the whole
	/// group, reporting the cost and the failures. An empty list is refused first.
	/// </summary>
	private bool RepairShipsPreprocessor(OrderRepairShips order)
	{
		Game.AssertNotNull(order);
		if (order.ShipsGUID.Length == 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No ship to repair", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		List<Ship> shipsToRepair = new List<Ship>();
		for (int i = 0; i < order.ShipsGUID.Length; i++)
		{
			IGameEntity gameEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out gameEntity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipsGUID[i]
				});
				return false;
			}
			Ship ship = gameEntity as Ship;
			if (ship == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship", new object[]
				{
					base.Empire,
					order.GetType(),
					gameEntity
				});
				return false;
			}
			shipsToRepair.Add(ship);
		}
		List<FailureInfo> failures = new List<FailureInfo>();
		float repairCost;
		if (!DepartmentOfDefense.CanRepairShips(this.empire, shipsToRepair, out repairCost, failures))
		{
			// Only the first recorded failure is logged.
			string reason = (failures != null) ? failures[0].ToString() : "(no failures)";
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", new object[]
			{
				base.Empire,
				order.GetType(),
				reason
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The ships and the cost are found again here rather than carried in the order, so the cost
	/// paid is the one at processing time.
	/// </summary>
	private IEnumerator RepairShipsProcessor(OrderRepairShips order)
	{
		Game.AssertNotNull(order);
		order.Log();
		List<Ship> shipsToRepair = new List<Ship>();
		for (int i = 0; i < order.ShipsGUID.Length; i++)
		{
			IGameEntity gameEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out gameEntity))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipsGUID[i]
				});
				yield break;
			}
			Ship ship = gameEntity as Ship;
			if (ship == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Ship", new object[]
				{
					base.Empire,
					order.GetType(),
					gameEntity
				});
				yield break;
			}
			shipsToRepair.Add(ship);
		}
		List<FailureInfo> failures = new List<FailureInfo>();
		float repairCost;
		if (!DepartmentOfDefense.CanRepairShips(this.empire, shipsToRepair, out repairCost, failures))
		{
			string reason = (failures != null) ? failures[0].ToString() : "(no failures)";
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2}", new object[]
			{
				base.Empire,
				order.GetType(),
				reason
			});
			yield break;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		// The repair is paid in EmpireMoney as one withdrawal; if it cannot be made, a warning is
		// logged and no ship is repaired.
		if (!departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, -repairCost))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[]
			{
				base.Empire,
				order.GetType(),
				repairCost,
				DepartmentOfTheTreasury.Resources.EmpireMoney
			});
		}
		else
		{
			for (int j = 0; j < shipsToRepair.Count; j++)
			{
				// Every ship of the group gets health 1f once the payment has gone through.
				shipsToRepair[j].SetHealth(1f);
			}
		}
		yield break;
	}

	/// <summary>
	/// Refuses a fleet that is unknown or in an encounter, a design list longer than the fleet, and
	/// any design name not found among AvailableShipDesigns. A fleet with more ships than designs
	/// passes, because the processor removes the extra ships.
	/// </summary>
	private bool RetrofitMinorFleetPreprocessor(OrderRetrofitMinorFleet order)
	{
		Game.AssertNotNull(order);
		Fleet fleet;
		if (!this.gameEntityRepositoryService.Target.TryGetValue<Fleet>(order.FleetGUID, out fleet))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.Empire,
				order.GetType(),
				order.FleetGUID
			});
			return false;
		}
		if (fleet.IsInEncounter)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is in encounter", new object[]
			{
				base.Empire,
				order.GetType(),
				fleet.LocalizedName
			});
			return false;
		}
		if (fleet.ShipsCount < order.ShipDesigns.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid ShipDesign count", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		for (int i = 0; i < order.ShipDesigns.Length; i++)
		{
			ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, order.ShipDesigns[i]);
			if (shipDesignByDefinitionName == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ShipDesign {2} for {3}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipDesigns[i],
					base.Empire
				});
				return false;
			}
		}
		return true;
	}

	private IEnumerator RetrofitMinorFleetProcessor(OrderRetrofitMinorFleet order)
	{
		Game.AssertNotNull(order);
		order.Log();
		Fleet fleet;
		if (!this.gameEntityRepositoryService.Target.TryGetValue<Fleet>(order.FleetGUID, out fleet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				base.Empire,
				order.GetType(),
				order.FleetGUID
			});
			yield break;
		}
		// Design i is bound to ship i. If a name no longer resolves, the ships before it keep
		// their new designs and nothing is removed.
		for (int i = 0; i < order.ShipDesigns.Length; i++)
		{
			ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, order.ShipDesigns[i]);
			if (shipDesignByDefinitionName == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ShipDesign {2} for {3}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipDesigns[i],
					base.Empire
				});
				yield break;
			}
			Ship ship = fleet.Ships[i];
			ship.BindShipDesign(shipDesignByDefinitionName);
		}
		// Extra ships are destroyed through the defense agency of the fleet's own empire.
		DepartmentOfDefense fleetOwnerDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(fleetOwnerDefense);
		// Ships past the design list go from the last one down, so each removal leaves lower
		// indices in place, and only the final one passes false as the last argument. With 5 ships
		// and 3 designs, ship 4 passes true and ship 3 passes false.
		for (int i = fleet.ShipsCount - 1; i >= order.ShipDesigns.Length; i--)
		{
			bool isLastRemoved = i == order.ShipDesigns.Length;
			fleetOwnerDefense.DestroyShip(fleet.Ships[i], true, true, true, -1, !isLastRemoved);
		}
		// The order's state is stored on the fleet before the single Refresh.
		fleet.EmpireStateAtCreation = order.State;
		fleet.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Rewrites the order. Each ship whose model has a newer design revision is pointed at that
	/// design's GUID and its retrofit costs are combined into one list, while ships already at the
	/// latest revision are dropped. With ship A at revision 2 and ship B at revision 3 of a model
	/// whose latest revision is 3, B is removed and A is retargeted.
	/// </summary>
	private bool RetrofitShipsPreprocessor(OrderRetrofitShips order)
	{
		Game.AssertNotNull(order);
		if (order.ShipsToRetrofit.Count == 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No ships to retrofit", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		List<RetrofitCost> combinedRetrofitCosts = new List<RetrofitCost>();
		for (int i = 0; i < order.ShipsToRetrofit.Count; i++)
		{
			OrderRetrofitShips.ShipRetrofitData shipRetrofitData = order.ShipsToRetrofit[i];
			if (!shipRetrofitData.ShipGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There is an invalid GUID", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
			Ship fromShip;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsToRetrofit[i].ShipGUID, out fromShip))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipsToRetrofit[i].ShipGUID
				});
				return false;
			}
			ShipDesign latestShipDesignOfModel = this.GetLatestShipDesignOfModel(fromShip.ShipDesign.Model);
			if (latestShipDesignOfModel == null || latestShipDesignOfModel.Revision <= fromShip.ShipDesign.Revision)
			{
				// After RemoveAt the next entry slides into index i, so i is stepped back to visit
				// it.
				order.ShipsToRetrofit.RemoveAt(i);
				i--;
			}
			else
			{
				order.ShipsToRetrofit[i] = new OrderRetrofitShips.ShipRetrofitData(order.ShipsToRetrofit[i].ShipGUID, latestShipDesignOfModel.GUID);
				List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(this.empire, fromShip, latestShipDesignOfModel);
				RetrofitCost.Combine(ref combinedRetrofitCosts, retrofitCosts);
			}
		}
		// Also refused when every listed ship was already up to date.
		if (order.ShipsToRetrofit.Count == 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No ships to retrofit", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		// Affordability is only checked when the empire has a treasury agency. Each combined cost
		// is negated as a withdrawal, and the by-ref value is not read afterwards.
		if (departmentOfTheTreasury != null)
		{
			for (int j = 0; j < combinedRetrofitCosts.Count; j++)
			{
				RetrofitCost retrofitCost = combinedRetrofitCosts[j];
				float distantReserveContribution = -retrofitCost.Value;
				if (!departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire.SimulationObject, retrofitCost.ResourceName, ref distantReserveContribution))
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford costs", new object[]
					{
						base.Empire,
						order.GetType()
					});
					return false;
				}
			}
		}
		// The combined costs are stored on the order only when every cost has passed.
		order.RetrofitCosts = combinedRetrofitCosts;
		return true;
	}
}
