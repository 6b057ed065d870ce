/*
 * Checks, prices and carries out ship repair and retrofit requests, narrows the fleets that defend
 * in a battle, manages one hangar per owning entity, and creates and destroys ships, hero ships,
 * motherships, fleets and probes. The static Can* checks prune lists the caller passes in, ask the
 * empire's DepartmentOfTheTreasury whether it can pay, and report each reason through FailureInfo
 * entries. The instance methods share hangarsByGameEntityGUID, the probes list and the entity
 * repository service, and they register new entities only while that service is alive.
 * CreateShipInGarrison builds on CreateShip, which picks an empty mothership or plain ship and
 * then binds the design. CreateFleetDescriptions splits ships into groups that
 * CreateFleetsFromDescriptions later turns into real fleets.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Changes the caller's list in place: ships that fail CanRepairShip are removed, so after a
	/// true return the list holds only the ships being repaired. When the empire cannot afford the
	/// repair, cost still holds the computed price.
	/// </summary>
	public static bool CanRepairShips(Empire empire, List<Ship> ships, out float cost, List<FailureInfo> failureInfos = null)
	{
		if (ships == null || ships.Count == 0 || empire == null)
		{
			FailureInfo.Add(FailureFlags.NoShipsSelected, failureInfos);
			cost = 0f;
			return false;
		}
		// Walks backward so that RemoveAt does not shift a ship that has not been checked yet into
		// the current index.
		for (int i = ships.Count - 1; i >= 0; i--)
		{
			if (!DepartmentOfDefense.CanRepairShip(ships[i], failureInfos))
			{
				ships.RemoveAt(i);
			}
		}
		if (ships.Count == 0)
		{
			FailureInfo.Add(FailureFlags.AllShipsAreHealthy, failureInfos);
			cost = 0f;
			return false;
		}
		cost = DepartmentOfTheTreasury.GetRepairCost(empire, ships);
		// The treasury check takes a signed amount, so the cost is negated to ask about a
		// withdrawal of that size from EmpireMoney.
		float signedCost = -cost;
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		if (!departmentOfTheTreasury.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, ref signedCost))
		{
			if (failureInfos != null)
			{
				FailureInfo.Add(FailureFlags.CannotAffordRepair, cost, failureInfos);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Runs its checks in order and reports only the first failure. A destroyed fleet fails without
	/// a FailureInfo, and a garrison that is not a Fleet passes once the encounter check is done.
	/// </summary>
	public static bool IsShipAvailableForRepair(Ship ship, List<FailureInfo> failureInfos)
	{
		if (ship.Garrison == null)
		{
			FailureInfo.Add(FailureFlags.FleetIsEmpty, failureInfos);
			return false;
		}
		if (ship.Garrison.IsInEncounter)
		{
			FailureInfo.Add(FailureFlags.EncounterInProgress, failureInfos);
			return false;
		}
		Fleet fleet = ship.Garrison as Fleet;
		if (fleet != null)
		{
			if (fleet.Destroyed)
			{
				return false;
			}
			if (!fleet.Position.IsInOrbit)
			{
				FailureInfo.Add(FailureFlags.ShipsArentDocked, failureInfos);
				return false;
			}
			// Outside owner or friendly influence, repair is still allowed when the fleet's own
			// empire finds a star system at the fleet's next valid node position.
			if (fleet.InfluenceState != Fleet.InfluenceStates.Owner && fleet.InfluenceState != Fleet.InfluenceStates.Friendly)
			{
				DepartmentOfTheInterior fleetDepartmentOfTheInterior = fleet.Empire.GetAgency<DepartmentOfTheInterior>();
				if (fleetDepartmentOfTheInterior == null || fleetDepartmentOfTheInterior.GetStarSystem(fleet.Position.NextValidNodePosition, false) == null)
				{
					FailureInfo.Add(FailureFlags.FleetNotInFriendlyOrbit, failureInfos);
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// A single hero ship in the selection rejects the whole request. After that, ships are
	/// narrowed by GetRetrofittableShips, mercenaries are dropped without a reason, and ships in
	/// privateering fleets are dropped with one. Every cost resource must be affordable and every
	/// remaining ship must pass IsShipAvailableForRepair. If the treasury agency is missing, costs
	/// is null and affordability is not checked.
	/// </summary>
	public static bool CanRetrofitShips(Empire empire, List<Ship> initialShips, out List<RetrofitCost> costs, List<FailureInfo> failureInfos = null)
	{
		if (initialShips == null || initialShips.Count == 0)
		{
			FailureInfo.Add(FailureFlags.NoShipsSelected, failureInfos);
			costs = null;
			return false;
		}
		Ship ship = initialShips.Find((Ship item) => item is HeroShip);
		if (ship != null)
		{
			FailureInfo.Add(FailureFlags.CannotRetrofitHeroShip, failureInfos);
			costs = null;
			return false;
		}
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		List<Ship> retrofittableShips = departmentOfDefense.GetRetrofittableShips(initialShips);
		if (retrofittableShips.Count == 0)
		{
			FailureInfo.Add(FailureFlags.AllShipsUpToDate, failureInfos);
			costs = null;
			return false;
		}
		// Walks backward for safe removal. Each privateer ship adds its own FleetIsPrivateers
		// entry, so three such ships add three entries.
		for (int i = retrofittableShips.Count - 1; i >= 0; i--)
		{
			Ship retrofittableShip = retrofittableShips[i];
			if (retrofittableShip.IsMercenary)
			{
				retrofittableShips.RemoveAt(i);
			}
			else
			{
				Fleet fleet = retrofittableShip.Garrison as Fleet;
				if (fleet != null && fleet.IsPrivateering)
				{
					FailureInfo.Add(FailureFlags.FleetIsPrivateers, failureInfos);
					retrofittableShips.RemoveAt(i);
				}
			}
		}
		if (retrofittableShips.Count == 0)
		{
			FailureInfo.Add(FailureFlags.CannotRetrofitShip, failureInfos);
			costs = null;
			return false;
		}
		DepartmentOfTheTreasury treasuryAgency = empire.GetAgency<DepartmentOfTheTreasury>();
		if (treasuryAgency != null)
		{
			costs = DepartmentOfTheTreasury.GetRetrofitCosts(empire, retrofittableShips);
			// Each RetrofitCost names its own resource, so a retrofit priced in two resources
			// needs both transfers to be possible. The first unaffordable one stops the check, and
			// the flag carries the whole cost list.
			for (int j = 0; j < costs.Count; j++)
			{
				RetrofitCost retrofitCost = costs[j];
				float signedCost = -retrofitCost.Value;
				if (!treasuryAgency.IsTransferOfResourcePossible(empire.SimulationObject, retrofitCost.ResourceName, ref signedCost))
				{
					FailureInfo.Add(FailureFlags.CannotAffordRetrofit, costs.ToArray(), empire, failureInfos);
					return false;
				}
			}
		}
		else
		{
			costs = null;
		}
		// Availability is checked last, so a selection that is not docked fails even though costs
		// has already been filled in.
		for (int k = 0; k < retrofittableShips.Count; k++)
		{
			if (!DepartmentOfDefense.IsShipAvailableForRepair(retrofittableShips[k], failureInfos))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks one ship against a given design in this order: mercenary, privateering fleet, same
	/// design, locked garrison, affordability, then availability through IsShipAvailableForRepair.
	/// costs stays null unless the treasury step is reached.
	/// </summary>
	public static bool CanRetrofitShip(Empire empire, Ship ship, ShipDesign shipDesign, out List<RetrofitCost> costs, List<FailureInfo> failureInfos = null)
	{
		Game.AssertNotNull(empire);
		Game.AssertNotNull(ship);
		Game.AssertNotNull(shipDesign);
		costs = null;
		if (ship.IsMercenary)
		{
			FailureInfo.Add(FailureFlags.CannotRetrofitShip, failureInfos);
			return false;
		}
		Fleet fleet = ship.Garrison as Fleet;
		if (fleet != null && fleet.IsPrivateering)
		{
			FailureInfo.Add(FailureFlags.FleetIsPrivateers, failureInfos);
			return false;
		}
		if (ship.ShipDesign == shipDesign)
		{
			FailureInfo.Add(FailureFlags.AllShipsUpToDate, failureInfos);
			return false;
		}
		if (ship.Garrison.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null)
		{
			costs = DepartmentOfTheTreasury.GetRetrofitCosts(empire, ship, shipDesign);
			for (int i = 0; i < costs.Count; i++)
			{
				RetrofitCost retrofitCost = costs[i];
				float signedCost = -retrofitCost.Value;
				if (!departmentOfTheTreasury.IsTransferOfResourcePossible(empire.SimulationObject, retrofitCost.ResourceName, ref signedCost))
				{
					if (failureInfos != null)
					{
						FailureInfo.Add(FailureFlags.CannotAffordRetrofit, costs.ToArray(), empire, failureInfos);
					}
					return false;
				}
			}
		}
		else
		{
			costs = null;
		}
		return DepartmentOfDefense.IsShipAvailableForRepair(ship, failureInfos);
	}

	/// <summary>
	/// A null or invalid design leaves the ship unchanged.
	/// </summary>
	public static void ApplyShipDesignToShip(Ship ship, ShipDesign shipDesign)
	{
		if (shipDesign == null || !shipDesign.IsValid)
		{
			return;
		}
		ship.BindShipDesign(shipDesign);
	}

	/// <summary>
	/// Narrows the candidate list in place to the fleets that take part. A main fleet whose
	/// displayed empire is not major fights alone. Otherwise the list goes through the automation
	/// filter, then the privateer filter, then a sort, and then a command-point cap. Example: main
	/// fleet 4 and sorted others 3, 2, 5 with a maximum of 10 gives 4+3=7 (kept), 7+2=9 (kept) and
	/// 9+5=14 (removed).
	/// </summary>
	public static void FilterDefenderFleets(Fleet mainFleet, List<Fleet> fleets, float commandPointsMax)
	{
		if (fleets.Count <= 0 && mainFleet == null)
		{
			return;
		}
		if (mainFleet != null && !(mainFleet.DisplayedEmpire is MajorEmpire))
		{
			fleets.Clear();
			fleets.Add(mainFleet);
			return;
		}
		DepartmentOfDefense.FilterAutomatedFleets(mainFleet, fleets);
		if (fleets.Count == 1)
		{
			return;
		}
		DepartmentOfDefense.FilterPrivateers(mainFleet, fleets);
		if (fleets.Count == 1)
		{
			return;
		}
		// The order comes from CompareForAutoMergeInBattleTo, so fleets earlier in this order win
		// the command-point budget.
		fleets.Sort((Fleet left, Fleet right) => left.CompareForAutoMergeInBattleTo(right));
		// An index of 0 needs no move. An index of -1 means the main fleet is not in the list, and
		// nothing is inserted.
		int mainFleetIndex = fleets.IndexOf(mainFleet);
		if (mainFleetIndex > 0)
		{
			fleets.RemoveAt(mainFleetIndex);
			fleets.Insert(0, mainFleet);
		}
		// The budget starts from the main fleet, or from the first fleet when there is none. The
		// loop begins at index 1, so the first entry is never dropped by the cap.
		float totalCommandPoints = (mainFleet != null) ? mainFleet.CommandPoints : ((fleets.Count > 0) ? fleets[0].CommandPoints : 0f);
		for (int i = 1; i < fleets.Count; i++)
		{
			Fleet fleet = fleets[i];
			float newTotal = fleet.CommandPoints + totalCommandPoints;
			// The comparison is strict, so a fleet that brings the total exactly to
			// commandPointsMax is removed.
			if (newTotal < commandPointsMax)
			{
				totalCommandPoints = newTotal;
			}
			else
			{
				fleets.RemoveAt(i);
				// Steps back so the fleet that shifted into index i is examined on the next pass.
				i--;
			}
		}
	}

	/// <summary>
	/// Keeps only fleets whose IsAutomated matches the reference. With a main fleet, that fleet
	/// sets the reference. Without one, manual fleets win if any exist. Example: [automated,
	/// manual, automated] with no main fleet leaves only the manual fleet.
	/// </summary>
	public static void FilterAutomatedFleets(Fleet mainFleet, List<Fleet> fleets)
	{
		bool keepAutomated = true;
		if (mainFleet != null)
		{
			keepAutomated = mainFleet.IsAutomated;
		}
		else
		{
			for (int i = 0; i < fleets.Count; i++)
			{
				if (!fleets[i].IsAutomated)
				{
					keepAutomated = false;
					break;
				}
			}
		}
		for (int j = fleets.Count - 1; j >= 0; j--)
		{
			if (fleets[j].IsAutomated != keepAutomated)
			{
				fleets.RemoveAt(j);
			}
		}
	}

	/// <summary>
	/// If no fleet shows a major empire, the list collapses to one fleet: the main fleet, or else
	/// the one with the most command points. Otherwise every fleet whose displayed empire is not
	/// major is removed.
	/// </summary>
	public static void FilterPrivateers(Fleet mainFleet, List<Fleet> fleets)
	{
		bool noMajorEmpireFleet = true;
		for (int i = 0; i < fleets.Count; i++)
		{
			if (fleets[i].DisplayedEmpire is MajorEmpire)
			{
				noMajorEmpireFleet = false;
				break;
			}
		}
		if (noMajorEmpireFleet)
		{
			Fleet fleet = null;
			if (mainFleet != null)
			{
				fleet = mainFleet;
			}
			else
			{
				// Starting at float.MinValue makes the first fleet the initial pick. The strict
				// comparison keeps the earliest fleet when command points tie.
				float highestCommandPoints = float.MinValue;
				for (int j = 0; j < fleets.Count; j++)
				{
					if (fleets[j].CommandPoints > highestCommandPoints)
					{
						fleet = fleets[j];
						highestCommandPoints = fleets[j].CommandPoints;
					}
				}
			}
			fleets.Clear();
			fleets.Add(fleet);
		}
		else
		{
			for (int k = fleets.Count - 1; k >= 0; k--)
			{
				if (!(fleets[k].DisplayedEmpire is MajorEmpire))
				{
					fleets.RemoveAt(k);
				}
			}
		}
	}

	/// <summary>
	/// Reacts only when the eliminated empire is this department's own. The authorized case wrecks
	/// motherships; the other case destroys everything except motherships.
	/// </summary>
	public void OnEmpireEliminated(Empire empire, bool authorized)
	{
		if (empire.Index == base.Empire.Index)
		{
			if (authorized)
			{
				this.ServerWreckAllMotherships();
				return;
			}
			this.ClientDestroyAllEntitiesButMotherships();
		}
	}

	/// <summary>
	/// Runs the checks in order and returns the first failure. On success failureInfo is null.
	/// Disbanding needs an orbit in one of the fleet empire's colonized systems that is still in
	/// the Colony state and has a hangar in this department's map. Any ship flagged
	/// AlwaysInSameFleet or AlwaysInAFleet blocks it.
	/// </summary>
	public bool CanDisbandFleet(Fleet fleet, out FailureInfo failureInfo)
	{
		if (!fleet.Position.IsInOrbit)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
			return false;
		}
		if (fleet.IsReadOnly)
		{
			failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, fleet.LocalizedName);
			return false;
		}
		if (fleet.IsInEncounter)
		{
			failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
			return false;
		}
		// A fleet with no ships but an assigned hero cannot be disbanded, because only the hero
		// would be left.
		if (fleet.ShipsCount == 0 && fleet.AssignedHero != null)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetCannotDisbandLoneHero);
			return false;
		}
		if (fleet.IsLocked)
		{
			failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
			return false;
		}
		for (int i = 0; i < fleet.ShipsCount; i++)
		{
			if (fleet.Ships[i].AlwaysInSameFleet || fleet.Ships[i].AlwaysInAFleet)
			{
				failureInfo = new FailureInfo(FailureFlags.ShipCannotBeInHangar, fleet.Ships[i].ShipDesign.LocalizedName);
				return false;
			}
		}
		// The orbit's node position, together with the fleet's empire, is the key for the
		// colonized system lookup.
		GameNode orbit = fleet.Position.GetOrbit();
		ColonizedStarSystem colonizedStarSystem;
		if (!this.colonizedStarSystemRepositoryService.Target.TryGetValue(fleet.Empire, orbit.NodePosition, out colonizedStarSystem))
		{
			failureInfo = new FailureInfo(FailureFlags.FleetNotInFriendlyOrbit);
			return false;
		}
		if (colonizedStarSystem.State != StarSystemState.Colony)
		{
			failureInfo = new FailureInfo(FailureFlags.StarSystemStateIsntColony);
			return false;
		}
		Garrison hangar = this.GetHangar<ColonizedStarSystem>(colonizedStarSystem);
		if (hangar == null)
		{
			failureInfo = new FailureInfo(FailureFlags.SystemHasNoHangar);
			return false;
		}
		failureInfo = null;
		return true;
	}

	/// <summary>
	/// Allows at most one hangar per context GUID. A second call for the same context, a null
	/// context or an invalid hangar GUID does nothing. The hangar is mapped, owned and attached as
	/// a child before the context refreshes.
	/// </summary>
	public void AddHangarTo<T>(T context, GameEntityGUID hangarGUID) where T : SimulationObjectWrapper, IGameEntityWithPosition
	{
		if (context == null)
		{
			return;
		}
		if (this.hangarsByGameEntityGUID.ContainsKey(context.GUID))
		{
			return;
		}
		if (!hangarGUID.IsValid)
		{
			return;
		}
		Hangar hangar = new Hangar(hangarGUID);
		this.hangarsByGameEntityGUID.Add(context.GUID, hangar);
		hangar.Empire = this.empire;
		hangar.OwnerEntity = context;
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(hangar);
		}
		context.AddChild(hangar);
		context.Refresh(false);
	}

	/// <summary>
	/// Destroys every ship held in the hangar, then detaches, unregisters and disposes the hangar
	/// itself. Does nothing when the context has no hangar in the map.
	/// </summary>
	public void RemoveHangarFrom<T>(T context) where T : SimulationObjectWrapper, IGameEntityWithGalaxyPosition
	{
		if (context == null)
		{
			return;
		}
		if (!this.hangarsByGameEntityGUID.ContainsKey(context.GUID))
		{
			return;
		}
		Hangar hangar = this.hangarsByGameEntityGUID[context.GUID];
		this.hangarsByGameEntityGUID.Remove(context.GUID);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Unregister(hangar);
		}
		// Ships are destroyed from the end of the list. All but the final one, at index 0, are
		// destroyed discreetly.
		for (int i = hangar.Ships.Count - 1; i >= 0; i--)
		{
			bool isLastShip = i == 0;
			Ship ship = hangar.Ships[i];
			bool discreet = !isLastShip;
			this.DestroyShip(ship, true, true, true, -1, discreet);
		}
		hangar.OnDestroyed();
		hangar.Empire = null;
		hangar.OwnerEntity = null;
		context.RemoveChild(hangar);
		context.Refresh(false);
		hangar.Dispose();
	}

	/// <summary>
	/// Returns null when this empire has no colonized system at the node, or when that system has
	/// no hangar.
	/// </summary>
	public Hangar GetHangar(NodePosition nodePosition)
	{
		ColonizedStarSystem value = this.colonizedStarSystemRepositoryService.Target.GetValue(this.empire, nodePosition);
		if (value == null)
		{
			return null;
		}
		return this.GetHangar<ColonizedStarSystem>(value);
	}

	/// <summary>
	/// Returns null for any context that was never given a hangar through AddHangarTo.
	/// </summary>
	public Hangar GetHangar<T>(T context) where T : SimulationObjectWrapper, IGameEntityWithGalaxyPosition
	{
		if (!this.hangarsByGameEntityGUID.ContainsKey(context.GUID))
		{
			return null;
		}
		return this.hangarsByGameEntityGUID[context.GUID];
	}

	/// <summary>
	/// A mothership design produces a Mothership, and any other design produces a plain Ship.
	/// Returns null for an invalid GUID. An invalid design still yields a ship, but without a bound
	/// design.
	/// </summary>
	public Ship CreateShip(GameEntityGUID shipGUID, ShipDesign shipDesign)
	{
		Ship ship;
		if (shipDesign.IsMothershipDesign)
		{
			ship = this.CreateEmptyMothership(shipGUID);
		}
		else
		{
			ship = this.CreateEmptyShip(shipGUID);
		}
		if (ship == null)
		{
			return null;
		}
		DepartmentOfDefense.ApplyShipDesignToShip(ship, shipDesign);
		return ship;
	}

	public HeroShip CreateHeroShip(GameEntityGUID shipGUID, ShipDesign shipDesign)
	{
		HeroShip heroShip = this.CreateEmptyHeroShip(shipGUID);
		if (heroShip == null)
		{
			return null;
		}
		DepartmentOfDefense.ApplyShipDesignToShip(heroShip, shipDesign);
		return heroShip;
	}

	/// <summary>
	/// After creation, ships built in a hangar owned by a colonized star system get that system's
	/// conditional construction effects. The ship then joins the garrison, gains the garrison's
	/// creation experience, resets its properties and refills its manpower, and finally the empire
	/// refreshes.
	/// </summary>
	public Ship CreateShipInGarrison(GameEntityGUID shipGUID, ShipDesign shipDesign, Garrison garrison, bool discreet = false)
	{
		Ship ship = this.CreateShip(shipGUID, shipDesign);
		if (ship == null)
		{
			return null;
		}
		Hangar hangar = garrison as Hangar;
		if (hangar != null)
		{
			ColonizedStarSystem colonizedStarSystem = hangar.OwnerEntity as ColonizedStarSystem;
			if (colonizedStarSystem != null)
			{
				this.ApplyShipConditionalConstructionEffects(ship, colonizedStarSystem);
			}
		}
		garrison.AddShip(ship, discreet);
		ship.AddExperience(garrison.ExperienceAtShipCreation);
		ship.ResetProperties();
		ship.RefillManpower();
		this.Empire.Refresh(false);
		return ship;
	}

	/// <summary>
	/// Replaces any population on board with one entry of the faction's major affinity and a count
	/// of 0. Factions without a major affinity leave the ship unchanged.
	/// </summary>
	public void BoardPopulationOnShip(Ship ship, Garrison garrison)
	{
		if (ship.Empire.Faction.MajorPopulationAffinity != null)
		{
			ship.PopulationOnBoard = new TransitingPopulation[]
			{
				new TransitingPopulation(ship.Empire.Faction.MajorPopulationAffinity.Affinity, 0, false)
			};
		}
	}

	/// <summary>
	/// Returns null for an invalid GUID. The ship is loaded before it is registered.
	/// </summary>
	public Ship CreateEmptyShip(GameEntityGUID shipGUID)
	{
		if (!shipGUID.IsValid)
		{
			return null;
		}
		Ship ship = new Ship(shipGUID, ModifierForwardType.None);
		ship.Load();
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(ship);
		}
		return ship;
	}

	/// <summary>
	/// Same steps as CreateEmptyShip, but builds a HeroShip.
	/// </summary>
	public HeroShip CreateEmptyHeroShip(GameEntityGUID shipGUID)
	{
		if (!shipGUID.IsValid)
		{
			return null;
		}
		HeroShip heroShip = new HeroShip(shipGUID);
		heroShip.Load();
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(heroShip);
		}
		return heroShip;
	}

	/// <summary>
	/// Besides loading and registering, gives the mothership a council from
	/// DepartmentOfDomesticAffairs and its faction's starting population: the major affinity first,
	/// then each minor affinity with its count.
	/// </summary>
	public Mothership CreateEmptyMothership(GameEntityGUID shipGUID)
	{
		if (!shipGUID.IsValid)
		{
			return null;
		}
		Mothership mothership = new Mothership(shipGUID, empire);
		mothership.Load();
		base.Empire.GetAgency<DepartmentOfDomesticAffairs>().AddCouncilTo(mothership);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(mothership);
		}
		if (empire.Faction.MajorPopulationAffinity != null)
		{
			mothership.AddPopulation(empire.Faction.MajorPopulationAffinity.Affinity, empire.Faction.MajorPopulationAffinity.Count, true);
		}
		if (empire.Faction.MinorPopulationAffinities != null)
		{
			for (int i = 0; i < empire.Faction.MinorPopulationAffinities.Length; i++)
			{
				Faction.StartingPopulation startingPopulation = empire.Faction.MinorPopulationAffinities[i];
				mothership.AddPopulation(startingPopulation.Affinity, startingPopulation.Count, true);
			}
		}
		return mothership;
	}

	/// <summary>
	/// Gives the fleet this empire as both its base and current empire, adds it to the department,
	/// applies the optional descriptor and places it. The previous galaxy position is forced to the
	/// current one, so the new fleet starts with matching positions. The fleet is registered last.
	/// </summary>
	public Fleet CreateFleet(GameEntityGUID fleetGUID, NodePosition position, bool ignoreSurrogate = false, SimulationDescriptor descriptorToApplyOnFleet = null)
	{
		Fleet fleet = new Fleet(fleetGUID);
		fleet.Load();
		fleet.BaseEmpire = this.empire;
		fleet.Empire = this.empire;
		this.AddFleet(fleet);
		if (descriptorToApplyOnFleet != null)
		{
			fleet.AddDescriptor(descriptorToApplyOnFleet, false);
		}
		fleet.FindNewMinigameTeams();
		fleet.SetPosition(position, false);
		fleet.ForcePreviousGalaxyPosition(fleet.GalaxyPosition);
		fleet.RefreshInfluence();
		fleet.LocalizedName = this.fleetNameGenerator.GenerateLocalizedFleetName();
		fleet.PrivateerName = string.Empty;
		// Only fleets of major empires get a privateer name, taken from the first pirate empire's
		// name generator. If no pirate empire exists, the name stays empty.
		if (this.empire is MajorEmpire)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game.AssertNotNull(gameService);
			Game game = gameService.Game as Game;
			Game.AssertNotNull(game);
			Empire pirateEmpire;
			using (IEnumerator<PirateEmpire> pirateEmpireEnumerator = game.EnumerablePirateEmpires.GetEnumerator())
			{
				if (pirateEmpireEnumerator.MoveNext())
				{
					pirateEmpire = pirateEmpireEnumerator.Current;
					DepartmentOfDefense pirateDepartmentOfDefense = pirateEmpire.GetAgency<DepartmentOfDefense>();
					Game.AssertNotNull(pirateDepartmentOfDefense);
					fleet.PrivateerName = pirateDepartmentOfDefense.fleetNameGenerator.GenerateLocalizedFleetName();
				}
			}
		}
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(fleet);
		}
		return fleet;
	}

	/// <summary>
	/// For each description, resolves all ship GUIDs before creating its fleet. A missing ship logs
	/// an error and returns, and fleets made for earlier descriptions stay in place.
	/// </summary>
	public void CreateFleetsFromDescriptions(Garrison sourceGarrison, OrderCreateFleetsFromGarrison.FleetDescription[] fleetDescriptions, NodePosition nodePosition)
	{
		int movedShipCount = 0;
		List<Ship> fleetShips = new List<Ship>();
		for (int i = 0; i < fleetDescriptions.Length; i++)
		{
			OrderCreateFleetsFromGarrison.FleetDescription fleetDescription = fleetDescriptions[i];
			fleetShips.Clear();
			for (int j = 0; j < fleetDescription.ShipGUIDs.Length; j++)
			{
				Ship shipByGUID = sourceGarrison.GetShipByGUID(fleetDescription.ShipGUIDs[j]);
				if (shipByGUID == null)
				{
					Game.LogError("CreateFleetsFromDescriptions failed: Ship not found in source garrison.", new object[0]);
					return;
				}
				fleetShips.Add(shipByGUID);
			}
			Fleet fleet = this.CreateFleet(fleetDescription.FleetGUID, nodePosition, false, null);
			for (int k = 0; k < fleetShips.Count; k++)
			{
				// Every removal except the very last ship of the last description is discreet, and
				// each fleet's final added ship is not. Example: descriptions of 2 and 3 ships
				// make only the fifth removal non-discreet, while the second and fifth additions
				// are non-discreet.
				bool isLastRemoval = i == fleetDescriptions.Length - 1 && k == fleetShips.Count - 1;
				sourceGarrison.RemoveShip(fleetShips[k], true, !isLastRemoval);
				bool isLastShip = k == fleetShips.Count - 1;
				fleet.AddShip(fleetShips[k], !isLastShip);
			}
			movedShipCount += fleetShips.Count;
		}
		Game.Log("[Fleets] Moved {0} ships from {1} to {2} new garrison(s)", new object[]
		{
			movedShipCount,
			sourceGarrison,
			fleetDescriptions.Length
		});
	}

	/// <summary>
	/// Packs ships greedily, in the given order, into groups that stay within MaximumCommandPoints,
	/// and gives each group a new GUID. Example with a maximum of 10 and ships worth 4, 5, 3 and 8:
	/// 4+5=9 keeps them together, 9+3=12 closes [4,5], 3+8=11 closes [3], and the loop ends with
	/// [8]. Returns null if GUID generation fails, or an empty array for no ships.
	/// </summary>
	public OrderCreateFleetsFromGarrison.FleetDescription[] CreateFleetDescriptions(Garrison sourceGarrison, GameEntityGUID[] shipGUIDs)
	{
		float maximumCommandPoints = this.MaximumCommandPoints;
		float currentCommandPoints = 0f;
		List<OrderCreateFleetsFromGarrison.FleetDescription> fleetDescriptions = new List<OrderCreateFleetsFromGarrison.FleetDescription>();
		List<GameEntityGUID> currentShipGUIDs = new List<GameEntityGUID>();
		for (int i = 0; i < shipGUIDs.Length; i++)
		{
			Ship shipByGUID = sourceGarrison.GetShipByGUID(shipGUIDs[i]);
			Game.AssertNotNull(shipByGUID);
			float shipCommandPoints = shipByGUID.GetPropertyValue(SimulationProperties.Garrison.CommandPoints);
			if (currentCommandPoints + shipCommandPoints > maximumCommandPoints)
			{
				GameEntityGUID gameEntityGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
				if (!gameEntityGUID.IsValid)
				{
					Game.LogWarning("CreateFleetDescriptions failed: GUID generation failed.", new object[0]);
					return null;
				}
				fleetDescriptions.Add(new OrderCreateFleetsFromGarrison.FleetDescription(gameEntityGUID, currentShipGUIDs.ToArray()));
				currentShipGUIDs.Clear();
				currentCommandPoints = 0f;
			}
			currentCommandPoints += shipCommandPoints;
			currentShipGUIDs.Add(shipByGUID.GUID);
		}
		if (currentShipGUIDs.Count > 0)
		{
			GameEntityGUID lastFleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!lastFleetGUID.IsValid)
			{
				Game.LogError("CreateFleetDescriptions failed because the generated GUID is not valid.", new object[0]);
				return null;
			}
			fleetDescriptions.Add(new OrderCreateFleetsFromGarrison.FleetDescription(lastFleetGUID, currentShipGUIDs.ToArray()));
			currentShipGUIDs.Clear();
		}
		return fleetDescriptions.ToArray();
	}

	/// <summary>
	/// Sets the position before Load, attaches the probe to the empire and tracks it in probes, so
	/// DestroyProbe can undo each step.
	/// </summary>
	public Probe CreateProbe(GameEntityGUID probeGuid, GalaxyPosition position)
	{
		Probe probe = new Probe(probeGuid, this.empire);
		probe.GalaxyPosition = position;
		probe.Load(this.empire);
		this.empire.AddChild(probe);
		this.empire.Refresh(false);
		this.probes.Add(probe);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(probe);
		}
		return probe;
	}

	/// <summary>
	/// Reverses CreateProbe: detaches, unregisters, stops tracking, then disposes.
	/// </summary>
	public void DestroyProbe(Probe probe)
	{
		Game.AssertNotNull(probe);
		this.empire.RemoveChild(probe);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Unregister(probe);
		}
		this.probes.Remove(probe);
		probe.Dispose();
	}

	/// <summary>
	/// Hero ships are refused with a logged error. The destroyed event is sent before any other
	/// step, so it also fires for motherships that are wrecked instead of destroyed when
	/// wreckMotherships is true.
	/// </summary>
	public void DestroyShip(Ship ship, bool dispose = true, bool wreckMotherships = true, bool disposeFleet = true, int empireWhoCausedDestruction = -1, bool discreet = false)
	{
		Game.AssertNotNull(ship);
		if (ship is HeroShip)
		{
			Diagnostics.LogError("Destroying a Hero Ship is forbidden");
			return;
		}
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventShipDestroyed(base.Empire as Empire, ship));
		Mothership mothership = ship as Mothership;
		if (mothership != null && wreckMotherships)
		{
			mothership.Wreck(empireWhoCausedDestruction);
			return;
		}
		Empire empire = ship.Empire;
		// The garrison is captured before removal so it can still be reattached or checked for
		// emptiness afterwards.
		Garrison garrison = ship.Garrison;
		if (garrison != null)
		{
			garrison.RemoveShip(ship, true, discreet);
		}
		// Indestructible ships are moved to a fallback garrison with core health 1. When a server
		// controller exists, a lock order is posted. In either case the ship is not disposed.
		if (ship.IsIndestructible)
		{
			Garrison garrisonToTeleportDestroyedShip = this.GetGarrisonToTeleportDestroyedShip();
			if (garrisonToTeleportDestroyedShip != null)
			{
				ShipSection coreSection = ship.GetCoreSection();
				if (coreSection != null)
				{
					coreSection.SetPropertyBaseValue(SimulationProperties.ShipSection.Health, 1f);
					ship.Refresh(false);
				}
				garrisonToTeleportDestroyedShip.AddShip(ship, false);
				dispose = false;
				if (empire.PlayerControllers.Server != null)
				{
					Order order = new OrderForceEntityAction(empire.Index, LockInGarrisonShipAction.LockInGarrisonAfterDestructionActionName, ship, new EntityActionContext_Garrison(garrisonToTeleportDestroyedShip));
					empire.PlayerControllers.Server.PostOrder(order);
				}
			}
		}
		if (dispose)
		{
			if (this.gameEntityRepositoryService.IsAlive)
			{
				this.gameEntityRepositoryService.Target.Unregister(ship);
			}
			// A ship still in an encounter is unregistered but not disposed, and it keeps a link
			// to its former garrison.
			if (ship.Encounter == null)
			{
				ship.Dispose();
			}
			else
			{
				ship.SetGarrison(garrison);
			}
		}
		// When removing the ship leaves its fleet empty, OnFleetEmptied handles that fleet.
		if (disposeFleet)
		{
			Fleet fleet = garrison as Fleet;
			if (fleet != null && fleet.IsEmpty)
			{
				this.OnFleetEmptied(fleet);
			}
		}
	}
}
