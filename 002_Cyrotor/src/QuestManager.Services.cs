/*
 * Plugs the quest manager into the game's service startup in two phases. The binding phase
 * registers the manager under its two quest service interfaces and builds a fresh query Engine. It
 * fills that Engine with named root enumerables, type-keyed navigation steps, filters and sorters,
 * each backed by one of the manager's query methods. It also registers per-type serializers for
 * quest variables, records whether this session is hosting and registers the quest events. The
 * ignition phase loads the quest-related databases, looks up the other services the manager relies
 * on, hooks game server state changes and ends by calling DiscriminateQuests. Unbinding takes back
 * the two service registrations.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Query;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
	/// <summary>
	/// Coroutine that yields the base binding first and only then adds this manager's own
	/// registrations. Every Engine registration below needs the Engine created further down, so the
	/// order of steps inside this method matters.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		// The base binding enumerator is handed to whatever drives this coroutine before this
		// class touches the container.
		yield return base.BindServices(serviceContainer);
		// The same instance is exposed under both quest interfaces. UnbindServices removes exactly
		// these two.
		serviceContainer.AddService<IQuestManagementService>(this);
		serviceContainer.AddService<IQuestRepositoryService>(this);
		// A new Engine is built on every bind, so any registrations held by a previous Engine are
		// dropped with it. This assignment must come before every Register call that follows.
		this.Engine = new Engine();
		// State starts as a new, empty QuestManagerState each time services are bound.
		this.State = new QuestManagerState();
		// Root enumerables take no input: a query names them by their "$" string, and the bound
		// method supplies the starting set. Examples are all empires, the current empire, the
		// galaxy or the triggering game event.
		this.Engine.RegisterEnumerable("$Empires", new Engine.Enumerable(this.QueryEmpires));
		this.Engine.RegisterEnumerable("$MajorEmpires", new Engine.Enumerable(this.QueryMajorEmpires));
		this.Engine.RegisterEnumerable("$MinorEmpires", new Engine.Enumerable(this.QueryMinorEmpires));
		this.Engine.RegisterEnumerable("$Empire", new Engine.Enumerable(this.QueryCurrentEmpire));
		this.Engine.RegisterEnumerable("$Participants", new Engine.Enumerable(this.QueryParticipants));
		this.Engine.RegisterEnumerable("$Initiator", new Engine.Enumerable(this.QueryInitiator));
		this.Engine.RegisterEnumerable("$LesserEmpire", new Engine.Enumerable(this.QueryLesserEmpire));
		this.Engine.RegisterEnumerable("$PirateEmpire", new Engine.Enumerable(this.QueryPirateEmpire));
		this.Engine.RegisterEnumerable("$Constellations", new Engine.Enumerable(this.QueryConstellations));
		this.Engine.RegisterEnumerable("$Galaxy", new Engine.Enumerable(this.QueryGalaxy));
		this.Engine.RegisterEnumerable("$GameEvent", new Engine.Enumerable(this.QueryGameEvent));
		this.Engine.RegisterEnumerable("$Context", new Engine.Enumerable(this.QueryContext));
		this.Engine.RegisterEnumerable("$Team", new Engine.Enumerable(this.QueryTeam));
		this.Engine.RegisterEnumerable("$GameSpeedMultiplier", new Engine.Enumerable(this.QueryGameSpeedMultiplier));
		// Parametized enumerables are navigation steps applied to a value already in a query. The
		// generic argument is part of the key, so one name can map to different methods. "$Fleets"
		// is bound here for MajorEmpire and again below for MinorEmpire.
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$Fleets", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryFleetsFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$ShipDesigns", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryShipDesignsFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$Heroes", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryHeroesFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$ColonizedStarSystems", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryColonizedStarSystemsFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$HomeColonizedStarSystem", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryHomeColonizedStarSystemFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$HomeStarSystem", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryHomeStarSystemFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$StartingNode", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryStartingNodeFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$ActiveLaws", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryActiveLawsFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$TradeCompanies", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryTradeCompaniesFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$FactionName", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryFactionNameFromEmpire));
		this.Engine.RegisterParametizedEnumerable<MajorEmpire>("$RevealedNodePercentage", new Engine.ParametizedEnumerable<MajorEmpire>(this.QueryRevealedNodePercentageFromEmpire));
		// MinorEmpire gets only a subset of the MajorEmpire step names. $Heroes, $ActiveLaws,
		// $TradeCompanies and $RevealedNodePercentage are registered for MajorEmpire alone.
		this.Engine.RegisterParametizedEnumerable<MinorEmpire>("$HomeStarSystem", new Engine.ParametizedEnumerable<MinorEmpire>(this.QueryHomeStarSystemFromMinorEmpire));
		this.Engine.RegisterParametizedEnumerable<MinorEmpire>("$StartingNode", new Engine.ParametizedEnumerable<MinorEmpire>(this.QueryStartingNodeFromMinorEmpire));
		this.Engine.RegisterParametizedEnumerable<MinorEmpire>("$Fleets", new Engine.ParametizedEnumerable<MinorEmpire>(this.QueryFleetsFromMinorEmpire));
		this.Engine.RegisterParametizedEnumerable<MinorEmpire>("$ShipDesigns", new Engine.ParametizedEnumerable<MinorEmpire>(this.QueryShipDesignsFromMinorEmpire));
		this.Engine.RegisterParametizedEnumerable<MinorEmpire>("$ColonizedStarSystems", new Engine.ParametizedEnumerable<MinorEmpire>(this.QueryColonizedStarSystemsFromMinorEmpire));
		this.Engine.RegisterParametizedEnumerable<MinorEmpire>("$HomeColonizedStarSystem", new Engine.ParametizedEnumerable<MinorEmpire>(this.QueryHomeColonizedStarSystemFromMinorEmpire));
		this.Engine.RegisterParametizedEnumerable<MinorEmpire>("$FactionName", new Engine.ParametizedEnumerable<MinorEmpire>(this.QueryFactionNameFromMinorEmpire));
		// PirateEmpire has a single step, to its colonized star systems.
		this.Engine.RegisterParametizedEnumerable<PirateEmpire>("$ColonizedStarSystems", new Engine.ParametizedEnumerable<PirateEmpire>(this.QueryColonizedStarSystemsFromPirateEmpire));
		// Steps from a colonized star system lead to its planets, its underlying star system node,
		// its hangar and its GUID. From there, the Planet and Hangar steps below can continue the
		// chain.
		this.Engine.RegisterParametizedEnumerable<ColonizedStarSystem>("$ColonizedPlanets", new Engine.ParametizedEnumerable<ColonizedStarSystem>(this.QueryColonizedPlanetsFromColonizedStarSystem));
		this.Engine.RegisterParametizedEnumerable<ColonizedStarSystem>("$StarSystem", new Engine.ParametizedEnumerable<ColonizedStarSystem>(this.QueryStarSystemNodeFromColonizedStarSystem));
		this.Engine.RegisterParametizedEnumerable<ColonizedStarSystem>("$Hangar", new Engine.ParametizedEnumerable<ColonizedStarSystem>(this.QueryHangarFromColonizedStarSystem));
		// "$GUID" is registered separately for each concrete type that supports it: colonized
		// system, star system node, special node, planet, fleet, hero, curiosity and ship. No
		// shared registration covers every entity type.
		this.Engine.RegisterParametizedEnumerable<ColonizedStarSystem>("$GUID", new Engine.ParametizedEnumerable<ColonizedStarSystem>(this.QueryGUIDFromColonizedStarSystem));
		this.Engine.RegisterParametizedEnumerable<ColonizedPlanet>("$Planet", new Engine.ParametizedEnumerable<ColonizedPlanet>(this.QueryPlanetFromColonizedPlanet));
		this.Engine.RegisterParametizedEnumerable<Constellation>("$StarSystems", new Engine.ParametizedEnumerable<Constellation>(this.QueryStarSystemsFromConstellation));
		this.Engine.RegisterParametizedEnumerable<Constellation>("$SpecialNodes", new Engine.ParametizedEnumerable<Constellation>(this.QuerySpecialNodesFromConstellation));
		this.Engine.RegisterParametizedEnumerable<Constellation>("$GameNodes", new Engine.ParametizedEnumerable<Constellation>(this.QueryGameNodesFromConstellation));
		// Star system nodes can go up to their constellation or across to neighbouring nodes, as
		// well as down to planets. "$AnyPlanet" is a separate step from "$Planets" with its own
		// method.
		this.Engine.RegisterParametizedEnumerable<StarSystemNode>("$Constellation", new Engine.ParametizedEnumerable<StarSystemNode>(this.QueryConstellationFromStarSystemNode));
		this.Engine.RegisterParametizedEnumerable<StarSystemNode>("$Planets", new Engine.ParametizedEnumerable<StarSystemNode>(this.QueryPlanetsFromStarSystemNode));
		this.Engine.RegisterParametizedEnumerable<StarSystemNode>("$AnyPlanet", new Engine.ParametizedEnumerable<StarSystemNode>(this.QueryAnyPlanetFromStarSystemNode));
		this.Engine.RegisterParametizedEnumerable<StarSystemNode>("$Neighbours", new Engine.ParametizedEnumerable<StarSystemNode>(this.QueryNeighboursFromStarSystemNode));
		this.Engine.RegisterParametizedEnumerable<StarSystemNode>("$GUID", new Engine.ParametizedEnumerable<StarSystemNode>(this.QueryGUIDFromStarSystemNode));
		this.Engine.RegisterParametizedEnumerable<GameNode>("$Constellation", new Engine.ParametizedEnumerable<GameNode>(this.QueryConstellationFromGameNode));
		this.Engine.RegisterParametizedEnumerable<SpecialNode>("$Category", new Engine.ParametizedEnumerable<SpecialNode>(this.QueryCategoryFromSpecialNode));
		this.Engine.RegisterParametizedEnumerable<SpecialNode>("$GUID", new Engine.ParametizedEnumerable<SpecialNode>(this.QueryGUIDFromSpecialNode));
		this.Engine.RegisterParametizedEnumerable<Planet>("$Curiosities", new Engine.ParametizedEnumerable<Planet>(this.QueryCuriositiesFromPlanet));
		this.Engine.RegisterParametizedEnumerable<Planet>("$GUID", new Engine.ParametizedEnumerable<Planet>(this.QueryGUIDFromPlanet));
		// Both Hangar and Fleet expose "$Ships", each through its own method, so ships are
		// reachable whether docked in a system or travelling in a fleet.
		this.Engine.RegisterParametizedEnumerable<Hangar>("$Ships", new Engine.ParametizedEnumerable<Hangar>(this.QueryShipsFromHangar));
		this.Engine.RegisterParametizedEnumerable<Fleet>("$Ships", new Engine.ParametizedEnumerable<Fleet>(this.QueryShipsFromFleet));
		this.Engine.RegisterParametizedEnumerable<Fleet>("$GUID", new Engine.ParametizedEnumerable<Fleet>(this.QueryGUIDFromFleet));
		this.Engine.RegisterParametizedEnumerable<Hero>("$Ship", new Engine.ParametizedEnumerable<Hero>(this.QueryHeroShipFromHero));
		this.Engine.RegisterParametizedEnumerable<Hero>("$GUID", new Engine.ParametizedEnumerable<Hero>(this.QueryGUIDFromHero));
		this.Engine.RegisterParametizedEnumerable<Curiosity>("$GUID", new Engine.ParametizedEnumerable<Curiosity>(this.QueryGUIDFromCuriosity));
		// From a ship the chain can reach its design, and from a design its modules and name.
		// FilterShipDesignByModule further down works on the ShipDesign values this produces.
		this.Engine.RegisterParametizedEnumerable<Ship>("$ShipDesign", new Engine.ParametizedEnumerable<Ship>(this.QueryShipDesignFromShip));
		this.Engine.RegisterParametizedEnumerable<Ship>("$GUID", new Engine.ParametizedEnumerable<Ship>(this.QueryGUIDFromShip));
		this.Engine.RegisterParametizedEnumerable<ShipDesign>("$Module", new Engine.ParametizedEnumerable<ShipDesign>(this.QueryModulesFromShipDesign));
		this.Engine.RegisterParametizedEnumerable<ShipDesign>("$Name", new Engine.ParametizedEnumerable<ShipDesign>(this.QueryNameFromShipDesign));
		// Game event steps pull out the places, fleet and named values a triggering event refers
		// to. The root "$GameEvent" supplies that event.
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$StarSystem", new Engine.ParametizedEnumerable<GameEvent>(this.QueryStarSystemFromGameEvent));
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$SpecialNode", new Engine.ParametizedEnumerable<GameEvent>(this.QuerySpecialNodeFromGameEvent));
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$GameNode", new Engine.ParametizedEnumerable<GameEvent>(this.QueryGameNodeFromGameEvent));
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$Planet", new Engine.ParametizedEnumerable<GameEvent>(this.QueryPlanetFromGameEvent));
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$Fleet", new Engine.ParametizedEnumerable<GameEvent>(this.QueryFleetFromGameEvent));
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$PoliticsName", new Engine.ParametizedEnumerable<GameEvent>(this.QueryPoliticsNameFromGameEvent));
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$PopulationAffinity", new Engine.ParametizedEnumerable<GameEvent>(this.QueryPopulationAffinityFromGameEvent));
		this.Engine.RegisterParametizedEnumerable<GameEvent>("$ResourceName", new Engine.ParametizedEnumerable<GameEvent>(this.QueryResourceNameFromGameEvent));
		// The only step keyed on a bare ulong: it turns a numeric GUID back into an entity through
		// QueryEntityFromGuid.
		this.Engine.RegisterParametizedEnumerable<ulong>("$Entity", new Engine.ParametizedEnumerable<ulong>(this.QueryEntityFromGuid));
		// Droppable wrappers are unwrapped by type: "$Value" for the string and integer
		// droppables, "$Name" or "$Quantity" for references and resources.
		this.Engine.RegisterParametizedEnumerable<DroppableString>("$Value", new Engine.ParametizedEnumerable<DroppableString>(this.QueryStringFromStringDroppable));
		this.Engine.RegisterParametizedEnumerable<DroppableInteger>("$Value", new Engine.ParametizedEnumerable<DroppableInteger>(this.QueryIntFromIntDroppable));
		this.Engine.RegisterParametizedEnumerable<DroppableReferenceTechnology>("$Name", new Engine.ParametizedEnumerable<DroppableReferenceTechnology>(this.QueryNameFromTechnologyReference));
		this.Engine.RegisterParametizedEnumerable<DroppableReferenceHero>("$Name", new Engine.ParametizedEnumerable<DroppableReferenceHero>(this.QueryNameFromHeroReference));
		this.Engine.RegisterParametizedEnumerable<DroppableResource>("$Name", new Engine.ParametizedEnumerable<DroppableResource>(this.QueryNameFromDroppableResource));
		this.Engine.RegisterParametizedEnumerable<DroppableResource>("$Quantity", new Engine.ParametizedEnumerable<DroppableResource>(this.QueryQuantityFromDroppableResource));
		// "$LocalizedName" is registered for many entity types and also for int, float and string.
		// That lets a query turn plain numbers and text, not only entities, into display text
		// through a matching method.
		this.Engine.RegisterParametizedEnumerable<Constellation>("$LocalizedName", new Engine.ParametizedEnumerable<Constellation>(this.QueryLocalizedNameFromConstellation));
		this.Engine.RegisterParametizedEnumerable<Curiosity>("$LocalizedName", new Engine.ParametizedEnumerable<Curiosity>(this.QueryLocalizedNameFromCuriosity));
		this.Engine.RegisterParametizedEnumerable<Hero>("$LocalizedName", new Engine.ParametizedEnumerable<Hero>(this.QueryLocalizedNameFromHero));
		this.Engine.RegisterParametizedEnumerable<Empire>("$LocalizedName", new Engine.ParametizedEnumerable<Empire>(this.QueryLocalizedNameFromEmpire));
		this.Engine.RegisterParametizedEnumerable<ShipDesign>("$LocalizedName", new Engine.ParametizedEnumerable<ShipDesign>(this.QueryLocalizedNameFromShipDesign));
		this.Engine.RegisterParametizedEnumerable<StarSystemNode>("$LocalizedName", new Engine.ParametizedEnumerable<StarSystemNode>(this.QueryLocalizedNameFromStarSystem));
		this.Engine.RegisterParametizedEnumerable<ColonizedStarSystem>("$LocalizedName", new Engine.ParametizedEnumerable<ColonizedStarSystem>(this.QueryLocalizedNameFromColonizedStarSystem));
		this.Engine.RegisterParametizedEnumerable<Planet>("$LocalizedName", new Engine.ParametizedEnumerable<Planet>(this.QueryLocalizedNameFromPlanet));
		this.Engine.RegisterParametizedEnumerable<Fleet>("$LocalizedName", new Engine.ParametizedEnumerable<Fleet>(this.QueryLocalizedNameFromFleet));
		this.Engine.RegisterParametizedEnumerable<ActiveLaw>("$LocalizedName", new Engine.ParametizedEnumerable<ActiveLaw>(this.QueryLocalizedNameFromActiveLaw));
		this.Engine.RegisterParametizedEnumerable<TradingCompany>("$LocalizedName", new Engine.ParametizedEnumerable<TradingCompany>(this.QueryLocalizedNameFromTradeCompany));
		this.Engine.RegisterParametizedEnumerable<int>("$LocalizedName", new Engine.ParametizedEnumerable<int>(this.QueryLocalizedNameFromInt));
		this.Engine.RegisterParametizedEnumerable<float>("$LocalizedName", new Engine.ParametizedEnumerable<float>(this.QueryLocalizedNameFromFloat));
		this.Engine.RegisterParametizedEnumerable<DroppableResource>("$LocalizedName", new Engine.ParametizedEnumerable<DroppableResource>(this.QueryLocalizedNameFromDroppableResource));
		this.Engine.RegisterParametizedEnumerable<DroppableReferenceTechnology>("$LocalizedName", new Engine.ParametizedEnumerable<DroppableReferenceTechnology>(this.QueryLocalizedNameFromDroppableTechnology));
		this.Engine.RegisterParametizedEnumerable<string>("$LocalizedName", new Engine.ParametizedEnumerable<string>(this.QueryLocalizedNameFromString));
		// Filters have no name. Each is keyed by the pair of a filter definition type and the
		// element type it tests. Both prerequisite kinds are registered three times, for
		// SimulationObject, SimulationObjectWrapper and ISimulationObjectProvider, so a query can
		// test any of these three element types.
		this.Engine.RegisterParametizedFilter<PathPrerequisite, SimulationObject>(new Engine.ParametizedFilter<PathPrerequisite, SimulationObject>(this.FilterSimulationObjectByPathPrerequisite));
		this.Engine.RegisterParametizedFilter<PathPrerequisite, SimulationObjectWrapper>(new Engine.ParametizedFilter<PathPrerequisite, SimulationObjectWrapper>(this.FilterSimulationObjectWrapperByPathPrerequisite));
		this.Engine.RegisterParametizedFilter<PathPrerequisite, ISimulationObjectProvider>(new Engine.ParametizedFilter<PathPrerequisite, ISimulationObjectProvider>(this.FilterSimulationObjectProviderByPathPrerequisite));
		this.Engine.RegisterParametizedFilter<InterpreterPrerequisite, SimulationObject>(new Engine.ParametizedFilter<InterpreterPrerequisite, SimulationObject>(this.FilterSimulationObjectByInterpreterPrerequisite));
		this.Engine.RegisterParametizedFilter<InterpreterPrerequisite, SimulationObjectWrapper>(new Engine.ParametizedFilter<InterpreterPrerequisite, SimulationObjectWrapper>(this.FilterSimulationObjectWrapperByInterpreterPrerequisite));
		this.Engine.RegisterParametizedFilter<InterpreterPrerequisite, ISimulationObjectProvider>(new Engine.ParametizedFilter<InterpreterPrerequisite, ISimulationObjectProvider>(this.FilterSimulationObjectProviderByInterpreterPrerequisite));
		// Game-specific filters, each tied to the one element type its definition applies to, such
		// as constellations by distance or star systems by status, curiosity or distance.
		this.Engine.RegisterParametizedFilter<QuestFilterConstellationByDistance, Constellation>(new Engine.ParametizedFilter<QuestFilterConstellationByDistance, Constellation>(this.FilterConstellationByDistance));
		this.Engine.RegisterParametizedFilter<QuestFilterSystemByStatus, StarSystemNode>(new Engine.ParametizedFilter<QuestFilterSystemByStatus, StarSystemNode>(this.FilterSystemByStatus));
		this.Engine.RegisterParametizedFilter<QuestFilterSystemByCuriosity, StarSystemNode>(new Engine.ParametizedFilter<QuestFilterSystemByCuriosity, StarSystemNode>(this.FilterSystemByCuriosity));
		this.Engine.RegisterParametizedFilter<QuestFilterPlanetByCuriosity, Planet>(new Engine.ParametizedFilter<QuestFilterPlanetByCuriosity, Planet>(this.FilterPlanetByCuriosity));
		this.Engine.RegisterParametizedFilter<QuestFilterSystemByDistance, StarSystemNode>(new Engine.ParametizedFilter<QuestFilterSystemByDistance, StarSystemNode>(this.FilterSystemByDistance));
		this.Engine.RegisterParametizedFilter<QuestFilterShipDesignByModule, ShipDesign>(new Engine.ParametizedFilter<QuestFilterShipDesignByModule, ShipDesign>(this.FilterShipDesignByModule));
		// FilterDifferentEntity works on IGameEntity, and FilterSameString on plain strings,
		// unlike the concrete element types of the other filters.
		this.Engine.RegisterParametizedFilter<QuestFilterDifferentEntity, IGameEntity>(new Engine.ParametizedFilter<QuestFilterDifferentEntity, IGameEntity>(this.FilterDifferentEntity));
		this.Engine.RegisterParametizedFilter<QuestFilterByStringValue, string>(new Engine.ParametizedFilter<QuestFilterByStringValue, string>(this.FilterSameString));
		// Sorters are keyed like filters, by a sorter definition type plus an element type, and
		// bound to a method that orders the sequence.
		this.Engine.RegisterParametizedSorter<QuestSorterConstellationByDistance, Constellation>(new Engine.ParametizedSorter<QuestSorterConstellationByDistance, Constellation>(this.SortConstellationByDistance));
		this.Engine.RegisterParametizedSorter<QuestSorterSystemByDistance, StarSystemNode>(new Engine.ParametizedSorter<QuestSorterSystemByDistance, StarSystemNode>(this.SortSystemByDistance));
		this.Engine.RegisterParametizedSorter<QuestSorterSystemByQuestNodeRank, StarSystemNode>(new Engine.ParametizedSorter<QuestSorterSystemByQuestNodeRank, StarSystemNode>(this.SortSystemByQuestNodeRank));
		// SortRemovePlanetsOfSameSystem is registered through the sorter slot for Planet, so the
		// Engine treats it as a sorter.
		this.Engine.RegisterParametizedSorter<QuestSorterRemovePlanetsOfSameSystem, Planet>(new Engine.ParametizedSorter<QuestSorterRemovePlanetsOfSameSystem, Planet>(this.SortRemovePlanetsOfSameSystem));
		// Serializers map the runtime type of a quest variable's value to the method that writes
		// it. The NullValue entry handles variables that hold no value. The serializer list is
		// separate from the Engine, registered on the manager itself.
		this.RegisterSerializer<QuestVariable.NullValue>(new QuestManager.VariableSerializer(this.SerializeNullValue));
		this.RegisterSerializer<int>(new QuestManager.VariableSerializer(this.SerializeInt));
		this.RegisterSerializer<float>(new QuestManager.VariableSerializer(this.SerializeFloat));
		this.RegisterSerializer<string>(new QuestManager.VariableSerializer(this.SerializeString));
		this.RegisterSerializer<bool>(new QuestManager.VariableSerializer(this.SerializeBool));
		this.RegisterSerializer<ulong>(new QuestManager.VariableSerializer(this.SerializeULong));
		this.RegisterSerializer<StaticString>(new QuestManager.VariableSerializer(this.SerializeStaticString));
		// IEnumerable, ISerializable and GameEntityGUID are registered alongside the primitive
		// types, so collections, self-serializing objects and entity ids each get their own
		// writer.
		this.RegisterSerializer<IEnumerable>(new QuestManager.VariableSerializer(this.SerializeEnumerable));
		this.RegisterSerializer<ISerializable>(new QuestManager.VariableSerializer(this.SerializeSerializable));
		this.RegisterSerializer<GameEntityGUID>(new QuestManager.VariableSerializer(this.SerializeGUID));
		this.RegisterSerializer<Galaxy>(new QuestManager.VariableSerializer(this.SerializeGalaxy));
		// The session service result is used without a null check, and the hosting flag is read
		// once here. isHosting keeps that value until something assigns it again.
		ISessionService sessionService = Services.GetService<ISessionService>();
		this.isHosting = sessionService.Session.IsHosting;
		// Quest events are registered last, once the Engine, State, serializers and hosting flag
		// are all set.
		this.RegisterQuestEvents();
		yield break;
	}

	/// <summary>
	/// Undoes BindServices' two registrations. Unlike binding, this class's removals run before the
	/// base call. Engine, State and the serializers are left as they are.
	/// </summary>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// Fails fast on a null container before any RemoveService call is attempted on it.
		global::Game.AssertNotNull(serviceContainer);
		serviceContainer.RemoveService<IQuestManagementService>();
		serviceContainer.RemoveService<IQuestRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	/// <summary>
	/// Second startup coroutine. It runs the base ignition, then fills the definition database
	/// fields, resolves dependent services and ends by calling DiscriminateQuests.
	/// </summary>
	public override IEnumerator Ignite(IServiceContainer serviceContainer)
	{
		yield return base.Ignite(serviceContainer);
		// Each database lookup logs an error on a null result and carries on. The field stays
		// null, so later code reading it has to handle the missing database itself.
		this.QuestDefinitions = Databases.GetDatabase<QuestDefinition>(false);
		if (this.QuestDefinitions == null)
		{
			Diagnostics.LogError("Failed to retrieve the database of quest definitions.");
		}
		this.TutorialDefinitions = Databases.GetDatabase<TutorialDefinition>(false);
		if (this.TutorialDefinitions == null)
		{
			Diagnostics.LogError("Failed to retrieve the database of tutorial definitions.");
		}
		this.QuestTriggeringProbabilityDefinitions = Databases.GetDatabase<QuestTriggeringProbabilityDefinition>(false);
		if (this.QuestTriggeringProbabilityDefinitions == null)
		{
			Diagnostics.LogError("Failed to retrieve the database of QuestTriggeringProbabilityDefinition.");
		}
		this.QuestTriggeringMutualExclusionDefinitions = Databases.GetDatabase<QuestTriggeringMutualExclusionDefinition>(false);
		if (this.QuestTriggeringMutualExclusionDefinitions == null)
		{
			Diagnostics.LogError("Failed to retrieve the database of QuestTriggeringMutualExclusionDefinition.");
		}
		this.Droplists = Databases.GetDatabase<Droplist>(false);
		if (this.Droplists == null)
		{
			Diagnostics.LogError("Failed to retrieve the database of droplists.");
		}
		// These services are held through weak references from GetServiceWeakRef rather than
		// direct service references. All five are asserted non-null only after the session hook
		// below.
		this.playerControllerRepositoryService = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		// The manager looks up IQuestManagementService here, which BindServices registered as this
		// same instance.
		this.questManagementService = Services.GetServiceWeakRef<IQuestManagementService>();
		this.positioningService = Services.GetServiceWeakRef<IPositioningService>();
		// The session service is asserted, but its Session is cast with "as". A session of another
		// type therefore quietly skips the game server hook.
		ISessionService sessionService = Services.GetService<ISessionService>();
		global::Game.AssertNotNull(sessionService);
		Session session = sessionService.Session as Session;
		// GameServer_StateChange is attached only when there is a concrete Session with a
		// GameServer. Without one, no game server state change reaches this manager.
		if (session != null && session.GameServer != null)
		{
			session.GameServer.StateChange += this.GameServer_StateChange;
		}
		// These asserts run after the event subscription, so a missing service is reported only
		// once the handler is already attached.
		global::Game.AssertNotNull(this.playerControllerRepositoryService);
		global::Game.AssertNotNull(this.gameEntityRepositoryService);
		global::Game.AssertNotNull(this.endTurnService);
		global::Game.AssertNotNull(this.questManagementService);
		global::Game.AssertNotNull(this.positioningService);
		// Runs last, after every database field and service reference above has been assigned.
		this.DiscriminateQuests();
		yield break;
	}
}
