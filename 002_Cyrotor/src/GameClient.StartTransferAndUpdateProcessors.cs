/*
 * Order processors that each check an incoming order, resolve the services, databases and entities
 * it names, and apply one change to the game state, such as starting an event or minigame, moving
 * points or manpower, or editing star system improvements. Each is an iterator that never yields a
 * value, so its whole body runs on the first MoveNext call, and a failed check simply ends the
 * iteration with yield break. They share the static Services and Databases lookups and
 * this.Game.Empires. Most failures are written to Diagnostics with Order.LogFlags or to
 * Game.LogError. Some lookups are only asserted, and the encounter setup processor returns without
 * logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Unity.Event;
using Cyrotor;

public partial class GameClient :
    GameInterface,
    IGameClient,
    IGameInterface,
    IDisposable
{
    /// <summary>
    /// Looks up the marketplace event definition by order.EventName and hands it, with
    /// order.Duration, to the trading management service. An unknown name logs an error and starts
    /// nothing.
    /// </summary>
    private IEnumerator StartMarketplaceEventProcessor(OrderStartMarketplaceEvent order)
    {
        Game.AssertNotNull(order);
        order.Log();

        IDatabase<MarketplaceEventDefinition> marketplaceEventDefinitionDatabase = Databases.GetDatabase<MarketplaceEventDefinition>(false);
        Game.AssertNotNull(marketplaceEventDefinitionDatabase);

        MarketplaceEventDefinition marketplaceEventDefinition;
        if (!marketplaceEventDefinitionDatabase.TryGetValue(order.EventName, out marketplaceEventDefinition))
        {
            Diagnostics.LogError(
                    Order.LogFlags,
                    "[{0}] {1} processor failed: Could not retrieve MarketplaceEventDefinition {2}",
                    this.GetType(),
                    order.GetType(),
                    order.EventName);
            yield break;
        }

        var tradingManagementService = Services.GetService<ITradingManagementService>();
        Game.AssertNotNull(tradingManagementService);
        tradingManagementService.StartMarketplaceEvent(marketplaceEventDefinition, order.Duration);
    }

    /// <summary>
    /// Checks three fields in a fixed order: a valid MinigameGUID, a non-empty DefinitionName, and
    /// non-null NodePositions. Only then is the definition looked up and the minigame started, so a
    /// bad order reaches neither the database nor the service. An empty NodePositions collection
    /// passes, because only null is rejected.
    /// </summary>
    private IEnumerator StartMinigameProcessor(OrderStartMinigame order)
    {
        Game.AssertNotNull(order);
        order.Log();

        if (!order.MinigameGUID.IsValid)
        {
            Diagnostics.LogError(
                    Order.LogFlags,
                    "[{0}] {1} processor failed: Invalid MinigameGUID",
                    this.GetType(),
                    order.GetType());
            yield break;
        }

        if (StaticString.IsNullOrEmpty(order.DefinitionName))
        {
            Diagnostics.LogError(
                    Order.LogFlags,
                    "[{0}] {1} processor failed: Invalid DefinitionName",
                    this.GetType(),
                    order.GetType());
            yield break;
        }

        if (order.NodePositions == null)
        {
            Diagnostics.LogError(
                    Order.LogFlags,
                    "[{0}] {1} processor failed: Invalid NodePositions",
                    this.GetType(),
                    order.GetType());
            yield break;
        }

        IDatabase<MinigameDefinition> minigameDefinitionDatabase = Databases.GetDatabase<MinigameDefinition>(false);
        Game.AssertNotNull(minigameDefinitionDatabase);

        MinigameDefinition definition;
        if (!minigameDefinitionDatabase.TryGetValue(order.DefinitionName, out definition))
        {
            Diagnostics.LogError(
                    Order.LogFlags,
                    "[{0}] {1} processor failed: Could not retrieve MinigameDefinition {2}",
                    this.GetType(),
                    order.GetType(),
                    order.DefinitionName);
            yield break;
        }

        var minigameManagementService = Services.GetService<IMinigamesManagementService>();
        Game.AssertNotNull(minigameManagementService);
        minigameManagementService.StartMinigame(order.MinigameGUID, definition, order.NodePositions);
    }

    /// <summary>
    /// Stores a group setup on one encounter group. Unlike the other processors, every rejection
    /// here ends silently, with no log entry.
    /// </summary>
    private IEnumerator SubmitEncounterGroupSetupProcessor(OrderSubmitEncounterGroupSetup order)
    {
        var repository = Services.GetService<IEncounterRepositoryService>();
        if (repository == null)
        {
            yield break;
        }

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        Encounter encounter = null;
        if (!repository.TryGetValue(order.EncounterGUID, out encounter))
        {
            yield break;
        }

        // GroupIndex must lie in 0 to Groups.Length - 1. With three groups, index 2 is accepted
        // and index 3 or -1 ends the processor.
        if (order.GroupIndex < 0 || order.GroupIndex >= encounter.Groups.Length)
        {
            yield break;
        }

        if (order.GroupSetup == null)
        {
            yield break;
        }

        EncounterGroup group = encounter.Groups[order.GroupIndex];
        // Once a group's setup has been validated, any later submission for that group is ignored.
        if (group.HasSetupBeenValidated)
        {
            yield break;
        }

        // The affordability check runs before the initial/final branch, so both kinds of setup
        // must pass it.
        if (group.CanAffordPlay(order.GroupSetup.PlayDefinition) == false)
        {
            yield break;
        }

        // An initial setup is only stored. Only a final setup goes on to SetFinalSetup and then
        // ParseSetup, which also receives the whole encounter.
        if (order.IsInitialSetup)
        {
            group.SetInitialSetup(order.GroupSetup);
            yield break;
        }

        group.SetFinalSetup(order.GroupSetup);
        group.ParseSetup(order.GroupSetup, encounter);
    }

    /// <summary>
    /// Because this is an iterator, the ArgumentNullException for a null order is thrown on the
    /// first MoveNext, not when the method is called. EmpireIndex is used directly to index
    /// Empires.
    /// </summary>
    private IEnumerator SwitchFactionProcessor(OrderSwitchFaction order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }

        order.Log();

        if (StaticString.IsNullOrEmpty(order.FactionName))
        {
            Game.LogError("Order processor failed because the FactionName is not valid.");
            yield break;
        }

        this.Game.Empires[order.EmpireIndex].SwitchFaction(order.FactionName, true);
    }

    /// <summary>
    /// Adds order.LocalManpower to the current stock of each entity in order.GUIDs. For example, a
    /// stock of 10 with LocalManpower 5 becomes 15, and a negative amount lowers it. The loop stops
    /// at the first invalid GUID, missing entity or entity that is not an ILocalManpowerHolder.
    /// Entities already handled keep their change: with GUIDs A, B, C and B invalid, A is updated
    /// and C is not. An empty array changes nothing.
    /// </summary>
    private IEnumerator TransferLocalManpowerProcessor(OrderTransferLocalManpower order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Order.LogFlags, "The game entity repository cannot be found");
            yield break;
        }

        if (order.GUIDs == null)
        {
            Diagnostics.LogError(Order.LogFlags, "The order GUID array is null");
            yield break;
        }

        for (int i = 0; i < order.GUIDs.Length; i++)
        {
            GameEntityGUID entityGUID = order.GUIDs[i];
            if (!entityGUID.IsValid)
            {
                Diagnostics.LogError(Order.LogFlags, "The GUID is invalid");
                yield break;
            }

            IGameEntity entity;
            if (!gameEntityRepositoryService.TryGetValue(entityGUID, out entity))
            {
                Diagnostics.LogError(Order.LogFlags, "The entity#{0} is not in the repository", entityGUID);
                yield break;
            }

            ILocalManpowerHolder localManpowerHolder = entity as ILocalManpowerHolder;
            if (localManpowerHolder == null)
            {
                Diagnostics.LogError(Order.LogFlags, "The entity#{0} is not a ILocalManpowerHolder. Type: {1}", entityGUID, entity.GetType().ToString());
                yield break;
            }

            // The new stock is read and written back in one step per entity, so the same entity
            // listed twice receives the amount twice.
            localManpowerHolder.SetLocalManpowerStock(localManpowerHolder.GetLocalManpowerStock() + order.LocalManpower);
        }
    }

    /// <summary>
    /// Follows the chain from war instance to the war group holding the empire, then to that
    /// empire's WarEmpire, and transfers order.WarPoints tagged with order.Source. A missing link
    /// logs and stops, except the WarEmpire itself, which is only asserted.
    /// </summary>
    private IEnumerator TransferWarPointsProcessor(OrderTransferWarPoints order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }

        order.Log();

        if (!order.WarInstanceGUID.IsValid)
        {
            Game.LogError("Order processor failed because the GUID is not valid.");
            yield break;
        }

        var diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
        Game.AssertNotNull(diplomaticWarRepositoryService);

        WarInstance warInstance = null;
        if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
        {
            Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", order.WarInstanceGUID);
            yield break;
        }

        // The predicate selects a group whose Contains is true for the ordering empire. A null
        // result means the empire takes no part in this war.
        WarGroup warGroup = warInstance.GetWarGroup(wg => wg.Contains(order.EmpireIndex));
        if (warGroup == null)
        {
            Game.LogError("Order processor failed because the war instance #{0} does not contains the empire #{1}.", order.WarInstanceGUID, order.EmpireIndex);
            yield break;
        }

        WarEmpire warEmpire = warGroup.GetWarEmpire(order.EmpireIndex);
        Game.AssertNotNull(warEmpire);
        warEmpire.TransferWarPoints(order.WarPoints, order.Source);
    }

    /// <summary>
    /// Raises one population event notification for an empire and a context entity, carrying every
    /// population event definition named in the order.
    /// </summary>
    private IEnumerator TriggerPopulationEventProcessor(OrderTriggerPopulationEvent order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Order.LogFlags, "The game entity repository cannot be found");
            yield break;
        }

        if (!order.ContextGUID.IsValid)
        {
            Diagnostics.LogError(Order.LogFlags, "The context GUID is not valid");
            yield break;
        }

        IGameEntity entity = null;
        if (!gameEntityRepositoryService.TryGetValue(order.ContextGUID, out entity))
        {
            Diagnostics.LogError(Order.LogFlags, "The entity with context GUID {0} cannot be found", order.ContextGUID);
            yield break;
        }

        // With four empires, indices 0 to 3 are accepted. The check comes before the definitions
        // are resolved, so a bad index never touches the database.
        if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
        {
            Diagnostics.LogError(Order.LogFlags, "The empire index is not valid");
            yield break;
        }

        IDatabase<PopulationEventDefinition> populationEventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
        if (populationEventDatabase == null)
        {
            Diagnostics.LogError(Order.LogFlags, "The population event database cannot be found");
            yield break;
        }

        // The result array has the same length and order as the names. Any missing name ends the
        // processor before Notify, so the event is sent with all definitions or not at all. An
        // empty name list yields an empty array, and the event is still sent.
        PopulationEventDefinition[] populationEventDefinitions = new PopulationEventDefinition[order.PopulationEventDefinitions.Length];
        for (int i = 0; i < order.PopulationEventDefinitions.Length; i++)
        {
            PopulationEventDefinition populationEventDefinition = null;
            if (!populationEventDatabase.TryGetValue(order.PopulationEventDefinitions[i], out populationEventDefinition))
            {
                Diagnostics.LogError(Order.LogFlags, "The population event named {0} cannot be found", order.PopulationEventDefinitions[i]);
                yield break;
            }

            populationEventDefinitions[i] = populationEventDefinition;
        }

        var eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventTriggerPopulationEvent(this.Game.Empires[order.EmpireIndex], entity, populationEventDefinitions));
    }

    /// <summary>
    /// Removes the listed improvements from a colonized star system first, then creates and adds
    /// new ones. A removal that fails or a new element that cannot be built is logged and skipped,
    /// so the order can partly succeed.
    /// </summary>
    private IEnumerator UpdateAutoImprovementsProcessor(OrderUpdateAutoImprovements order)
    {
        Game.AssertNotNull(order);
        order.Log();

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        ColonizedStarSystem colonizedStarSystem;
        // A GUID that is missing, or that does not resolve to a ColonizedStarSystem, ends the
        // processor before any removal.
        if (!gameEntityRepositoryService.TryGetValue(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogError(
                    Order.LogFlags,
                    "[{0}] {1} processor failed: Could not retrieve entity #{2}",
                    this.GetType(),
                    order.GetType(),
                    order.ColonizedStarSystemGUID);
            yield break;
        }

        // A failed removal only logs a warning and moves on to the next GUID.
        foreach (GameEntityGUID gameEntityGUID in order.StarSystemImprovementsGuidToRemove)
        {
            if (!colonizedStarSystem.RemoveStarSystemImprovement(gameEntityGUID, true))
            {
                Diagnostics.LogWarning(
                        Order.LogFlags,
                        "[{0}] {1} processor skipped improvement #{2}",
                        this.GetType(),
                        order.GetType(),
                        gameEntityGUID);
            }
        }

        // The two add arrays are parallel: the element named at index i is created with the GUID
        // at index i, so they must have equal lengths.
        Game.Assert(order.StarSystemImprovementsGuidToAdd.Length == order.StarSystemImprovementsToAdd.Length);

        // The agency comes from the star system's own empire and is used for both creating and
        // adding each improvement.
        var departmentOfTheInterior = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        var industryConstructibleElements = Databases.GetDatabase<IndustryConstructibleElement>(false);
        for (int i = 0; i < order.StarSystemImprovementsToAdd.Length; i++)
        {
            // GetValue is expected to return null for an unknown name. That case is logged, and
            // the loop continues with the next entry.
            IndustryConstructibleElement industryConstructibleElement = industryConstructibleElements.GetValue(order.StarSystemImprovementsToAdd[i]);
            if (industryConstructibleElement == null)
            {
                Diagnostics.LogError(
                        Order.LogFlags,
                        "[{0}] {1} processor failed: Could not retrieve IndustryConstructibleElement '{2}'",
                        this.GetType(),
                        order.GetType(),
                        order.StarSystemImprovementsToAdd[i]);
                continue;
            }

            StarSystemImprovement starSystemImprovement = departmentOfTheInterior.CreateStarSystemImprovement(
                    industryConstructibleElement,
                    order.StarSystemImprovementsGuidToAdd[i],
                    colonizedStarSystem);
            if (starSystemImprovement == null)
            {
                Diagnostics.LogError(
                        Order.LogFlags,
                        "[{0}] {1} processor failed: StarSystemImprovement creation failed.",
                        this.GetType(),
                        order.GetType());
                continue;
            }

            departmentOfTheInterior.AddStarSystemImprovement(colonizedStarSystem, starSystemImprovement, true);
        }
    }

    /// <summary>
    /// Fetches the coordination request by GUID and replaces its galaxy position and message. The
    /// repository and the request are only asserted, not checked.
    /// </summary>
    private IEnumerator UpdateCoordinationRequestProcessor(OrderUpdateCoordinationRequest order)
    {
        Game.AssertNotNull(order);
        order.Log();

        Empire empire = this.Game.Empires[order.EmpireIndex];
        var coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
        Game.AssertNotNull(coordinationRequestRepositoryService);
        CoordinationRequest coordinationRequest = coordinationRequestRepositoryService.GetCoordinationRequest(order.CoordinationRequestGUID);
        Game.AssertNotNull(coordinationRequest);
        coordinationRequestRepositoryService.UpdateCoordinationRequest(coordinationRequest, order.NewGalaxyPosition, order.NewMessage);

        // Without any yield statement this method would not be an iterator and would have to
        // return an IEnumerator itself. This yield break keeps it an iterator that finishes on its
        // first MoveNext.
        yield break;
    }

    /// <summary>
    /// Passes the whole order to the AI term feedback repository control, which does all the
    /// processing. No null check or logging is done here.
    /// </summary>
    private IEnumerator UpdateAIDiplomacyTermFeedbackProcessor(OrderUpdateAIDiplomacyTermFeedback order)
    {

        IAITermFeedbackRepositoryControl AITermFeedbackRepositoryControl = Services.GetService<IAITermFeedbackRepositoryControl>();
        AITermFeedbackRepositoryControl.Process(order);

        yield break;
    }

    /// <summary>
    /// Sets the same DustGlobalProduction base value on every MajorEmpire, so all major empires
    /// share one figure after the order.
    /// </summary>
    private IEnumerator UpdateDustInflationProcessor(OrderUpdateDustInflation order)
    {
        Game.AssertNotNull(order);
        order.Log();

        for (int i = 0; i < this.Game.Empires.Length; i++)
        {
            // Empires of any other type fail this cast and are skipped, so their dust production
            // is left unchanged.
            MajorEmpire empire = this.Game.Empires[i] as MajorEmpire;
            if (empire == null)
            {
                continue;
            }

            empire.SetPropertyBaseValue(SimulationProperties.Empire.DustGlobalProduction, order.DustGlobalProduction);
            // The empire is refreshed (not silently) after the base value changes.
            empire.Refresh(false);
        }

        yield break;
    }

    /// <summary>
    /// Forwards the ship amounts by name, fleet GUID, ship GUIDs and descriptor names unchanged to
    /// the pirates management service's client-side update.
    /// </summary>
    private IEnumerator UpdatePiratePhantomGarrisonProcessor(OrderUpdatePiratePhantomGarrison order)
    {
        Game.AssertNotNull(order);
        order.Log();

        IPiratesManagementService pirateManagementService = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(pirateManagementService);
        pirateManagementService.ClientUpdatePiratePhantomGarrison(
                order.ShipAmountsByName,
                order.FleetGUID,
                order.ShipGUIDs,
                order.DescriptorNames);
        
        yield break;
    }
}
