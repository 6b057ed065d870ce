/*
 * Runs an empire's guard of one game node. It marks the node's star system as guarded, protects or
 * blockades the colonized systems at the node, takes a share of the trading route income passing
 * through, and intercepts foreign fleets that arrive. Load classifies the systems and hooks fleet
 * and node events. Those events only set three dirty flags, which UpdateValuesIFN consumes on each
 * client update and on a main-state end of turn. It uses them to recompute the node's guard power,
 * orbiting siege power, per-fleet leech properties and per-empire route blockade counts.
 * ClientFinalize strips every effect and resets the node's guard fields.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xna.Simulation;

#endregion

[SerializationVersion(1)]
public class GuardEmpireLocalAction : EmpireLocalAction
{
    /// <summary>
    /// Name of the descriptor placed on the star system node while the guard is active.
    /// </summary>
    public static readonly StaticString GuardedGameNodeDescriptorName = new StaticString("GuardedGameNode");

    /// <summary>
    /// Set when the node's trading route income is refreshed, and at load; it triggers
    /// UpdateTradingRouteLeechSimulation.
    /// </summary>
    private bool simulationDirty;
    /// <summary>
    /// Set when fleet blockade power may have changed; it triggers publishing the guard power on
    /// the node and notifying commerce.
    /// </summary>
    private bool blockadePowerDirty;

    /// <summary>
    /// Systems that currently carry protect or blockade descriptors from this action. RemoveEffects
    /// relies on these lists matching exactly what was applied.
    /// </summary>
    private List<ColonizedStarSystem> protectedSystems = new List<ColonizedStarSystem>();
    private List<ColonizedStarSystem> blockadedSystems = new List<ColonizedStarSystem>();
    /// <summary>
    /// GUIDs of systems already announced with a blockade event. The list is persisted, so
    /// reapplying effects after a load does not announce them again.
    /// </summary>
    private List<GameEntityGUID> systemsForWhichBlockadeEventWasFired = new List<GameEntityGUID>();
    /// <summary>
    /// Scratch incomes reused by each leech update: the total taken at this node, and one fleet's
    /// share of it.
    /// </summary>
    private ResourceIncome leechedIncome = new ResourceIncome();
    private ResourceIncome fleetLeechedIncome = new ResourceIncome();
    /// <summary>
    /// Holds a zero amount for every trading route resource and is rebuilt in Load. Adding it to
    /// each fleet's share makes sure a property is written for every resource, including those with
    /// zero.
    /// </summary>
    private ResourceIncome emptyFleetLeechedIncome = new ResourceIncome();
    /// <summary>
    /// Blockade counts keyed by the index of the empire that owns each route's trading company
    /// headquarters.
    /// </summary>
    private Dictionary<int, RouteBlockadeInfo> routeBlockadeInfos = new Dictionary<int, RouteBlockadeInfo>();
    /// <summary>
    /// Starts dirty so that the first update sets the orbiting power.
    /// </summary>
    private bool blockadeOrbitingMilitaryPowerDirty = true;

    #region Constructors

    public GuardEmpireLocalAction(ulong entityActionID, GuardEmpireLocalActionDefinition definition, Empire initiator, EntityActionContext_InitiatedAction context) : base(entityActionID, definition, initiator, context)
    {
    }

    protected GuardEmpireLocalAction()
    {
    }

    #endregion

    #region Instance methods

    /// <summary>
    /// Adds the guarded descriptor only when the node has a star system and the descriptor exists
    /// in the database. RemoveGuardDescriptor undoes this under the same conditions.
    /// </summary>
    private void ApplyGuardDescriptor()
    {
        Game.AssertNotNull(this.GameNode);

        if (this.StarSystemNode != null)
        {
            IDatabase<SimulationDescriptor> descriptorDb = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor guardedDescriptor;
            if (descriptorDb.TryGetValue(GuardedGameNodeDescriptorName, out guardedDescriptor))
            {
                this.StarSystemNode.SimulationObject.AddDescriptor(guardedDescriptor);
            }
        }
    }

    private void RemoveGuardDescriptor()
    {
        Game.AssertNotNull(this.GameNode);
        if (this.StarSystemNode != null)
        {
            IDatabase<SimulationDescriptor> descriptorDb = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor guardedDescriptor;
            if (descriptorDb.TryGetValue(GuardedGameNodeDescriptorName, out guardedDescriptor))
            {
                this.StarSystemNode.SimulationObject.RemoveDescriptor(guardedDescriptor);
            }
        }
    }

    /// <summary>
    /// Clears and then re-derives every protect and blockade effect. It runs at load and whenever
    /// colonization at the node changes.
    /// </summary>
    private void RefreshEffects()
    {
        this.RemoveEffects();
        this.ApplyEffects();
    }

    /// <summary>
    /// Takes each system from the front of the list and removes its descriptors first, so both
    /// lists end empty and ApplyEffects can refill them.
    /// </summary>
    private void RemoveEffects()
    {
        while (this.protectedSystems.Count > 0)
        {
            this.ApplyProtectEffects(this.protectedSystems[0], true);
            this.protectedSystems.RemoveAt(0);
        }

        while (this.blockadedSystems.Count > 0)
        {
            this.ApplyBlockadeEffects(this.blockadedSystems[0], true);
            this.blockadedSystems.RemoveAt(0);
        }
    }

    /// <summary>
    /// Classifies each colonized system at the node that is not lost. The guarding empire's own
    /// systems are protected, and a LesserEmpire blockades every other system. Otherwise diplomacy
    /// decides, with GuardProtect checked before GuardBlockade, and a system with neither ability
    /// gets no effect. Only systems that reach the diplomacy check are marked migration dirty.
    /// </summary>
    private void ApplyEffects()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(this.Context_InitiatedAction.GameNode.NodePosition);
        if (colonizedStarSystems != null)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                if (colonizedStarSystem.State == StarSystemState.Lost)
                {
                    continue;
                }

                // Protect for self
                if (colonizedStarSystem.Empire == this.Empire)
                {
                    this.protectedSystems.Add(colonizedStarSystem);
                    continue;
                }

                if (this.Empire is LesserEmpire)
                {
                    this.blockadedSystems.Add(colonizedStarSystem);
                    continue;
                }

                if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.Empire, colonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.GuardProtect))
                {
                    this.protectedSystems.Add(colonizedStarSystem);
                }
                else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.Empire, colonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.GuardBlockade))
                {
                    this.blockadedSystems.Add(colonizedStarSystem);
                }

                colonizedStarSystem.SetMigrationDirty();
            }

            // Blockade takes precedence: if any system is blockaded, the protected list is cleared
            // without its effects being applied. For example, one own system plus one blockaded
            // foreign system results in only the blockade.
            if (this.blockadedSystems.Count > 0)
            {
                for (int i = 0; i < this.blockadedSystems.Count; i++)
                {
                    this.ApplyBlockadeEffects(this.blockadedSystems[i], false);
                }

                this.protectedSystems.Clear();
            }
            else
            {
                for (int i = 0; i < this.protectedSystems.Count; i++)
                {
                    this.ApplyProtectEffects(this.protectedSystems[i]);
                }
            }
        }
    }

    /// <summary>
    /// Adds or removes the definition's blockade descriptors, refreshes the system and marks
    /// orbiting power for recomputation. On add, the blockade event fires only when the system's
    /// GUID is first recorded. Removal forgets the GUID, so a later blockade of the same system is
    /// announced again.
    /// </summary>
    private void ApplyBlockadeEffects(ColonizedStarSystem colonizedStarSystem, bool remove = false)
    {
        if (this.GuardEmpireLocalActionDefinition.BlockadeDescriptors != null)
        {
            for (int i = 0; i < this.GuardEmpireLocalActionDefinition.BlockadeDescriptors.Length; i++)
            {
                if (remove)
                {
                    colonizedStarSystem.RemoveDescriptor(this.GuardEmpireLocalActionDefinition.BlockadeDescriptors[i]);
                }
                else
                {
                    colonizedStarSystem.AddDescriptor(this.GuardEmpireLocalActionDefinition.BlockadeDescriptors[i], false);
                }
            }
        }

        colonizedStarSystem.Refresh(false);

        this.blockadeOrbitingMilitaryPowerDirty = true;

        if (remove)
        {
            this.systemsForWhichBlockadeEventWasFired.Remove(colonizedStarSystem.GUID);
        }
        else if (this.systemsForWhichBlockadeEventWasFired.Contains(colonizedStarSystem.GUID) == false)
        {
            // New event for planet blockade
            this.systemsForWhichBlockadeEventWasFired.Add(colonizedStarSystem.GUID);

            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventSystemBlockaded(colonizedStarSystem.Empire, this.Empire, colonizedStarSystem));
        }
    }

    /// <summary>
    /// Sums SiegePower over all guarding fleets and writes that total as the base value on each
    /// blockaded system. For example, fleets with 30 and 20 give 50 to every blockaded system.
    /// </summary>
    private void RefreshBlockadeOrbitingMilitaryPower()
    {
        float orbitPower = 0;

        foreach (Fleet fleet in this.Fleets)
        {
            orbitPower += fleet.GetPropertyValue(SimulationProperties.Fleet.SiegePower);
        }

        for (int i = 0; i < this.blockadedSystems.Count; i++)
        {
            this.blockadedSystems[i].SetPropertyBaseValue(SimulationProperties.StarSystem.BlockadeOrbitingMilitaryPower, orbitPower);
            this.blockadedSystems[i].Refresh(false);
        }
    }

    /// <summary>
    /// Adds or removes the definition's protect descriptors and refreshes the system. Unlike the
    /// blockade path, it fires no event and sets no dirty flag.
    /// </summary>
    private void ApplyProtectEffects(ColonizedStarSystem colonizedStarSystem, bool remove = false)
    {
        if (this.GuardEmpireLocalActionDefinition.ProtectDescriptors != null)
        {
            for (int i = 0; i < this.GuardEmpireLocalActionDefinition.ProtectDescriptors.Length; i++)
            {
                if (remove)
                {
                    colonizedStarSystem.RemoveDescriptor(this.GuardEmpireLocalActionDefinition.ProtectDescriptors[i]);
                }
                else
                {
                    colonizedStarSystem.AddDescriptor(this.GuardEmpireLocalActionDefinition.ProtectDescriptors[i], false);
                }
            }
        }

        colonizedStarSystem.Refresh(false);
    }

    #endregion

    #region IXmlSerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// The blockade event list is read or written only at version 1 or above, so data from an older
    /// version leaves it empty.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        uint version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            this.systemsForWhichBlockadeEventWasFired = serializer.SerializeElement("SystemsForWhichBlockadeEventWasFired", this.systemsForWhichBlockadeEventWasFired);
        }
    }

    #endregion

    /// <summary>
    /// Rebuilds the per-empire counts from routes through this node that have both a leech entry
    /// for the guarding empire and blockade data. A route whose headquarters or subsidiary node is
    /// this node counts as a structure blockade. Any other route counts as a route blockade only if
    /// its leech ratio at this node is above zero.
    /// </summary>
    public void UpdateTradingRoutesBlockadeInfo()
    {
        this.routeBlockadeInfos.Clear();
        foreach (TradingRoute tradingRoute in DepartmentOfCommerce.GetAllTradingRoutesPassingThroughNode(this.GameNode.NodePosition, false))
        {
            if (tradingRoute.LeechedIncomeByEmpireIndex == null || tradingRoute.LeechedIncomeByEmpireIndex.ContainsKey(this.Empire.Index) == false || tradingRoute.Blockade == null)
            {
                continue;
            }

            Empire routeTradeTaxHQOwnerEmpire = tradingRoute.TradingCompanyHeadquartersStructure.GetOwnerEmpire();
            if (this.routeBlockadeInfos.ContainsKey(routeTradeTaxHQOwnerEmpire.Index) == false)
            {
                this.routeBlockadeInfos[routeTradeTaxHQOwnerEmpire.Index] = new RouteBlockadeInfo(routeTradeTaxHQOwnerEmpire);
            }

            if (tradingRoute.TradingCompanyHeadquarterGameNode == this.GameNode || tradingRoute.TradingCompanySubsidiaryGameNode == this.GameNode)
            {
                this.routeBlockadeInfos[routeTradeTaxHQOwnerEmpire.Index].StructuresBlockadeCount++;
                continue;
            }
            float routeLeeched = 0f;

            // Finds this node in the route path; the blockade entry at the same index holds the
            // leech ratio. If the node is absent, the ratio stays 0 and the route is skipped.
            for (int nodeInfoIndex = 0; nodeInfoIndex < tradingRoute.Path.Length; nodeInfoIndex++)
            {
                if (tradingRoute.Path[nodeInfoIndex] == this.GameNode.NodePosition)
                {
                    routeLeeched = tradingRoute.Blockade[nodeInfoIndex].EffectiveSoftBlockadeLeechRatio;
                    break;
                }
            }

            if (routeLeeched <= 0f)
            {
                continue;
            }

            this.routeBlockadeInfos[routeTradeTaxHQOwnerEmpire.Index].RoutesBlockadeCount++;
        }
    }

    /// <summary>
    /// First totals the income leeched at this node from each eligible route, using the route's raw
    /// income and the effective soft blockade leech ratio at this node's index.
    /// </summary>
    public void UpdateTradingRouteLeechSimulation()
    {
        Game.AssertNotNull(this.GameNode);
        this.leechedIncome.ClearItems();
        foreach (TradingRoute tradingRoute in DepartmentOfCommerce.GetAllTradingRoutesPassingThroughNode(this.GameNode.NodePosition, false))
        {
            if (tradingRoute.LeechedIncomeByEmpireIndex == null || tradingRoute.LeechedIncomeByEmpireIndex.ContainsKey(this.Empire.Index) == false || tradingRoute.Blockade == null)
            {
                continue;
            }

            Game.Assert(tradingRoute.Blockade.NodeInfo.Length == tradingRoute.Path.Length);
            for (int nodeInfoIndex = 0; nodeInfoIndex < tradingRoute.Path.Length; nodeInfoIndex++)
            {
                if (tradingRoute.Path[nodeInfoIndex] == this.GameNode.NodePosition)
                {
                    this.fleetLeechedIncome.ClearItems();
                    this.fleetLeechedIncome.Set(tradingRoute.RawResourceIncome, tradingRoute.Blockade[nodeInfoIndex].EffectiveSoftBlockadeLeechRatio);
                    this.leechedIncome.Add(this.fleetLeechedIncome);
                    break;
                }
            }
        }

        // GetLeechPercentage multiplies the fleet power total by the empire multiplier, so
        // dividing by a positive multiplier recovers the plain total. Each fleet's share is its
        // power divided by that total. For example, fleets with 30 and 10 power and a multiplier
        // of 2 give 80, then 40, so the shares are 0.75 and 0.25.
        float overallLeechRatio = this.GetLeechPercentage();

        float tradeRouteBlockadePowerMultiplier = this.Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteBlockadePowerMultiplier);
        if (tradeRouteBlockadePowerMultiplier > 0f)
        {
            overallLeechRatio /= tradeRouteBlockadePowerMultiplier;
        }

        foreach (Fleet fleet in this.Fleets)
        {
            this.fleetLeechedIncome.ClearItems();
            float fleetBlockadePower = fleet.GetPropertyValue(SimulationProperties.Fleet.TradingRouteBlockadePower);
            // When the total is zero, every fleet gets a zero share instead of a division by zero.
            float fleetLeechRatio = overallLeechRatio > 0f ? fleetBlockadePower / overallLeechRatio : 0f;
            this.fleetLeechedIncome.Set(this.leechedIncome, fleetLeechRatio);
            this.fleetLeechedIncome.Add(this.emptyFleetLeechedIncome);

            for (int i = 0; i < this.fleetLeechedIncome.Items.Count; ++i)
            {
                ResourceIncomeItem item = this.fleetLeechedIncome.Items[i];
                // Each resource amount goes into a fleet property named TradingRouteLeech_
                // followed by the resource name.
                fleet.SetPropertyBaseValue(new StaticString("TradingRouteLeech_" + item.ResourceDefinitionName), item.Amount);
            }

            fleet.Refresh(false);
        }

        this.Empire.Refresh(false);
    }

    /// <summary>
    /// Returns 0 once the action is past InProgress. Otherwise it returns the fleets' total
    /// blockade power times the empire multiplier, clamped at 0.
    /// </summary>
    public float GetLeechPercentage()
    {
        if (this.State > EntityActionState.InProgress)
        {
            return 0f;
        }

        float fleetBlockadePower = 0;

        foreach (Fleet fleet in this.Fleets)
        {
            fleetBlockadePower += fleet.GetPropertyValue(SimulationProperties.Fleet.TradingRouteBlockadePower);
        }

        fleetBlockadePower *= this.Empire.GetPropertyValue(SimulationProperties.Empire.TradingRouteBlockadePowerMultiplier);

        return Math.Max(0, fleetBlockadePower);
    }

    /// <summary>
    /// Publishes this empire as the node's guard, along with the current leech percentage, on the
    /// node.
    /// </summary>
    private void UpdateEmpireFleetBlockadePower()
    {
        this.GameNode.GuardingEmpireIndex = this.Empire.Index;
        this.GameNode.GuardingEmpireFleetBlockadePower = this.GetLeechPercentage();
    }

    /// <summary>
    /// Undoes UpdateEmpireFleetBlockadePower, where -1 marks the node as unguarded. The assert
    /// expects that no other empire took over the guard in the meantime.
    /// </summary>
    private void RemoveTradingRoutesEffects()
    {
        Game.Assert(this.GameNode.GuardingEmpireIndex == this.Empire.Index, "Why was the GuardingEmpireIndex of {0} changed?", this.GameNode.LocalizedName);
        this.GameNode.GuardingEmpireIndex = -1;
        this.GameNode.GuardingEmpireFleetBlockadePower = 0f;

        DepartmentOfCommerce.NotifyNodeGuardStatusUpdated(this.GameNode, this.Empire);
    }

    /// <summary>
    /// The first fleet whose displayed empire differs from the guarding empire decides what the
    /// guard shows. If there is no such fleet, the real empire is shown.
    /// </summary>
    public Empire DisplayedEmpire
    {
        get
        {
            foreach (Fleet fleet in this.Fleets)
            {
                if (fleet.DisplayedEmpire != this.Empire)
                {
                    return fleet.DisplayedEmpire;
                }
            }

            return this.Empire;
        }
    }

    protected GuardEmpireLocalActionDefinition GuardEmpireLocalActionDefinition
    {
        get { return this.Definition as GuardEmpireLocalActionDefinition; }
    }

    /// <summary>
    /// The game node comes from the context GUID and is set before base.Load; a missing node fails
    /// Load without calling the base. Fleets present at load are subscribed here, and fleets
    /// arriving later are subscribed in OnFleetArrived.
    /// </summary>
    public override bool Load()
    {
        IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepository);

        GameNode gameNode;
        if (gameEntityRepository.TryGetValue(this.Context_InitiatedAction.GUID, out gameNode) == false)
        {
            Game.LogWarning("Could not retrieve entity #{0}", this.Context_InitiatedAction.GUID);
            return false;
        }

        this.GameNode = gameNode;
        if (base.Load() == false)
        {
            return false;
        }

        this.emptyFleetLeechedIncome = new ResourceIncome();
        for (int i = 0; i < DepartmentOfCommerce.TradingRouteIncomeResources.Length; ++i)
        {
            this.emptyFleetLeechedIncome.AddItem(new ResourceIncomeItem(DepartmentOfCommerce.TradingRouteIncomeResources[i], 0f));
        }

        Game.AssertNotNull(this.Empire);

        this.RefreshEffects();
        this.GameNode.TradingRoutesIncomeRefreshed += this.GameNode_TradingRoutesIncomeRefreshed;

        // Forces the leech simulation to run on the first update.
        this.simulationDirty = true;

        foreach (Fleet fleet in this.Fleets)
        {
            fleet.TradingRouteBlockadePowerChanged += this.Fleet_TradingRouteBlockadePowerChanged;
            fleet.CompositionChanged += this.Fleet_CompositionChanged;
        }

        return true;
    }

    /// <summary>
    /// Unsubscribes what Load and OnFleetArrived hooked and empties the tracking lists. Descriptors
    /// are removed in ClientFinalize, not here.
    /// </summary>
    public override void Release()
    {
        foreach (Fleet fleet in this.Fleets)
        {
            fleet.TradingRouteBlockadePowerChanged -= this.Fleet_TradingRouteBlockadePowerChanged;
            fleet.CompositionChanged -= this.Fleet_CompositionChanged;
        }

        if (this.GameNode != null)
        {
            this.GameNode.TradingRoutesIncomeRefreshed -= this.GameNode_TradingRoutesIncomeRefreshed;
        }

        this.systemsForWhichBlockadeEventWasFired.Clear();
        this.blockadedSystems.Clear();
        this.protectedSystems.Clear();
        this.routeBlockadeInfos.Clear();

        base.Release();
    }

    #region EntityAction Members

    /// <summary>
    /// Values are refreshed only in the Main state. The tick events fire only while the action is
    /// not past InProgress: one blockade tick, then one trading route tick for each headquarters
    /// owner empire.
    /// </summary>
    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        if (this.State == EntityActionState.Main)
        {
            this.UpdateValuesIFN();
        }

        // Only emit this event if we have made it on the position, otherwise it happens one turn before arriving at star system
        if (this.State > EntityActionState.InProgress)
        {
            return;
        }

        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventBlockadeTick(this.Empire, this.GameNode));

        Game game = Game.GetGame();
        Game.AssertNotNull(game);

        foreach (KeyValuePair<int, RouteBlockadeInfo> routeBlockadeInfo in this.routeBlockadeInfos)
        {
            RouteBlockadeInfo rbi = routeBlockadeInfo.Value;
            eventService.Notify(new EventTradingRouteBlockadeTick(this.Empire, rbi.Empire, rbi.RoutesBlockadeCount, rbi.StructuresBlockadeCount));
        }
    }

    protected override void ClientUpdate()
    {
        base.ClientUpdate();
        this.UpdateValuesIFN();
    }

    /// <summary>
    /// Marks blockade power dirty so that the first update publishes the guard on the node.
    /// </summary>
    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        this.ApplyGuardDescriptor();
        this.blockadePowerDirty = true;
    }

    /// <summary>
    /// Strips the guard, protect and blockade descriptors and the node's guard fields, then
    /// releases docked fleets that are not destroyed from interception. When the node refills
    /// movement, each ship's spent movement is reset to 0. The empire is read before the base
    /// finalize and refreshed after it.
    /// </summary>
    protected override void ClientFinalize()
    {
        this.RemoveGuardDescriptor();
        this.RemoveEffects();
        this.RemoveTradingRoutesEffects();

        foreach (Fleet fleet in this.GameNode.DockedEntities)
        {
            if (fleet.Destroyed == true)
            {
                continue;
            }

            fleet.HasBeenIntercepted = false;
            if (this.GameNode.RefillMovementPoints == true)
            {
                foreach (Ship ship in fleet.ShipsIncludingHero)
                {
                    ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
                }

                fleet.Refresh(false);
            }
        }

        Empire empire = this.Empire;
        base.ClientFinalize();
        empire.Refresh(false);
    }

    #endregion

    /// <summary>
    /// Own fleets add to blockade power and are subscribed for power and composition changes. A
    /// foreign fleet is intercepted when the displayed empires differ and the guard's displayed
    /// empire has CanIntercept toward the fleet's displayed empire. Its ships' spent movement is
    /// then set to float.MaxValue, which exhausts their movement, and both sides are notified.
    /// </summary>
    protected override void OnFleetArrived(Fleet fleet)
    {
        base.OnFleetArrived(fleet);

        if (fleet.Empire == null)
        {
            return;
        }

        if (fleet.Empire == this.Empire)
        {
            this.blockadePowerDirty = true;
            this.blockadeOrbitingMilitaryPowerDirty = true;
            fleet.TradingRouteBlockadePowerChanged += this.Fleet_TradingRouteBlockadePowerChanged;
            fleet.CompositionChanged += this.Fleet_CompositionChanged;
            return;
        }

        if (this.DisplayedEmpire != fleet.DisplayedEmpire && DepartmentOfForeignAffairs.HasDiplomaticAbility(this.DisplayedEmpire, fleet.DisplayedEmpire, DiplomaticAbilityDefinition.Names.CanIntercept))
        {
            DepartmentOfLabour departmentOfLabour = fleet.Empire.GetAgency<DepartmentOfLabour>();
            Game.AssertNotNull(departmentOfLabour);
            fleet.HasBeenIntercepted = true;
            departmentOfLabour.OnFleetIntercepted(fleet);

            foreach (Ship ship in fleet.ShipsIncludingHero)
            {
                ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
            }

            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventFleetHasInterceptedAnEnemy(this.Empire, fleet, this));
            eventService.Notify(new EventFleetGotInterceptedByAnEnemy(fleet.Empire, fleet, this));
        }
    }

    /// <summary>
    /// Mirrors OnFleetArrived for own fleets: it flags recomputation and unsubscribes. Foreign
    /// fleets that leave are not handled here.
    /// </summary>
    protected override void OnFleetLeft(Fleet fleet)
    {
        base.OnFleetLeft(fleet);

        if (fleet.Empire == this.Empire)
        {
            this.blockadePowerDirty = true;
            this.blockadeOrbitingMilitaryPowerDirty = true;
            fleet.TradingRouteBlockadePowerChanged -= this.Fleet_TradingRouteBlockadePowerChanged;
            fleet.CompositionChanged -= this.Fleet_CompositionChanged;
        }
    }

    /// <summary>
    /// A colonization change at the node can change which systems are protected or blockaded.
    /// </summary>
    protected override void StarSystemNode_OnColonizationChanged(object sender)
    {
        this.RefreshEffects();
    }

    /// <summary>
    /// The node's guard power is published before commerce is notified. The route counts are
    /// rebuilt after the other recomputes whenever any flag was set. All three flags are cleared
    /// together at the end.
    /// </summary>
    private void UpdateValuesIFN()
    {
        if (this.blockadePowerDirty)
        {
            this.UpdateEmpireFleetBlockadePower();
            DepartmentOfCommerce.NotifyNodeGuardStatusUpdated(this.GameNode, this.Empire);
        }

        if (this.blockadeOrbitingMilitaryPowerDirty)
        {
            this.RefreshBlockadeOrbitingMilitaryPower();
        }

        if (this.simulationDirty)
        {
            this.UpdateTradingRouteLeechSimulation();
        }

        if (this.blockadePowerDirty || this.blockadeOrbitingMilitaryPowerDirty || this.simulationDirty)
        {
            this.UpdateTradingRoutesBlockadeInfo();
        }

        this.blockadeOrbitingMilitaryPowerDirty = false;
        this.simulationDirty = false;
        this.blockadePowerDirty = false;
    }

    private void GameNode_TradingRoutesIncomeRefreshed(object sender, EventArgs args)
    {
        this.simulationDirty = true;
    }

    private void Fleet_TradingRouteBlockadePowerChanged(object sender, EventArgs args)
    {
        this.blockadePowerDirty = true;
    }

    private void Fleet_CompositionChanged(object sender, EventArgs e)
    {
        this.blockadeOrbitingMilitaryPowerDirty = true;
    }

    /// <summary>
    /// Per headquarters owner empire, holds the counts of blockaded routes and of blockaded trading
    /// company structures at this node, reported by the end-of-turn tick.
    /// </summary>
    private class RouteBlockadeInfo
    {
        public Empire Empire;
        public int StructuresBlockadeCount;
        public int RoutesBlockadeCount;

        public RouteBlockadeInfo(Empire empire)
        {
            this.Empire = empire;
        }
    }
}
