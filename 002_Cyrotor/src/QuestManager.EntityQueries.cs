/*
 * Private helpers on QuestManager that walk from one game object to related objects or values: an
 * empire to its systems, fleets, heroes and designs, an event to the planet or node it concerns, a
 * droppable to its name or quantity. Each query is an iterator that yields zero, one or many
 * results. The queries that yield game entities pass each candidate's GUID to
 * questManagementService.Target.IsQuestTargetFree and skip any it does not report as free. Queries
 * that yield names, GUIDs or numbers do no such check. The two filters at the end test a candidate
 * against a named quest variable or a path prerequisite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
	#region ppp queries
# region Queries

    	/// <summary>
    	/// Yields the minor empire's colonized systems in list order, keeping only those the target
    	/// service reports free; an empty list yields nothing. As with every iterator here, the
    	/// body, including the assertion below, runs only when the caller starts enumerating, not
    	/// when the method is called.
    	/// </summary>
    	private IEnumerable<ColonizedStarSystem> QueryColonizedStarSystemsFromMinorEmpire(MinorEmpire minorEmpire)
	{
		Game.AssertNotNull(minorEmpire);

		DepartmentOfTheInterior departmentOfTheInterior = minorEmpire.GetAgency<DepartmentOfTheInterior>();

		for (int indexColonizedStarSystem = 0; indexColonizedStarSystem < departmentOfTheInterior.ColonizedStarSystems.Count; indexColonizedStarSystem++)
		{
			ColonizedStarSystem starSystem = departmentOfTheInterior.ColonizedStarSystems[indexColonizedStarSystem];
			// Each check wraps just the GUID in a new QuestTargetEntity; the same pattern repeats
			// throughout the file.
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity {
				GUID = starSystem.GUID
			}))
			{
				yield return starSystem;
			}
		}

		yield break;
	}

	/// <summary>
	/// Same walk as the minor-empire version above; the two differ only in parameter type.
	/// </summary>
	private IEnumerable<ColonizedStarSystem> QueryColonizedStarSystemsFromPirateEmpire(PirateEmpire pirateEmpire)
	{
		Game.AssertNotNull(pirateEmpire);

		DepartmentOfTheInterior departmentOfTheInterior = pirateEmpire.GetAgency<DepartmentOfTheInterior>();

		for (int indexColonizedStarSystem = 0; indexColonizedStarSystem < departmentOfTheInterior.ColonizedStarSystems.Count; indexColonizedStarSystem++)
		{
			ColonizedStarSystem starSystem = departmentOfTheInterior.ColonizedStarSystems[indexColonizedStarSystem];
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = starSystem.GUID
			}))
			{
				yield return starSystem;
			}
		}

		yield break;
	}

	/// <summary>
	/// Yields at most one result: the constellation that holds the system's node, and nothing if
	/// that constellation is not free.
	/// </summary>
	private IEnumerable<Constellation> QueryConstellationFromColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		Game.AssertNotNull(colonizedStarSystem);

		Constellation constellation = colonizedStarSystem.Node.Constellation;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = constellation.GUID
		}))
		{
			yield return constellation;
		}

		yield break;
	}

	/// <summary>
	/// Same single-result lookup, starting from a bare star system node rather than a colonized
	/// system.
	/// </summary>
	private IEnumerable<Constellation> QueryConstellationFromStarSystemNode(StarSystemNode starSystem)
	{
		Game.AssertNotNull(starSystem);

		Constellation constellation = starSystem.Constellation;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = constellation.GUID
		}))
		{
			yield return constellation;
		}

		yield break;
	}

	/// <summary>
	/// Same single-result lookup for any game node, so it also serves special nodes and other node
	/// kinds.
	/// </summary>
	private IEnumerable<Constellation> QueryConstellationFromGameNode(GameNode gameNode)
	{
		Game.AssertNotNull(gameNode);

		Constellation constellation = gameNode.Constellation;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = constellation.GUID
		}))
		{
			yield return constellation;
		}

		yield break;
	}

	/// <summary>
	/// No null assertion here, so a null planet fails with a NullReferenceException on the first
	/// enumeration step, not at the call.
	/// </summary>
	private IEnumerable<Curiosity> QueryCuriositiesFromPlanet(Planet planet)
	{
		for (int curiosityIndex = 0; curiosityIndex < planet.Curiosities.Count; curiosityIndex++)
		{
			Curiosity curiosity = planet.Curiosities[curiosityIndex];
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = curiosity.GUID
			}))
			{
				yield return curiosity;
			}
		}

		yield break;
	}

	/// <summary>
	/// Fetches the repository service on every enumeration. A GUID the repository does not hold is
	/// logged and yields an empty sequence rather than throwing. No free-target check is made, so
	/// an entity already used by a quest is still returned.
	/// </summary>
	private IEnumerable<IGameEntity> QueryEntityFromGuid(ulong guid)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);

		IGameEntity entity;
		if (gameEntityRepositoryService.TryGetValue(guid, out entity))
		{
			yield return entity;
		}
		else
		{
			Quest.LogError("[Quests] Tried to retrieve entity from guid {0}, but it is not in the repository.", new object[]
			{
				guid
			});
		}

		yield break;
	}

	/// <summary>
	/// Always yields exactly one item, the faction name, with no free-target check.
	/// </summary>
	private IEnumerable<string> QueryFactionNameFromEmpire(MajorEmpire empire)
	{
		yield return empire.Faction.Name;
	}

	private IEnumerable<string> QueryFactionNameFromMinorEmpire(MinorEmpire empire)
	{
		yield return empire.Faction.Name;
	}

	/// <summary>
	/// Only events that implement IEventOnFleet and carry a non-null fleet can yield. Any other
	/// event type gives an empty sequence. Because &amp;&amp; short-circuits, the target service is
	/// never asked about a null fleet.
	/// </summary>
	private IEnumerable<Fleet> QueryFleetFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		IEventOnFleet eventOnFleet = gameEvent as IEventOnFleet;
		if (eventOnFleet != null && eventOnFleet.Fleet != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = eventOnFleet.Fleet.GUID
		}))
		{
			yield return eventOnFleet.Fleet;
		}

		yield break;
	}

	/// <summary>
	/// Yields the empire's fleets that are free, in the order of DepartmentOfDefense.Fleets.
	/// </summary>
	private IEnumerable<Fleet> QueryFleetsFromEmpire(MajorEmpire empire)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();

		foreach (Fleet fleet in departmentOfDefense.Fleets)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = fleet.GUID
			}))
			{
				yield return fleet;
			}
		}

		yield break;
	}

	/// <summary>
	/// Same as the major-empire version, taking a MinorEmpire.
	/// </summary>
	private IEnumerable<Fleet> QueryFleetsFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		
		foreach (Fleet fleet in departmentOfDefense.Fleets)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = fleet.GUID
			}))
			{
				yield return fleet;
			}
		}

		yield break;
	}

	/// <summary>
	/// Two gates apply in order. A design the empire cannot edit is dropped before the target
	/// service is asked, and an editable design must also be free.
	/// </summary>
	private IEnumerable<ShipDesign> QueryShipDesignsFromEmpire(MajorEmpire empire)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();

		foreach (ShipDesign shipDesign in departmentOfDefense.AvailableShipDesigns)
		{
			if (shipDesign.CanBeEditedBy(empire))
			{
				if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
				{
					GUID = shipDesign.GUID
				}))
				{
					yield return shipDesign;
				}
			}
		}

		 yield break;
	}
	
	/// <summary>
	/// Same two gates as the major-empire version, applied to the minor empire's designs.
	/// </summary>
	private IEnumerable<ShipDesign> QueryShipDesignsFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		
		foreach (ShipDesign shipDesign in departmentOfDefense.AvailableShipDesigns)
		{
			if (shipDesign.CanBeEditedBy(empire))
			{
				if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
				{
					GUID = shipDesign.GUID
				}))
				{
					yield return shipDesign;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// BuildModuleList runs once, when enumeration begins. Its modules pass straight through with
	/// no free-target check, so a module listed twice is yielded twice.
	/// </summary>
	private IEnumerable<ModuleDefinition> QueryModulesFromShipDesign(ShipDesign shipDesign)
	{
		List<ModuleDefinition> modules = shipDesign.BuildModuleList();
		foreach (ModuleDefinition module in modules)
		{
			yield return module;
		}
		yield break;
	}

	/// <summary>
	/// Always exactly one item: the design's Name.
	/// </summary>
	private IEnumerable<string> QueryNameFromShipDesign(ShipDesign shipDesign)
	{
		yield return shipDesign.Name;
	}

	/// <summary>
	/// The GUID queries below each yield exactly one value and never consult the target service.
	/// </summary>
	private IEnumerable<ulong> QueryGUIDFromColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		Game.AssertNotNull(colonizedStarSystem);

		yield return colonizedStarSystem.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromCuriosity(Curiosity curiosity)
	{
		Game.AssertNotNull(curiosity);

		yield return curiosity.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromFleet(Fleet fleet)
	{
		Game.AssertNotNull(fleet);

		yield return fleet.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromHero(Hero hero)
	{
		Game.AssertNotNull(hero);

		yield return hero.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromShip(Ship ship)
	{
		Game.AssertNotNull(ship);

		yield return ship.GUID;
		yield break;
	}

	/// <summary>
	/// Unlike its neighbours, this one has no null assertion.
	/// </summary>
	private IEnumerable<ulong> QueryGUIDFromSpecialNode(SpecialNode specialNode)
	{
		yield return specialNode.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromStarSystemNode(StarSystemNode systemNode)
	{
		Game.AssertNotNull(systemNode);

		yield return systemNode.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromPlanet(Planet planet)
	{
		Game.AssertNotNull(planet);

		yield return planet.GUID;
		yield break;
	}

	/// <summary>
	/// The hangar comes from the defense agency of the empire that owns the system. If that empire
	/// has no such agency, nothing is yielded. The returned hangar itself is not null-checked
	/// before its GUID is read.
	/// </summary>
	private IEnumerable<Hangar> QueryHangarFromColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		Game.AssertNotNull(colonizedStarSystem);

		DepartmentOfDefense defenseAgency = colonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		if (defenseAgency != null)
		{
			Hangar hangar = defenseAgency.GetHangar(colonizedStarSystem);
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = hangar.GUID
			}))
			{
				yield return hangar;
			}
		}

		yield break;
	}

	/// <summary>
	/// Only heroes in ActiveHeroes are considered, each subject to the free-target check.
	/// </summary>
	private IEnumerable<Hero> QueryHeroesFromEmpire(MajorEmpire empire)
	{
		DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();

		foreach (Hero hero in departmentOfEducation.ActiveHeroes)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = hero.GUID
			}))
			{
				yield return hero;
			}
		}

		yield break;
	}

	/// <summary>
	/// Yields the hero's ship if it is free. A hero whose HeroShip is null fails when its GUID is
	/// read.
	/// </summary>
	private IEnumerable<HeroShip> QueryHeroShipFromHero(Hero hero)
	{
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = hero.HeroShip.GUID
		}))
		{
			yield return hero.HeroShip;
		}

		yield break;
	}

	/// <summary>
	/// Yields the empire's home colonized system, or nothing if it is not free.
	/// </summary>
	private IEnumerable<ColonizedStarSystem> QueryHomeColonizedStarSystemFromEmpire(MajorEmpire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();

		ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.HomeSystem;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = colonizedStarSystem.GUID
		}))
		{
			yield return colonizedStarSystem;
		}

		yield break;
	}

	/// <summary>
	/// Minor-empire counterpart of the home-system lookup above.
	/// </summary>
	private IEnumerable<ColonizedStarSystem> QueryHomeColonizedStarSystemFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();

		ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.HomeSystem;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = colonizedStarSystem.GUID
		}))
		{
			yield return colonizedStarSystem;
		}

		yield break;
	}

	/// <summary>
	/// Unlike the minor-empire version below, HomeSystemNode is not null-checked before its GUID is
	/// read.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryHomeStarSystemFromEmpire(MajorEmpire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();

		StarSystemNode starSystem = departmentOfTheInterior.HomeSystemNode;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = starSystem.GUID
		}))
		{
			yield return starSystem;
		}

		yield break;
	}

	/// <summary>
	/// The galaxy's starting positions are indexed by the empire's Index; for example, Index 2
	/// reads the third entry, which is cast to NodePosition. A missing positioning service, or no
	/// node at that position, yields nothing.
	/// </summary>
	private IEnumerable<GameNode> QueryStartingNodeFromEmpire(MajorEmpire empire)
	{
		NodePosition startingPosition = (NodePosition)this.Game.Galaxy.StartingPositions[empire.Index];
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		if (positioningService != null)
		{
			GameNode node = positioningService.GetGameNode(startingPosition);
			if (node != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = node.GUID
			}))
			{
				yield return node;
			}
		}

		yield break;
	}

	/// <summary>
	/// A null home node yields nothing here instead of failing.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryHomeStarSystemFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();

		StarSystemNode starSystem = departmentOfTheInterior.HomeSystemNode;
		if (starSystem != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = starSystem.GUID
		}))
		{
			yield return starSystem;
		}

		yield break;
	}

	/// <summary>
	/// Same starting-node lookup, indexing StartingPositions with the minor empire's Index.
	/// </summary>
	private IEnumerable<GameNode> QueryStartingNodeFromMinorEmpire(MinorEmpire empire)
	{
		NodePosition startingPosition = (NodePosition)this.Game.Galaxy.StartingPositions[empire.Index];
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		if (positioningService != null)
		{
			GameNode node = positioningService.GetGameNode(startingPosition);
			if (node != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = node.GUID
			}))
			{
				yield return node;
			}
		}

		yield break;
	}

	/// <summary>
	/// Yields the underlying planet of a colonized planet if it is free.
	/// </summary>
	private IEnumerable<Planet> QueryPlanetFromColonizedPlanet(ColonizedPlanet colonizedPlanet)
	{
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = colonizedPlanet.Planet.GUID
		}))
		{
			yield return colonizedPlanet.Planet;
		}

		yield break;
	}

	/// <summary>
	/// Converts the revealed-node exploration ratio to a whole percentage.
	/// </summary>
	private IEnumerable<int> QueryRevealedNodePercentageFromEmpire(MajorEmpire majorEmpire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		float ratio = departmentOfTheInterior.GetNodesExplorationProgressRatio(EntityExploration.State.Revealed);
		// FloorToInt rounds down, so a ratio of 0.437 gives 43.7 and then 43, and 0.999 gives 99.
		// Only a ratio of exactly 1 gives 100.
		int percentage = Mathf.FloorToInt(ratio * 100f);
		yield return percentage;
		yield break;
	}

	/// <summary>
	/// Walks the hangar's ShipsIncludingHero sequence and yields the ships that are free.
	/// </summary>
	private IEnumerable<Ship> QueryShipsFromHangar(Hangar hangar)
	{
		IEnumerable<Ship> ships = hangar.ShipsIncludingHero;
		foreach (Ship ship in ships)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = ship.GUID
			}))
			{
				yield return ship;
			}

		}
		yield break;
	}

	/// <summary>
	/// Same as the hangar version, over the fleet's ShipsIncludingHero.
	/// </summary>
	private IEnumerable<Ship> QueryShipsFromFleet(Fleet fleet)
	{
		IEnumerable<Ship> ships = fleet.ShipsIncludingHero;
		foreach (Ship ship in ships)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = ship.GUID
			}))
			{
				yield return ship;
			}
			
		}
		yield break;
	}

	/// <summary>
	/// Yields the ship's design only if that design is free, so several ships sharing one taken
	/// design all yield nothing.
	/// </summary>
	private IEnumerable<ShipDesign> QueryShipDesignFromShip(Ship ship)
	{
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = ship.ShipDesign.GUID
		}))
		{
			yield return ship.ShipDesign;
		}
		yield break;
	}

	/// <summary>
	/// Yields the star system node under a colonized system if that node is free.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryStarSystemNodeFromColonizedStarSystem(ColonizedStarSystem system)
	{
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = system.Node.GUID
		}))
		{
			yield return system.Node;
		}
		yield break;
	}

	/// <summary>
	/// Yields the empire's free trading companies in DepartmentOfCommerce order.
	/// </summary>
	private IEnumerable<TradingCompany> QueryTradeCompaniesFromEmpire(MajorEmpire empire)
	{
		DepartmentOfCommerce dptOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		foreach (TradingCompany tradingCompany in dptOfCommerce.TradingCompanies)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = tradingCompany.GUID
			}))
			{
				yield return tradingCompany;
			}
		}
		yield break;
	}

	/// <summary>
	/// Yields the law definition's Name as it is stored; no localization step is applied here.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromActiveLaw(ActiveLaw law)
	{
		yield return law.LawDefinition.Name;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromFleet(Fleet fleet)
	{
		yield return fleet.LocalizedName;
		yield break;
	}

	/// <summary>
	/// Math.Floor rounds toward negative infinity before formatting, so 3.7 gives "3" and -1.2
	/// gives "-2".
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromFloat(float value)
	{
		yield return Mathf.Floor(value).ToString();
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromInt(int value)
	{
		yield return value.ToString();
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromConstellation(Constellation constellation)
	{
		Game.AssertNotNull(constellation);

		string constellationName = constellation.LocalizedName;

		string result = constellationName;
		yield return result;
		yield break;
	}

	/// <summary>
	/// The curiosity's Name property is returned, not a LocalizedName.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromCuriosity(Curiosity curiosity)
	{
		Game.AssertNotNull(curiosity);

		string text = curiosity.Name;
		string result = text;
		yield return result;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromHero(Hero hero)
	{
		Game.AssertNotNull(hero);

		string text = hero.LocalizedName;
		string result = text;
		yield return result;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromEmpire(Empire empire)
	{
		Game.AssertNotNull(empire);

		string text = empire.LocalizedName;
		string result = text;
		yield return result;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromShipDesign(ShipDesign shipDesign)
	{
		Game.AssertNotNull(shipDesign);

		string text = shipDesign.LocalizedName;
		string result = text;
		yield return result;
		yield break;
	}

	/// <summary>
	/// The string queries from here down read a single property and yield it without null checks or
	/// free-target checks.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromStarSystem(StarSystemNode node)
	{
		yield return node.LocalizedName;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromColonizedStarSystem(ColonizedStarSystem system)
	{
		yield return system.LocalizedName;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromPlanet(Planet planet)
	{
		yield return planet.LocalizedName;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromTradeCompany(TradingCompany company)
	{
		yield return company.LocalizedName;
		yield break;
	}

	/// <summary>
	/// Yields star-system neighbours across the node's links; links to other node kinds are
	/// skipped. Neighbours are not de-duplicated, so a system reached by two links is yielded
	/// twice.
	/// </summary>
	private IEnumerable<GameNode> QueryNeighboursFromStarSystemNode(StarSystemNode starSystem)
	{
		Game.AssertNotNull(starSystem);

		for (int indexLink = 0; indexLink < starSystem.Links.Count; indexLink++)
		{
			Link link = starSystem.Links[indexLink];
			// If this system is the first endpoint, the other end is ExtremityNode2. Otherwise
			// ExtremityNode1 is taken as the neighbour. For example, querying B on link A–B yields
			// A. Querying B on link B–C, where C is a special node, matches neither branch and
			// yields nothing.
			if (link.ExtremityNode1 == starSystem && link.ExtremityNode2 is StarSystemNode)
			{
				if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
				{
					GUID = link.ExtremityNode2.GUID
				}))
				{
					yield return link.ExtremityNode2;
				}
			}
			else if (link.ExtremityNode1 != starSystem && link.ExtremityNode1 is StarSystemNode)
			{
				if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
				{
					GUID = link.ExtremityNode1.GUID
				}))
				{
					yield return link.ExtremityNode1;
				}
			}
		}

		yield break;
	}

	/// <summary>
	/// Same pattern as the fleet-from-event query: only IEventOnPlanet events with a non-null, free
	/// planet yield.
	/// </summary>
	private IEnumerable<Planet> QueryPlanetFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		IEventOnPlanet eventOnPlanet = gameEvent as IEventOnPlanet;
		if (eventOnPlanet != null && eventOnPlanet.Planet != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = eventOnPlanet.Planet.GUID
		}))
		{
			yield return eventOnPlanet.Planet;
		}

		yield break;
	}

	private IEnumerable<Planet> QueryPlanetsFromStarSystemNode(StarSystemNode starSystem)
	{
		Game.AssertNotNull(starSystem);

		for (int indexPlanet = 0; indexPlanet < starSystem.Planets.Count; indexPlanet++)
		{
			Planet planet = starSystem.Planets[indexPlanet];
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = planet.GUID
			}))
			{
				yield return planet;
			}
		}

		yield break;
	}

	/// <summary>
	/// Picks a single planet with a fresh Random seeded from GetNextRandomSeed, so each enumeration
	/// draws a new seed. If the chosen planet is taken, nothing is yielded; no other planet is
	/// tried.
	/// </summary>
	private IEnumerable<Planet> QueryAnyPlanetFromStarSystemNode(StarSystemNode starSystem)
	{
		Game.AssertNotNull(starSystem);
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(GetNextRandomSeed());
		int randomValue = random.Next(0, starSystem.Planets.Count);
		Planet planet = starSystem.Planets[randomValue];
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = planet.GUID
		}))
		{
			yield return planet;
		}
		yield break;
	}

	/// <summary>
	/// The event queries below yield a string only when the event is of the matching concrete type;
	/// any other event gives an empty sequence.
	/// </summary>
	private IEnumerable<string> QueryPoliticsNameFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		EventOnPolitics politicsEvent = gameEvent as EventOnPolitics;
		if (politicsEvent != null)
		{
			yield return politicsEvent.Politics.Name;
		}

		yield break;
	}

	private IEnumerable<string> QueryPopulationAffinityFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		EventOnPopulation populationEvent = gameEvent as EventOnPopulation;
		if (populationEvent != null)
		{
			yield return populationEvent.Affinity;
		}

		yield break;
	}

	private IEnumerable<string> QueryResourceNameFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		EventOnResource resourceEvent = gameEvent as EventOnResource;
		if (resourceEvent != null)
		{
			yield return resourceEvent.ResourceName;
		}

		yield break;
	}

	/// <summary>
	/// An IEventOnStarSystemNode event with a non-null node takes the first branch. The game-node
	/// fallback runs only when that interface is missing or its node is null. If the first branch
	/// matches but the node is taken, the fallback is not tried.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryStarSystemFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		IEventOnStarSystemNode eventOnStarSystem = gameEvent as IEventOnStarSystemNode;
		IEventOnGameNode eventOnGameNode = gameEvent as IEventOnGameNode;
		if (eventOnStarSystem != null && eventOnStarSystem.StarSystemNode != null)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = eventOnStarSystem.StarSystemNode.GUID
			}))
			{
				yield return eventOnStarSystem.StarSystemNode;
			}
		}
		else if (eventOnGameNode != null)
		{
			// A game node that is not a StarSystemNode yields nothing.
			StarSystemNode starSystemNode = eventOnGameNode.GameNode as StarSystemNode;
			if (starSystemNode != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = starSystemNode.GUID
			}))
			{
				yield return starSystemNode;
			}
		}
		yield break;
	}

	/// <summary>
	/// Same two-step resolution as the star-system version, targeting SpecialNode.
	/// </summary>
	private IEnumerable<SpecialNode> QuerySpecialNodeFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		IEventOnSpecialNode eventOnSpecialNode = gameEvent as IEventOnSpecialNode;
		IEventOnGameNode eventOnGameNode = gameEvent as IEventOnGameNode;
		if (eventOnSpecialNode != null && eventOnSpecialNode.SpecialNode != null)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = eventOnSpecialNode.SpecialNode.GUID
			}))
			{
				yield return eventOnSpecialNode.SpecialNode;
			}
		}
		else if (eventOnGameNode != null)
		{
			SpecialNode specialNode = eventOnGameNode.GameNode as SpecialNode;
			if (specialNode != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = specialNode.GUID
			}))
			{
				yield return specialNode;
			}
		}

		yield break;
	}

	/// <summary>
	/// The cast here is to IEventOnGameNode, so any node kind is yielded, whatever the local
	/// variable is called.
	/// </summary>
	private IEnumerable<GameNode> QueryGameNodeFromGameEvent(GameEvent gameEvent)
	{
		Game.AssertNotNull(gameEvent);

		IEventOnGameNode eventOnStarSystem = gameEvent as IEventOnGameNode;
		if (eventOnStarSystem != null && eventOnStarSystem.GameNode != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = eventOnStarSystem.GameNode.GUID
		}))
		{
			yield return eventOnStarSystem.GameNode;
		}

		yield break;
	}

	/// <summary>
	/// Yields the constellation's free star system nodes in collection order.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryStarSystemsFromConstellation(Constellation constellation)
	{
		foreach (StarSystemNode starSystem in constellation.StarSystemNodes)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = starSystem.GUID
			}))
			{
				yield return starSystem;
			}
		}
		yield break;
	}

	/// <summary>
	/// Yields the constellation's free special nodes.
	/// </summary>
	private IEnumerable<SpecialNode> QuerySpecialNodesFromConstellation(Constellation constellation)
	{
		foreach (SpecialNode specialNode in constellation.SpecialNodes)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = specialNode.GUID
			}))
			{
				yield return specialNode;
			}
		}

		yield break;
	}

	/// <summary>
	/// Yields every free game node of the constellation, whatever its kind.
	/// </summary>
	private IEnumerable<GameNode> QueryGameNodesFromConstellation(Constellation constellation)
	{
		foreach (GameNode gameNode in constellation.GameNodes)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = gameNode.GUID
			}))
			{
				yield return gameNode;
			}
		}

		yield break;
	}

	/// <summary>
	/// The droppable queries below unwrap a single field and yield it without any free-target
	/// check.
	/// </summary>
	private IEnumerable<string> QueryStringFromStringDroppable(DroppableString droppable)
	{
		yield return droppable.Value;
		yield break;
	}

	private IEnumerable<int> QueryIntFromIntDroppable(DroppableInteger droppable)
	{
		yield return droppable.Value;
		yield break;
	}

	private IEnumerable<string> QueryNameFromHeroReference(DroppableReferenceHero droppable)
	{
		yield return droppable.Name;
		yield break;
	}

	private IEnumerable<string> QueryNameFromTechnologyReference(DroppableReferenceTechnology droppable)
	{
		yield return droppable.ConstructibleElement.Name;
		yield break;
	}
	
	private IEnumerable<string> QueryLocalizedNameFromDroppableResource(DroppableResource droppable)
	{
		yield return droppable.LocalizedResourceName;
		yield break;
	}
	
	private IEnumerable<string> QueryLocalizedNameFromDroppableTechnology(DroppableReferenceTechnology droppable)
	{
		yield return droppable.LocalizedReferenceName;
		yield break;
	}

	private IEnumerable<string> QueryNameFromDroppableResource(DroppableResource droppable)
	{
		yield return droppable.ResourceName;
		yield break;
	}

	private IEnumerable<int> QueryQuantityFromDroppableResource(DroppableResource droppable)
	{
		yield return droppable.Quantity;
		yield break;
	}

	/// <summary>
	/// The string is tried as a GUI element key. If an element is found, its Title is localized. If
	/// not, the input is returned unchanged, so plain text passes through as it is.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromString(string stringValue)
	{
		GuiElement guiElement = Gui.GetGuiElement(stringValue);
		if (guiElement != null)
		{
			yield return Gui.Localize(guiElement.Title);
		}
		else
		{
			yield return stringValue;
		}

		yield break;
	}
	#endregion
	#endregion


	#region Filters
# region Filters

	/// <summary>
	/// Accepts the candidate when filter.Check passes against an origin constellation read from the
	/// quest variable named by OriginVarName. An empty name logs a warning and a variable of an
	/// unusable type logs an error. A variable that is not found at all returns false without
	/// logging.
	/// </summary>
	private bool FilterConstellationByDistance(QuestFilterConstellationByDistance filter, Constellation constellation)
	{
		if (string.IsNullOrEmpty(filter.OriginVarName))
		{
			Diagnostics.LogWarning("QuestFilterConstellationByDistance: OriginVarName is null or empty");
			return false;
		}
		QuestVariable questVariableByName = GetQuestVariableByName(filter.OriginVarName);
		if (questVariableByName != null)
		{
			Constellation originConstellation;
			// The variable may hold the constellation directly, or a StarSystemNode or
			// ColonizedStarSystem whose constellation is used. These are tried in that order, and
			// the first match wins.
			if (!questVariableByName.TryGetValue<Constellation>(out originConstellation))
			{
				StarSystemNode starSystemNode;
				
				if (!questVariableByName.TryGetValue<StarSystemNode>(out starSystemNode))
				{
					ColonizedStarSystem colonizedStarSystem;
					if (!questVariableByName.TryGetValue<ColonizedStarSystem>(out colonizedStarSystem))
					{
						Diagnostics.LogError("QuestFilterConstellationByDistance: Could not retrieve constellation object");
						return false;
					}
					// A colonized system reaches its constellation through its node.
					originConstellation = colonizedStarSystem.Node.Constellation;
				}
				else
				{
					originConstellation = starSystemNode.Constellation;
				}
			}
			return filter.Check(constellation, originConstellation);
		}
		return false;
	}

	/// <summary>
	/// Delegates the decision wholly to the prerequisite's own Check on the simulation object.
	/// </summary>
	private bool FilterSimulationObjectByPathPrerequisite(PathPrerequisite pathPrerequisite, SimulationObject simulationObject)
	{
		return pathPrerequisite.Check(simulationObject);
	}
	#endregion
	#endregion
}
