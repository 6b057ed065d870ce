/*
 * Applies a definition's system descriptors to each initiator colonized system that borders a
 * non-lost target system, and its fleet descriptors to initiator fleets docked at those systems,
 * while the turn-limited effect runs. Each tracked system and fleet is held twice, as a live
 * object and as a GUID; only the GUID lists are saved, and LoadGame rebuilds the live lists from
 * them. Handlers on both empires' colonized system collections and on each tracked system's docked
 * entities keep the tracked set current. OnEnd strips the descriptors, and Dispose, through
 * Release, detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DiplomaticPressureEffect_Systems : DiplomaticPressureEffect_Turns
{
    private DepartmentOfTheInterior initiatorDepartment;

    private DepartmentOfTheInterior targetDepartment;

    /// <summary>
    /// Scratch list filled by FillSystems in OnStart and cleared right after, so it is empty
    /// between uses.
    /// </summary>
    private List<ColonizedStarSystem> ownerSystemsCache = new List<ColonizedStarSystem>();

    /// <summary>
    /// Serialized identity lists; the Add and Remove helpers below keep each entry in step with the
    /// matching live list.
    /// </summary>
    private List<GameEntityGUID> fleetGUIDs = new List<GameEntityGUID>();

    private List<GameEntityGUID> systemGUIDs = new List<GameEntityGUID>();

    /// <summary>
    /// Live objects, not saved; after a load they are rebuilt in LoadGame from the GUID lists.
    /// </summary>
    private List<Fleet> fleets = new List<Fleet>();

    private List<ColonizedStarSystem> systems = new List<ColonizedStarSystem>();

    public DiplomaticPressureEffect_Systems(DiplomaticPressureEffectDefinition_Turns definition, DiplomaticPressureEffectContext context)
        : base(definition, context)
    {
    }

    protected DiplomaticPressureEffect_Systems()
    {
    }

    /// <summary>
    /// Typed view of the definition, null when the definition is not a
    /// DiplomaticPressureEffectDefinition_Systems.
    /// </summary>
    public DiplomaticPressureEffectDefinition_Systems DefinitionSystems { get { return this.Definition as DiplomaticPressureEffectDefinition_Systems; } }

    /// <summary>
    /// Reattaches to both empires' interior departments, then resolves saved GUIDs through the
    /// entity repository. Systems also get their docked-entity handler back; fleets have no handler
    /// of their own.
    /// </summary>
    public override void LoadGame(Game game)
    {
        base.LoadGame(game);
        this.initiatorDepartment = this.Context.InitiatorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(this.initiatorDepartment);
        this.initiatorDepartment.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
        this.targetDepartment = this.Context.TargetEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(this.targetDepartment);
        this.targetDepartment.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        for (int i = 0; i < this.systemGUIDs.Count; i++)
        {
            GameEntityGUID systemGUID = this.systemGUIDs[i];
            ColonizedStarSystem colonizedStarSystem;
            if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(systemGUID, out colonizedStarSystem))
            {
                Game.LogError("Could not retrieve entity #{0}", systemGUID);
                // The missing GUID is dropped and i is stepped back so the element shifted into
                // slot i is not skipped. Example: GUIDs A, B, C with B missing at i=1: after
                // removal i becomes 0, the loop raises it to 1, and C is read next.
                this.systemGUIDs.RemoveAt(i);
                i--;
                continue;
            }

            this.systems.Add(colonizedStarSystem);
            colonizedStarSystem.Node.OnDockedEntitiesCollectionChanged += this.System_OnDockedEntitiesCollectionChanged;
        }

        for (int i = 0; i < this.fleetGUIDs.Count; i++)
        {
            GameEntityGUID fleetGUID = this.fleetGUIDs[i];
            Fleet fleet;
            if (!gameEntityRepositoryService.TryGetValue<Fleet>(fleetGUID, out fleet))
            {
                Game.LogError("Could not retrieve entity #{0}", fleetGUID);
                this.fleetGUIDs.RemoveAt(i);
                i--;
                continue;
            }

            this.fleets.Add(fleet);
        }
    }

    /// <summary>
    /// Detaches every event handler and empties the live lists, leaving the GUID lists as they are.
    /// The department fields are nulled, so a second call finds nothing to detach.
    /// </summary>
    public void Release()
    {
        if (this.initiatorDepartment != null)
        {
            this.initiatorDepartment.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            this.initiatorDepartment = null;
        }

        if (this.targetDepartment != null)
        {
            this.targetDepartment.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            this.targetDepartment = null;
        }

        for (int i = 0; i < this.systems.Count; i++)
        {
            ColonizedStarSystem system = this.systems[i];
            system.Node.OnDockedEntitiesCollectionChanged -= this.System_OnDockedEntitiesCollectionChanged;
        }

        this.systems.Clear();
        this.fleets.Clear();
    }

    /// <summary>
    /// Only GUIDs are written; the assignments take the values read back when loading.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.systemGUIDs = serializer.SerializeElement("SystemGUIDs", this.systemGUIDs);
        this.fleetGUIDs = serializer.SerializeElement("FleetGUIDs", this.fleetGUIDs);
    }

    /// <summary>
    /// Subscribes to both departments before collecting the qualifying systems, then tracks each
    /// one along with the same-empire fleets docked there.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        this.initiatorDepartment = this.Context.InitiatorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(this.initiatorDepartment);
        this.initiatorDepartment.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
        this.targetDepartment = this.Context.TargetEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(this.targetDepartment);
        this.targetDepartment.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;

        this.DefinitionSystems.FillSystems(this.Context.InitiatorEmpire, this.Context.TargetEmpire, this.ownerSystemsCache);
        for (int i = 0; i < this.ownerSystemsCache.Count; i++)
        {
            ColonizedStarSystem system = this.ownerSystemsCache[i];
            this.AddSystem(system, true);
        }

        this.ownerSystemsCache.Clear();
    }

    /// <summary>
    /// Walks both lists from the end because RemoveSystem and RemoveFleet delete from the list
    /// being walked. Systems are removed with removefleets false because the second loop removes
    /// every tracked fleet, wherever it is docked.
    /// </summary>
    protected override void OnEnd()
    {
        base.OnEnd();
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        for (int i = this.systems.Count - 1; i >= 0; i--)
        {
            this.RemoveSystem(this.systems[i], false);
        }

        for (int i = this.fleets.Count - 1; i >= 0; i--)
        {
            Fleet fleet = this.fleets[i];
            this.RemoveFleet(fleet);
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if(disposing)
        {
            // Release runs after the base disposal, and only when disposing is true.
            this.Release();
        }
    }

    /// <summary>
    /// Records the system in both lists, applies the system descriptors and starts watching its
    /// docked entities; it does not check whether the system is already tracked. With addfleets,
    /// fleets already docked and owned by the system's empire are tracked too.
    /// </summary>
    private void AddSystem(ColonizedStarSystem colonizedStarSystem, bool addfleets)
    {
        this.systems.Add(colonizedStarSystem);
        this.systemGUIDs.Add(colonizedStarSystem.GUID);
        this.AddDescriptors(colonizedStarSystem, this.DefinitionSystems.SystemDescriptors);
        colonizedStarSystem.Node.OnDockedEntitiesCollectionChanged += this.System_OnDockedEntitiesCollectionChanged;
        if (addfleets)
        {
            for (int i = 0; i < colonizedStarSystem.Node.DockedEntities.Count; i++)
            {
                Fleet fleet = colonizedStarSystem.Node.DockedEntities[i];
                if (fleet.Empire != colonizedStarSystem.Empire)
                {
                    continue;
                }

                this.AddFleet(fleet);
            }
        }
    }

    /// <summary>
    /// Undoes AddSystem. With removefleets, only tracked fleets docked at this system lose their
    /// descriptors, and fleets tracked elsewhere stay.
    /// </summary>
    private void RemoveSystem(ColonizedStarSystem colonizedStarSystem, bool removefleets)
    {
        this.systems.Remove(colonizedStarSystem);
        this.systemGUIDs.Remove(colonizedStarSystem.GUID);
        colonizedStarSystem.Node.OnDockedEntitiesCollectionChanged -= this.System_OnDockedEntitiesCollectionChanged;
        this.RemoveDescriptors(colonizedStarSystem, this.DefinitionSystems.SystemDescriptors);
        Game.AssertNotNull(colonizedStarSystem.Node);
        if (removefleets)
        {
            for (int i = 0; i < colonizedStarSystem.Node.DockedEntities.Count; i++)
            {
                Fleet fleet = colonizedStarSystem.Node.DockedEntities[i];
                if (this.fleetGUIDs.Contains(fleet.GUID))
                {
                    this.RemoveFleet(fleet);
                }
            }
        }
    }

    /// <summary>
    /// Tracks the fleet and applies the fleet descriptors; no duplicate check is done here.
    /// </summary>
    private void AddFleet(Fleet fleet)
    {
        this.fleets.Add(fleet);
        this.fleetGUIDs.Add(fleet.GUID);
        this.AddDescriptors(fleet, this.DefinitionSystems.FleetDescriptors);
    }

    private void RemoveFleet(Fleet fleet)
    {
        this.fleets.Remove(fleet);
        this.fleetGUIDs.Remove(fleet.GUID);
        this.RemoveDescriptors(fleet, this.DefinitionSystems.FleetDescriptors);
    }

    /// <summary>
    /// Does nothing for a null object or a null descriptor array, so a definition without
    /// descriptors leaves objects untouched.
    /// </summary>
    private void AddDescriptors(SimulationObject simulationObject, SimulationDescriptor[] descriptors)
    {
        if (simulationObject == null || descriptors == null)
        {
            return;
        }

        for (int i = 0; i < descriptors.Length; i++)
        {
            simulationObject.AddDescriptor(descriptors[i]);
        }
    }

    /// <summary>
    /// Mirror of AddDescriptors with the same null handling.
    /// </summary>
    private void RemoveDescriptors(SimulationObject simulationObject, SimulationDescriptor[] descriptors)
    {
        if (simulationObject == null || descriptors == null)
        {
            return;
        }

        for (int i = 0; i < descriptors.Length; i++)
        {
            simulationObject.RemoveDescriptor(descriptors[i]);
        }
    }

    /// <summary>
    /// Keeps fleet tracking in step with docking at a tracked system: only initiator fleets count,
    /// an arriving fleet is added once, and a leaving fleet loses its descriptors only if it is
    /// tracked.
    /// </summary>
    private void System_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        Fleet fleet = e.Element as Fleet;
        Game.AssertNotNull(fleet);
        if (fleet.Empire != this.Context.InitiatorEmpire)
        {
            return;
        }

        if (e.Action == CollectionChangeAction.Add)
        {
            if (this.fleetGUIDs.Contains(fleet.GUID))
            {
                return;
            }

            this.AddFleet(fleet);
        }
        else if (e.Action == CollectionChangeAction.Remove)
        {
            if (this.fleetGUIDs.Contains(fleet.GUID))
            {
                this.RemoveFleet(fleet);
            }
        }
    }

    /// <summary>
    /// Raised by either department. An added initiator system is tracked if it borders a non-lost
    /// target system. An added target system makes each untracked, non-lost initiator neighbour
    /// tracked. Any other action rechecks all tracked systems.
    /// </summary>
    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
        Game.AssertNotNull(colonizedStarSystem);
        if (colonizedStarSystem.Empire != this.Context.InitiatorEmpire && colonizedStarSystem.Empire != this.Context.TargetEmpire)
        {
            return;
        }

        if (e.Action == CollectionChangeAction.Add)
        {
            if (colonizedStarSystem.Empire == this.Context.InitiatorEmpire)
            {
                bool bordersTarget = false;
                foreach (ColonizedStarSystem system in colonizedStarSystem.GetNeighbours(this.Context.InitiatorEmpire))
                {
                    if (system.State != StarSystemState.Lost && system.Empire == this.Context.TargetEmpire)
                    {
                        bordersTarget = true;
                        break;
                    }
                }

                if (bordersTarget)
                {
                    this.AddSystem(colonizedStarSystem, true);
                }
            }
            else if (colonizedStarSystem.Empire == this.Context.TargetEmpire)
            {
                foreach (ColonizedStarSystem neighbour in colonizedStarSystem.GetNeighbours(this.Context.InitiatorEmpire))
                {
                    if (this.systemGUIDs.Contains(neighbour.GUID))
                    {
                        continue;
                    }

                    if (neighbour.State != StarSystemState.Lost && neighbour.Empire == this.Context.InitiatorEmpire)
                    {
                        this.AddSystem(neighbour, true);
                    }
                }
            }
        }
        else
        {
            // Walks backwards because RemoveSystem deletes from this list; a destroyed system, or
            // one with no non-lost target neighbour left, is dropped along with its docked tracked
            // fleets.
            for (int i = this.systems.Count - 1; i >= 0; i--)
            {
                ColonizedStarSystem trackedSystem = this.systems[i];
                if (trackedSystem.Destroyed)
                {
                    this.RemoveSystem(trackedSystem, true);
                    continue;
                }

                bool stillBordersTarget = false;
                foreach (ColonizedStarSystem trackedNeighbour in trackedSystem.GetNeighbours(this.Context.InitiatorEmpire))
                {
                    if (trackedNeighbour.State != StarSystemState.Lost && trackedNeighbour.Empire == this.Context.TargetEmpire)
                    {
                        stillBordersTarget = true;
                        break;
                    }
                }

                if (!stillBordersTarget)
                {
                    this.RemoveSystem(trackedSystem, true);
                }
            }
        }
    }
}
