/*
 * Wraps a planet's simulation object for an empire that has colonized it. It copies the reference
 * planet's simulation state and adds a colonized-status descriptor to both itself and the planet.
 * It owns child simulation objects for populations keyed by affinity, for at most one planet
 * improvement at a time, and for colonized resource deposits. Population changes are clamped to a
 * capacity read from simulation properties, then reserve levels are recomputed on the empire's
 * interior department and the objects are refreshed. Property base values and descriptors named in
 * static, database-built lists are mirrored onto the reference planet. After deserialization, Load
 * must run to reattach improvements, repair duplicate deposits and subscribe to terraformation.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Version 1 is the threshold that SerializeElements compares against: data read with a lower
/// version has its raw yield base values reset by PatchSimulationValueDuplication.
/// </summary>
[SerializationVersion(1)]
public class ColonizedPlanet : SimulationObjectWrapper, IConstructibleContext, ICappedPopulationOwner<Population>, IGameEntity, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ICostResolutionContext, IPopulationOwner<Population>
{
    /// <summary>
    /// Shared by every instance and returned through the explicit IConstructibleContext
    /// implementation, so it lists which construction categories apply to a colonized planet.
    /// </summary>
    private static readonly StaticString[] ConstructibleCategories = new StaticString[]
    {
        PlanetImprovementDefinition.ReadOnlyCategory,
        PlanetActionImprovementDefinition.ReadOnlyCategory
    };

    public static readonly StaticString ReadOnlyPlanetStatusColonized = "PlanetStatusColonized";

    /// <summary>
    /// AddPlanetImprovement removes every existing entry before adding, so this list holds at most
    /// one improvement through that path; SerializeElements replaces the list instance on read.
    /// </summary>
    private List<PlanetImprovement> planetImprovements = new List<PlanetImprovement>();

    /// <summary>
    /// Created on first access to PlanetImprovements and reused afterwards.
    /// </summary>
    private ReadOnlyCollection<PlanetImprovement> cachedPlanetImprovements;

    /// <summary>
    /// Built once from the database on first access to PropagatedPlanetProperties and shared by all
    /// instances; it is never rebuilt afterwards.
    /// </summary>
    private static List<StaticString> propagatedPlanetProperties;

    /// <summary>
    /// Built once from the database on first access to PropagatedPlanetDescriptors and shared by
    /// all instances; it is never rebuilt afterwards.
    /// </summary>
    private static List<StaticString> propagatedPlanetDescriptors;

    /// <summary>
    /// Holds one population per affinity key. CreatePopulation adds entries, DestroyPopulation
    /// removes them, and RemovePopulation destroys a population whose count reaches zero.
    /// </summary>
    private readonly Dictionary<StaticString, Population> populationsByAffinity = new Dictionary<StaticString, Population>();

    /// <summary>
    /// The public constructor creates this list; with the protected constructor it stays null until
    /// SerializeElements assigns it, which Load relies on.
    /// </summary>
    private List<ColonizedResourceDeposit> colonizedResourceDeposits;
    /// <summary>
    /// Wrapper created on first access to ColonizedResourceDeposits and reused afterwards.
    /// </summary>
    private ReadOnlyCollection<ColonizedResourceDeposit> colonizedResourceDepositsReadOnly;

    /// <summary>
    /// Can be null after deserialization; the Planet getter then resolves it from the star system's
    /// node by Orbit.
    /// </summary>
    private Planet referencePlanet;

    /// <summary>
    /// Filled from the empire's agencies on first access to DepartmentOfTheInterior and kept
    /// afterwards.
    /// </summary>
    private DepartmentOfTheInterior departmentOfTheInterior;

    /// <summary>
    /// The order matters: ColonizedStarSystem is assigned before BuildSimulationObject refreshes,
    /// because OnRefreshed checks the star system's state. The simulation object is copied from the
    /// planet before deposits are added as children. Colonize runs last because it refreshes the
    /// star system, which therefore must not be null.
    /// </summary>
    public ColonizedPlanet(GameEntityGUID guid, ColonizedStarSystem colonizedStarSystem, Planet referencePlanet) : base("ColonizedPlanet#" + guid)
    {
        this.GUID = guid;
        this.ColonizedStarSystem = colonizedStarSystem;
        this.referencePlanet = referencePlanet;
        this.Orbit = referencePlanet.Orbit;

        this.BuildSimulationObject(referencePlanet);
        this.colonizedResourceDeposits = new List<ColonizedResourceDeposit>();
        this.CreateColonizedResourceDeposits(referencePlanet);
        
        this.Colonize();
    }

    /// <summary>
    /// Leaves GUID, star system, reference planet and the deposit list unset; these must come from
    /// serialization and Bind before Load is called.
    /// </summary>
    protected ColonizedPlanet()
    {

    }

    #region Properties

    public GameEntityGUID GUID { get; private set; }

    public ColonizedStarSystem ColonizedStarSystem { get; private set; }

    /// <summary>
    /// Index into the node's planet list, used by both Planet and LocalizedName to find the
    /// reference planet.
    /// </summary>
    public int Orbit { get; private set; }

    /// <summary>
    /// Gets the reference planet.
    /// </summary>
    public Planet Planet
    {
        get
        {
            // Resolves the reference planet lazily only when a bound star system with a node is
            // present; otherwise the getter returns the current field, which may be null.
            if (this.referencePlanet == null && this.ColonizedStarSystem != null && this.ColonizedStarSystem.Node != null)
            {
                this.referencePlanet = this.ColonizedStarSystem.Node.Planets[this.Orbit];
            }

            return this.referencePlanet;
        }
    }

    public Empire Empire
    {
        get
        {
            // An unbound planet has no empire; callers such as
            // AddDesriptorsOnColonizedResourceDeposit and ToString check for this null.
            if (this.ColonizedStarSystem == null)
            {
                return null;
            }

            return this.ColonizedStarSystem.Empire;
        }
    }

    public string LocalizedName
    {
        get
        {
            // Reads the name straight from the node rather than through Planet, so a bound star
            // system with a node is required.
            return this.ColonizedStarSystem.Node.Planets[this.Orbit].LocalizedName;
        }
    }

    public ReadOnlyCollection<ColonizedResourceDeposit> ColonizedResourceDeposits
    {
        get
        {
            if (colonizedResourceDepositsReadOnly == null)
            {
                this.colonizedResourceDepositsReadOnly = this.colonizedResourceDeposits.AsReadOnly();
            }

            return this.colonizedResourceDepositsReadOnly;
        }
    }

    public DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get
        {
            if (this.departmentOfTheInterior == null)
            {
                // Needs a non-null Empire on first access; after that the cached department is
                // returned without consulting Empire again.
                this.departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
            }

            return this.departmentOfTheInterior;
        }
    }

    #endregion

    #region Collections

    public System.Collections.ObjectModel.ReadOnlyCollection<PlanetImprovement> PlanetImprovements
    {
        get
        {
            // Builds the read-only view over planetImprovements on first access and stores it for
            // later calls.
            return cachedPlanetImprovements ?? (cachedPlanetImprovements = planetImprovements.AsReadOnly());
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised only from AddPlanetImprovement with CollectionChangeAction.Add;
    /// RemovePlanetImprovement does not raise it.
    /// </summary>
    public event CollectionChangeEventHandler PlanetImprovementCollectionChange;

    #endregion

    #region Public methods

    /// <summary>
    /// Rebuilds runtime links after serialization: populations are loaded and bound to this planet,
    /// improvements are reattached, duplicate deposits are repaired and loaded, and terraformation
    /// is subscribed. Planet is resolved through the bound star system, so Bind must have set it
    /// first.
    /// </summary>
    public void Load()
    {
        foreach (Population population in this.PopulationsByAffinity.Values)
        {
            population.Load(this);
            population.Bind(this);
        }

        for (int index = 0; index < this.planetImprovements.Count; index++)
        {
            // SerializeElements adds populations and deposits as children on read but not
            // improvements, so they are attached here with their Context set.
            InternalAddPlanetaryImprovement(this.planetImprovements[index]);
        }

        for (int index = 0; index < this.colonizedResourceDeposits.Count; index++)
        {
            // Compares each deposit with every later one. For indices 2, 2, 2 the first pass makes
            // them 2, 3, 3 and the second pass makes them 2, 3, 4. For three equal names, the
            // later two get the suffix in the first pass, and the second pass appends it again to
            // the third name.
            StaticString deposidName = this.colonizedResourceDeposits[index].Name;
            int resourceDepositIndex = this.colonizedResourceDeposits[index].Index;

            // Find in subsequents deposits for dupplicated data and rename

            for (int laterIndex = index + 1; laterIndex < this.colonizedResourceDeposits.Count; laterIndex++)
            {
                if (deposidName == this.colonizedResourceDeposits[laterIndex].Name)
                {
                    Game.LogWarning("Found deposits with the same name on '{0}'. Renaming.", this);
                    this.colonizedResourceDeposits[laterIndex].Rename(deposidName + "BIS");
                }

                if (resourceDepositIndex == this.colonizedResourceDeposits[laterIndex].Index)
                {
                    Game.LogWarning("Found deposits with the same index on '{0}'. Changing.", this);
                    this.colonizedResourceDeposits[laterIndex].Index++;
                }
            }
        }

        for (int index = 0; index < this.colonizedResourceDeposits.Count; index++)
        {
            // Runs after the repair loop so each deposit loads with its final name and index.
            this.colonizedResourceDeposits[index].Load(this);
        }

        // Refreshes before subscribing to terraformation so the planet's values are current when a
        // terraform event arrives.
        this.Refresh(false);
        this.Planet.OnTerraformed += this.Planet_OnTerraformed;
    }

    /// <summary>
    /// Detaches from any previous star system first, so the event handler is never subscribed
    /// twice. Marks the planet as colonized only when the system is not Lost. With addAsChild
    /// false, the caller keeps responsibility for child registration and the system refresh is
    /// skipped. The guardian check runs on every successful bind.
    /// </summary>
    public void Bind(ColonizedStarSystem colonizedStarSystem, bool addAsChild = true)
    {
        this.Unbind();

        this.ColonizedStarSystem = colonizedStarSystem;
        if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.State != StarSystemState.Lost)
        {
            this.Planet.SetColonizedPlanet(this);
        }

        if (colonizedStarSystem != null)
        {
            if (addAsChild)
            {
                colonizedStarSystem.AddChild(this);
                colonizedStarSystem.Refresh(false);
            }
            colonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
            this.CheckForNewGuardianPopulation();
        }
    }

    /// <summary>
    /// A destroyed star system is not refreshed after this planet is removed from its children.
    /// </summary>
    public void Unbind()
    {
        if (this.ColonizedStarSystem != null)
        {
            this.ColonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
            this.ColonizedStarSystem.RemoveChild(this);
            if (!this.ColonizedStarSystem.Destroyed)
            {
                this.ColonizedStarSystem.Refresh(false);
            }
        }

        this.ColonizedStarSystem = null;
    }

    /// <summary>
    /// Unsubscribes from terraformation only when both the star system and the cached reference
    /// planet are set. Unlike Unbind, it does not remove this object from the star system's
    /// children or unsubscribe from state changes.
    /// </summary>
    public void Release()
    {
        if (this.ColonizedStarSystem != null && this.referencePlanet != null)
        {
            this.Planet.OnTerraformed -= this.Planet_OnTerraformed;
        }

        this.ColonizedStarSystem = null;
    }

    /// <summary>
    /// SetColonizedPlanet runs before the descriptor lookup, so a missing descriptor leaves the
    /// planet marked as colonized but without the status descriptor, and the error is logged.
    /// </summary>
    public void Colonize()
    {
        this.Planet.SetColonizedPlanet(this);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        SimulationDescriptor simulationDescriptor;
        if (!simulationDescriptorDatabase.TryGetValue(ColonizedPlanet.ReadOnlyPlanetStatusColonized, out simulationDescriptor))
        {
            Game.LogError("Could not retrieve SimulationDescriptor '{0}'", ColonizedPlanet.ReadOnlyPlanetStatusColonized);
            return;
        }

        // The status descriptor is added to both objects directly, then both are refreshed so the
        // planet and its star system see the new status.
        this.AddDescriptor(simulationDescriptor);
        this.Planet.AddDescriptor(simulationDescriptor);
        this.Planet.Refresh(false);
        this.ColonizedStarSystem.Refresh(false);
    }

    /// <summary>
    /// Acts only when the planet points back to this object, so a planet already taken over by
    /// another colony is left unchanged.
    /// </summary>
    public void Decolonize()
    {
        if (this.Planet.ColonizedPlanet != this)
        {
            return;
        }

        this.Planet.SetColonizedPlanet(null);
        this.RemoveDescriptorByName(ColonizedPlanet.ReadOnlyPlanetStatusColonized);
        this.Planet.RemoveDescriptorByName(ColonizedPlanet.ReadOnlyPlanetStatusColonized);
        this.Planet.Refresh(false);
        this.ColonizedStarSystem.Refresh(false);
    }

    /// <summary>
    /// Applies the descriptors to the first deposit whose Index matches; later deposits with the
    /// same index are not touched. The refresh still runs when nothing matches. It goes through the
    /// whole empire when one is bound, otherwise only through this object.
    /// </summary>
    public void AddDesriptorsOnColonizedResourceDeposit(int resourceDepositIndex, List<SimulationDescriptor> descriptors)
    {
        for (int index = 0; index < this.colonizedResourceDeposits.Count; index++)
        {
            if (this.colonizedResourceDeposits[index].Index == resourceDepositIndex)
            {
                for (int iIndex = 0; iIndex < descriptors.Count; iIndex++)
                {
                    this.colonizedResourceDeposits[index].AddDescriptor(descriptors[iIndex]);
                }

                break;
            }
        }

        if (this.Empire != null)
        {
            this.Empire.Refresh();
        }
        else
        {
            this.Refresh();
        }
    }

    public void CreateColonizedResourceDeposits(Planet planet)
    {
        if (planet != null)
        {
            for (int index = 0; index < planet.ResourceDeposits.Count; index++)
            {
                this.CreateColonizedResourceDeposit(planet.ResourceDeposits[index]);
            }
        }
    }

    /// <summary>
    /// The deposit is both tracked in the list and registered as a simulation child;
    /// RemoveColonizedResourceDeposit undoes both.
    /// </summary>
    public ColonizedResourceDeposit CreateColonizedResourceDeposit(ResourceDeposit referenceResourceDeposit)
    {
        ColonizedResourceDeposit colonizedResourceDeposit = new ColonizedResourceDeposit(this, referenceResourceDeposit);
        this.colonizedResourceDeposits.Add(colonizedResourceDeposit);
        this.AddChild(colonizedResourceDeposit);
        return colonizedResourceDeposit;
    }

    /// <summary>
    /// Matches by Index only and removes the first match; when no deposit matches, nothing changes.
    /// </summary>
    public void RemoveColonizedResourceDeposit(ResourceDeposit referenceResourceDeposit)
    {
        for (int i = 0; i < this.colonizedResourceDeposits.Count; i++)
        {
            ColonizedResourceDeposit currentDeposit = this.ColonizedResourceDeposits[i];
            if (referenceResourceDeposit.Index == currentDeposit.Index)
            {
                this.colonizedResourceDeposits.Remove(currentDeposit);
                this.RemoveChild(currentDeposit);
                break;
            }
        }
    }

    /// <summary>
    /// Both TryResolve overloads return false with an empty or null result, so no mapping or
    /// interpreter context override is supplied.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = string.Empty;
        return false;
    }

    public bool TryResolve(out InterpreterContext context)
    {
        context = null;
        return false;
    }

    #region Population specific

    /// <summary>
    /// Returns the live dictionary, so a caller that changes it bypasses the reserve-level
    /// recomputation and refreshes that the population methods perform.
    /// </summary>
    public Dictionary<StaticString, Population> PopulationsByAffinity
    {
        get
        {
            return this.populationsByAffinity;
        }
    }

    public bool CanMovePopulation
    {
        get
        {
            return this.ColonizedStarSystem != null && this.ColonizedStarSystem.CanMovePopulation;
        }
    }

    public int PopulationCount
    {
        get
        {
            // Read from the simulation property and rounded rather than summed from
            // PopulationsByAffinity.
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Planet.Population));
        }
    }

    public int MaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Planet.MaximumPopulation));
        }
    }

    public int BaseMaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Planet.BaseMaximumPopulation));
        }
    }

    public int MaxPopulationUnderOverPopulation
    {
        get
        {
            // A MaxPopulation of 10 with a percent of 1.2 gives 12; with 0.95 it gives 9.5,
            // floored to 9.
            return Mathf.FloorToInt(this.MaxPopulation * this.GetPropertyValue(SimulationProperties.Planet.PopulationPercentForOverPopulation));
        }
    }

    /// <summary>
    /// A missing affinity returns false even when populationCount is 0 or negative.
    /// </summary>
    public bool HasPopulation(StaticString affinity, int populationCount)
    {
        Population population = null;
        if (this.populationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count >= populationCount;
        }

        return false;
    }

    /// <summary>
    /// With a maximum of 8 and 6 present, 2 slots are free: a request for 2 passes and 3 fails.
    /// When the current count exceeds the maximum, the free count is negative and every positive
    /// request fails.
    /// </summary>
    public bool CanWelcomePopulationCount(int populationCount)
    {
        int populationMax = this.MaxPopulation;
        int populationCurrent = this.PopulationCount;

        int populationAvailableSlot = populationMax - populationCurrent;

        return populationAvailableSlot >= populationCount;
    }

    /// <summary>
    /// Accepts when everything fits, when the planet already holds more than one affinity, or when
    /// the incoming affinity is not present. With a maximum of 5, 5 present, and a single affinity
    /// A, 2 incoming A fails and 2 incoming B passes.
    /// </summary>
    public bool CanWelcomeSomeOfPopulation(TransitingPopulation incomingPopulation)
    {
        // theoric new population
        int maxPop = this.MaxPopulation;
        int actualPop = this.PopulationCount;
        int newPopCount = actualPop + incomingPopulation.Count;


        // check if the new pop can be handled
        if (newPopCount <= maxPop)
        {
            return true;
        }

        // if we have already mixed pops
        if (this.PopulationsByAffinity.Count > 1)
        {
            return true;
        }

        // if the incoming pop is not the same as what we have
        return !this.PopulationsByAffinity.ContainsKey(incomingPopulation.Affinity);
    }

    /// <summary>
    /// Returns how many could not be placed. With a maximum of 10 and 7 present, adding 5 places 3
    /// and returns 2. When there is no free slot, or no definition exists for the affinity, the
    /// full count is returned. CreatePopulation inserts the population into the dictionary before
    /// its count is raised.
    /// </summary>
    public int AddPopulation(StaticString affinity, int populationToAddCount)
    {
        int populationMax = this.MaxPopulation;
        int populationCurrent = this.PopulationCount;

        int populationAvailableSlot = populationMax - populationCurrent;
        if (populationAvailableSlot <= 0)
        {
            return populationToAddCount;
        }

        int remainingPopulation = populationToAddCount;

        PopulationPlanet populationPlanet = this.CreatePopulation(affinity);
        if (populationPlanet != null)
        {
            if (populationToAddCount > populationAvailableSlot)
            {
                remainingPopulation = populationToAddCount - populationAvailableSlot;
                populationToAddCount = populationAvailableSlot;
            }
            else
            {
                remainingPopulation = 0;
            }

            populationPlanet.AddPopulation(populationToAddCount);

            // After a PopulationCount change, we need to refresh department of interior reserve
            DepartmentOfTheInterior.ComputeColonizedPlanetReserveLevels(this);

            this.Refresh();

            // The empire-wide population for the same affinity is refreshed so its totals include
            // this planet's change.
            PopulationEmpire populationEmpire = this.DepartmentOfTheInterior.GetPopulationByAffinity(affinity) as PopulationEmpire;
            if (populationEmpire != null)
            {
                populationEmpire.Refresh(false);
            }
        }

        return remainingPopulation;
    }

    /// <summary>
    /// Returns how many were not removed. A request of 0 returns 0; an empty planet, a missing or
    /// non-planet population, or an unmovable one (unless ignoreUnmovable is set) returns the full
    /// request. With 4 present, removing 6 removes 4, destroys the population and returns 2.
    /// </summary>
    public int RemovePopulation(StaticString affinity, int populationToRemoveCount, bool ignoreUnmovable = false)
    {
        if (populationToRemoveCount == 0)
        {
            return 0;
        }

        int populationCount = PopulationCount;

        if (populationCount == 0)
        {
            return populationToRemoveCount;
        }

        Population population = this.GetPopulationByAffinity(affinity);

        int remainingPopulation = populationToRemoveCount;

        // When this check fails, remainingPopulation keeps the full request and no reserve
        // recomputation or refresh happens.
        if (population != null && population is PopulationPlanet)
        {
            if (population.PopulationDefinition != null
                && population.PopulationDefinition.IsUnmovable
                && ignoreUnmovable == false)
            {
                Diagnostics.LogError("Population {0} is unmovable", population.PopulationDefinition.Name);
                return populationToRemoveCount;
            }

            PopulationPlanet populationPlanet = population as PopulationPlanet;

            int removablePopulationSlot = populationPlanet.Count;
            if (populationToRemoveCount > removablePopulationSlot)
            {
                remainingPopulation = populationToRemoveCount - removablePopulationSlot;
                populationToRemoveCount = removablePopulationSlot;
            }
            else
            {
                remainingPopulation = 0;
            }

            populationPlanet.RemovePopulation(populationToRemoveCount);

            // An emptied population is destroyed so that PopulationsByAffinity never keeps a
            // zero-count entry through this path.
            if (populationPlanet.Count == 0)
            {
                this.DestroyPopulation(populationPlanet);
            }

            // After a PopulationCount change, we need to refresh department of interior reserve
            DepartmentOfTheInterior.ComputeColonizedPlanetReserveLevels(this);

            this.Refresh();

            PopulationEmpire populationEmpire = this.DepartmentOfTheInterior.GetPopulationByAffinity(affinity) as PopulationEmpire;
            if (populationEmpire != null)
            {
                populationEmpire.Refresh(false);
            }
        }

        return remainingPopulation;
    }

    /// <summary>
    /// Builds the outgoing populations needed to make room for incomingPopulationCount. The
    /// preferred affinity is taken first, then others in dictionary order. The incoming affinity
    /// and unmovable populations are skipped. With 5 incoming A, preferred B holding 2 and C
    /// holding 4, the result is B 2 and C 3; the total can fall short when too little is movable.
    /// </summary>
    public List<TransitingPopulation> GetSwappablePopulationList(StaticString incomingPopulationAffinity, int incomingPopulationCount, StaticString populationToSwapFirst)
    {
        List<TransitingPopulation> retval = new List<TransitingPopulation>();
        int remainingPopulation = incomingPopulationCount;

        if (remainingPopulation == 0)
        {
            return retval;
        }

        TransitingPopulation transitingPopulation;

        if (!string.IsNullOrEmpty(populationToSwapFirst)
            && incomingPopulationAffinity != populationToSwapFirst
            && this.PopulationsByAffinity.ContainsKey(populationToSwapFirst)
            && !this.PopulationsByAffinity[populationToSwapFirst].PopulationDefinition.IsUnmovable)
        {
            transitingPopulation = new TransitingPopulation(populationToSwapFirst, System.Math.Min(this.PopulationsByAffinity[populationToSwapFirst].Count, remainingPopulation), false);
            remainingPopulation -= transitingPopulation.Count;
            retval.Add(transitingPopulation);
        }

        if (remainingPopulation > 0)
        {
            foreach (var kvp in this.PopulationsByAffinity)
            {
                // Excluding populationToSwapFirst here keeps it from being counted twice after the
                // first step has already taken it.
                if (kvp.Value.Affinity != incomingPopulationAffinity
                    && kvp.Value.Affinity != populationToSwapFirst
                    && !kvp.Value.PopulationDefinition.IsUnmovable)
                {
                    transitingPopulation = new TransitingPopulation(kvp.Value.Affinity, System.Math.Min(kvp.Value.Count, remainingPopulation), false);
                    remainingPopulation -= transitingPopulation.Count;
                    retval.Add(transitingPopulation);

                    if (remainingPopulation == 0)
                    {
                        break;
                    }
                }
            }
        }

        return retval;
    }

    /// <summary>
    /// Creates the population but does not store it in PopulationsByAffinity; CreatePopulation does
    /// that. It needs a bound Empire with a faction, because major status, assimilation and
    /// guardian status are set from them. It returns null with a warning when the database has no
    /// definition for the affinity.
    /// </summary>
    public PopulationPlanet CreateNewPopulation(StaticString affinity, bool doBind = true)
    {
        // Check if this populationaffinity is linked to a population
        IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>();
        PopulationDefinition populationDefinition = null;

        if (database.TryGetValue(affinity, out populationDefinition))
        {
            PopulationPlanet populationPlanet = new PopulationPlanet(this, populationDefinition, doBind);
            populationPlanet.SetAsMajorPopulation(this.Empire.Faction.MajorPopulationAffinity != null && this.Empire.Faction.MajorPopulationAffinity.Affinity == populationPlanet.Affinity, this.Empire.Faction);
            populationPlanet.RefreshAssimilation(this.Empire);
            populationPlanet.CheckForGuardianStatus(this.Empire);
            populationPlanet.CheckForCustomAffinity();

            return populationPlanet;
        }

        Diagnostics.LogWarning("The population based on the affinity '{0}' can not be created. The PopulationDefinitions.xml does not define a population linked to this affinity", affinity);
        return null;
    }

    /// <summary>
    /// Disposes and clears without recomputing reserve levels or refreshing, unlike
    /// RemovePopulation.
    /// </summary>
    public void DestroyAllPopulations()
    {
        foreach (Population population in this.populationsByAffinity.Values)
        {
            population.Dispose();
        }

        this.populationsByAffinity.Clear();
    }

    public Population GetPopulationByAffinity(StaticString affinity)
    {
        Population population = null;
        this.populationsByAffinity.TryGetValue(affinity, out population);
        return population;
    }

    public int GetPopulationCountByAffinity(StaticString affinity)
    {
        Population population = null;
        if (this.populationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count;
        }

        return 0;
    }

    public void RefreshPopulationsAspirations()
    {
        // The foreach casts each stored value to PopulationPlanet, so every population in the
        // dictionary must be of that type; the same holds for the next two methods.
        foreach (PopulationPlanet populationPlanet in this.populationsByAffinity.Values)
        {
            populationPlanet.RefreshActiveAspirations();
        }

        this.Refresh(false);
    }

    public void RefreshPopulationMajority()
    {
        foreach (PopulationPlanet populationPlanet in this.populationsByAffinity.Values)
        {
            // A population is major only when the faction defines a major affinity and it equals
            // this population's affinity; every other population is set as not major.
            populationPlanet.SetAsMajorPopulation(this.Empire.Faction.MajorPopulationAffinity != null && this.Empire.Faction.MajorPopulationAffinity.Affinity == populationPlanet.Affinity, this.Empire.Faction);
        }
    }

    public void RefreshPopulationAssimilation()
    {
        foreach (PopulationPlanet populationPlanet in this.populationsByAffinity.Values)
        {
            populationPlanet.RefreshAssimilation(this.Empire);
        }
    }

    public void DestroyPopulation(StaticString affinity)
    {
        Population population = this.GetPopulationByAffinity(affinity);
        if (population != null)
        {
            this.DestroyPopulation(population);
        }
    }

    /// <summary>
    /// Gets the existing population or creates and stores a new one. An existing entry that is not
    /// a PopulationPlanet yields null. Reserve levels are recomputed even when nothing was created.
    /// </summary>
    private PopulationPlanet CreatePopulation(StaticString affinity)
    {
        PopulationPlanet populationPlanet = null;
        if (!this.populationsByAffinity.ContainsKey(affinity))
        {
            populationPlanet = this.CreateNewPopulation(affinity, true);
            if (populationPlanet != null)
            {
                this.populationsByAffinity.Add(affinity, populationPlanet);
            }
        }
        else
        {
            populationPlanet = this.populationsByAffinity[affinity] as PopulationPlanet;
        }

        DepartmentOfTheInterior.ComputeColonizedPlanetReserveLevels(this);
        return populationPlanet;
    }

    /// <summary>
    /// Removes the entry by its affinity when present and disposes the population in every case,
    /// including when it was not in the dictionary.
    /// </summary>
    private void DestroyPopulation(Population populationPlanet)
    {
        if (this.populationsByAffinity.ContainsKey(populationPlanet.Affinity))
        {
            this.populationsByAffinity.Remove(populationPlanet.Affinity);
        }

        populationPlanet.Dispose();
    }

    #endregion

    #region Improvements

    /// <summary>
    /// Ignores an improvement without a definition. Otherwise every existing improvement is
    /// unregistered from the entity repository and removed before the new one is attached, so
    /// through this method the planet holds at most one improvement at a time.
    /// </summary>
    public void AddPlanetImprovement(PlanetImprovement planetImprovement)
    {
        if (planetImprovement.PlanetImprovementDefinition == null)
        {
            return;
        }

        // Remove the previous improvement if there was one
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        // Iterates backwards because RemovePlanetImprovement shrinks the list while the loop runs.
        for (int i = this.planetImprovements.Count - 1; i >= 0; i--)
        {
            gameEntityRepositoryService.Unregister(this.planetImprovements[i]);
            RemovePlanetImprovement(this.planetImprovements[i]);
        }

        InternalAddPlanetaryImprovement(planetImprovement);
        this.planetImprovements.Add(planetImprovement);

        this.OnPlanetImprovementCollectionChange(CollectionChangeAction.Add, planetImprovement);
    }

    /// <summary>
    /// Only an improvement found in the list is detached and disposed; otherwise nothing happens
    /// and false is returned.
    /// </summary>
    public bool RemovePlanetImprovement(PlanetImprovement planetImprovement)
    {
        if (this.planetImprovements.Remove(planetImprovement))
        {
            this.RemoveChild(planetImprovement);
            planetImprovement.Dispose();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shared by AddPlanetImprovement and Load so both set the improvement's Context and register
    /// it as a child in the same way.
    /// </summary>
    private void InternalAddPlanetaryImprovement(PlanetImprovement planetImprovement)
    {
        planetImprovement.Context = this;
        this.AddChild(planetImprovement);
    }

    #endregion

    #endregion

    StaticString[] IConstructibleContext.ConstructibleCategories
    {
        get
        {
            return ColonizedPlanet.ConstructibleCategories;
        }
    }

    public static List<StaticString> PropagatedPlanetProperties
    {
        get
        {
            // Keeps only definitions in the planet category; the list is cached from then on.
            if (propagatedPlanetProperties == null)
            {
                propagatedPlanetProperties = new List<StaticString>();

                IDatabase<PropagatedPlanetPropertyDefinition> propagatedPlanetPropertyDefinitionDatabase = Databases.GetDatabase<PropagatedPlanetPropertyDefinition>();
                foreach (PropagatedPlanetPropertyDefinition propagatedSimulationObjectPropertyDefinition in propagatedPlanetPropertyDefinitionDatabase)
                {
                    if (propagatedSimulationObjectPropertyDefinition.Category == PropagatedSimulationElementDefinition.CategoryPlanet)
                    {
                        propagatedPlanetProperties.Add(propagatedSimulationObjectPropertyDefinition.Name);
                    }
                }
            }

            return propagatedPlanetProperties;
        }
    }

    public static List<StaticString> PropagatedPlanetDescriptors
    {
        get
        {
            // Filled the same way as PropagatedPlanetProperties, but from the descriptor
            // definitions database.
            if (propagatedPlanetDescriptors == null)
            {
                propagatedPlanetDescriptors = new List<StaticString>();

                IDatabase<PropagatedPlanetDescriptorDefinition> propagatedPlanetDescriptorDefinitionDatabase = Databases.GetDatabase<PropagatedPlanetDescriptorDefinition>();
                foreach (PropagatedPlanetDescriptorDefinition propagatedSimulationObjectDescriptorDefinition in propagatedPlanetDescriptorDefinitionDatabase)
                {
                    if (propagatedSimulationObjectDescriptorDefinition.Category == PropagatedSimulationElementDefinition.CategoryPlanet)
                    {
                        propagatedPlanetDescriptors.Add(propagatedSimulationObjectDescriptorDefinition.Name);
                    }
                }
            }

            return propagatedPlanetDescriptors;
        }
    }

    #region In

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // GUID goes through ulong because the serializer handles the primitive value; the cast
        // converts it back on read.
        this.GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", (ulong)this.GUID);
        this.Orbit = serializer.SerializeAttribute<int>("Orbit", this.Orbit);
    }

    /// <summary>
    /// On read, populations fill the existing readonly dictionary (FillExisting keeps the same
    /// instance), while improvements and deposits replace their list fields. Populations and
    /// deposits are then re-added as simulation children; improvements are reattached later by
    /// Load.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        serializer.SerializeElement<StaticString, Population>("PopulationsByAffinity", this.PopulationsByAffinity, SerializationOption.SerializeTypeName | SerializationOption.FillExisting);
        this.planetImprovements = serializer.SerializeElement<PlanetImprovement>("PlanetImprovements", this.planetImprovements, "StarSystemImprovement");
        // Content under the ColonizedMoons element is skipped and not read into this object.
        serializer.Skip("ColonizedMoons");
        this.colonizedResourceDeposits = serializer.SerializeElement<ColonizedResourceDeposit>("ColonizedResourceDeposits", this.colonizedResourceDeposits, "Deposit");
        uint version = versionProvider.GetVersionNumber();

        if (version < 1)
        {
            // PatchSimulationValueDuplication runs after the elements are handled, so it acts on
            // the deserialized simulation object.
            PatchSimulationValueDuplication();
        }

        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            foreach (KeyValuePair<StaticString, Population> kvp in this.PopulationsByAffinity)
            {
                this.AddChild(kvp.Value);
            }

            for (int i = 0; i < this.colonizedResourceDeposits.Count; i++)
            {
                this.AddChild(this.colonizedResourceDeposits[i]);
            }
        }
    }

    /// <summary>
    /// Resets to 0 the base value of each of the five raw yield properties (dust, food, industry,
    /// prestige, science) whose base is non-zero; every other property keeps its value.
    /// </summary>
    private void PatchSimulationValueDuplication()
    {
        for (int index = 0; index < this.SimulationObject.Properties.Count; index++)
        {
            SimulationProperty simulationProperty = this.SimulationObject.Properties.Data[index];

            if (simulationProperty.BaseValue != 0.0f)
            {
                if (simulationProperty.Name == SimulationProperties.Planet.PlanetRawDust
                    || simulationProperty.Name == SimulationProperties.Planet.PlanetRawFood
                    || simulationProperty.Name == SimulationProperties.Planet.PlanetRawIndustry
                    || simulationProperty.Name == SimulationProperties.Planet.PlanetRawPrestige
                    || simulationProperty.Name == SimulationProperties.Planet.PlanetRawScience)
                {
                    this.SimulationObject.SetPropertyBaseValue(simulationProperty.Name, 0f);
                }
            }
        }
    }

    /// <summary>
    /// After setting its own base value, a propagated property is mirrored only when both objects
    /// have it. This object is refreshed first so the computed value is current, and that computed
    /// value, not the base, becomes the planet's base. If the refreshed value is 5 while the base
    /// is 3, the planet's base becomes 5. Both objects are refreshed afterwards.
    /// </summary>
    public override void SetPropertyBaseValue(StaticString propertyName, float value)
    {
        base.SetPropertyBaseValue(propertyName, value);

        Game.Assert(ColonizedPlanet.PropagatedPlanetProperties != null);

        if (ColonizedPlanet.PropagatedPlanetProperties.Contains(propertyName))
        {
            SimulationObjectWrapper propagationSource = this;
            SimulationObjectWrapper propagationTarget = this.Planet;

            if (!propagationSource.HasProperty(propertyName) || !propagationTarget.HasProperty(propertyName))
            {
                return;
            }

            propagationSource.Refresh(false);
            propagationTarget.SetPropertyBaseValue(propertyName, propagationSource.GetPropertyValue(propertyName));
            propagationSource.Refresh();
            propagationTarget.Refresh();
        }
    }

    /// <summary>
    /// The descriptor overrides apply the change to this object first and forward it to the
    /// reference planet only when the descriptor name is in the propagated list.
    /// </summary>
    public override void SwapDescriptor(SimulationDescriptor descriptor)
    {
        base.SwapDescriptor(descriptor);

        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);

        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptor.Name))
        {
            this.Planet.SwapDescriptor(descriptor);
        }
    }

    /// <summary>
    /// BuildSimulationObject and Colonize go through this override too, so their descriptors reach
    /// the planet when listed as propagated.
    /// </summary>
    public override void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
    {
        base.AddDescriptor(descriptor, silent);

        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);

        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptor.Name))
        {
            this.Planet.AddDescriptor(descriptor, silent);
        }
    }

    public override void RemoveDescriptor(SimulationDescriptor descriptor)
    {
        base.RemoveDescriptor(descriptor);

        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);

        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptor.Name))
        {
            this.Planet.RemoveDescriptor(descriptor);
        }
    }

    public override void RemoveDescriptorByName(StaticString descriptorName)
    {
        base.RemoveDescriptorByName(descriptorName);

        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);

        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptorName))
        {
            this.Planet.RemoveDescriptorByName(descriptorName);
        }
    }

    #endregion

    #region Out

    /// <summary>
    /// The loaded text needs a bound star system, because only a non-null Empire is checked before
    /// the node is read.
    /// </summary>
    public override string ToString()
    {
        if (this.Empire != null)
        {
            return this.Empire + "'s colonized planet #" + this.Orbit + " on " + this.ColonizedStarSystem.Node;
        }

        return "ColonizedPlanet (not loaded)";
    }

    #endregion

    #region Virtual

    /// <summary>
    /// Every refresh re-runs the guardian check.
    /// </summary>
    protected override void OnRefreshed()
    {
        base.OnRefreshed();

        this.CheckForNewGuardianPopulation();
    }

    /// <summary>
    /// Managed children are disposed only in the disposing path. Improvements have their Context
    /// cleared before disposal, and the improvement list is cleared in both paths.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            for (int index = 0; index < this.planetImprovements.Count; index++)
            {
                this.planetImprovements[index].Context = null;
                this.planetImprovements[index].Dispose();
            }

            foreach (PopulationPlanet populationPlanet in this.populationsByAffinity.Values)
            {
                populationPlanet.Dispose();
            }

            this.populationsByAffinity.Clear();

            for (int index = 0; index < this.colonizedResourceDeposits.Count; index++)
            {
                this.colonizedResourceDeposits[index].Dispose();
            }

            this.colonizedResourceDeposits.Clear();
        }

        this.planetImprovements.Clear();
        base.Dispose(disposing);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Copies the planet's simulation data, adds the descriptor named ClassColonizedPlanet
    /// (asserting that it exists), and refreshes so the copied values are computed with that
    /// descriptor.
    /// </summary>
    private void BuildSimulationObject(Planet referencePlanet)
    {
        this.SimulationObject.Copy(referencePlanet.SimulationObject);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        SimulationDescriptor descriptor = simulationDescriptorDatabase.GetValue("ClassColonizedPlanet");
        Game.AssertNotNull(descriptor);
        this.AddDescriptor(descriptor);
        this.Refresh();
    }

    /// <summary>
    /// Applies the terraformation definition to this colonized planet, then refreshes the whole
    /// empire when one is bound so empire totals include the change.
    /// </summary>
    private void Planet_OnTerraformed(object sender, PlanetTerraformationEventArgs e)
    {
        PlanetTerraformationDefinition planetTerraformationDefinition = e.PlanetTerraformationDefinition;

        planetTerraformationDefinition.Apply(this);

        if (this.Empire != null)
        {
            this.Empire.Refresh();
        }
    }

    /// <summary>
    /// Runs only for a star system in Colony state that is not an ExploitedStarSystem. When the
    /// computed Guardians value is positive, the base value is lowered by one, that many guardian
    /// population units are transferred to this planet through the interior department, and the
    /// same count is registered with the guardians service. For a computed value of 2, the base
    /// drops by 1 and 2 units are transferred and registered.
    /// </summary>
    private void CheckForNewGuardianPopulation()
    {
        if (this.ColonizedStarSystem.State == StarSystemState.Colony && !(this.ColonizedStarSystem is ExploitedStarSystem))
        {
            int numberOfGuardian = (int)this.GetPropertyValue(SimulationProperties.Planet.Guardians);

            if (numberOfGuardian > 0)
            {
                float currentPropertyValue = this.SimulationObject.GetPropertyBaseValue(SimulationProperties.Planet.Guardians);
                this.SetPropertyBaseValue(SimulationProperties.Planet.Guardians, currentPropertyValue - 1);

                this.DepartmentOfTheInterior.TransferPopulationOnStarSystem(this.ColonizedStarSystem, GuardiansManager.GuardianAffinityName, numberOfGuardian, this, false);

                IGuardiansService guardiansService = Services.GetService<IGuardiansService>();

                guardiansService.RegisterNewGuardianPopulation(numberOfGuardian);
            }
        }
    }

    /// <summary>
    /// Only a transition into the Colony state triggers the guardian check.
    /// </summary>
    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        if (e.State == StarSystemState.Colony)
        {
            this.CheckForNewGuardianPopulation();
        }
    }

    /// <summary>
    /// Yields the dictionary values lazily, so changing PopulationsByAffinity while iterating will
    /// make the enumeration throw.
    /// </summary>
    private IEnumerable<Population> GetPopulations()
    {
        foreach (KeyValuePair<StaticString, Population> keyPairValue in populationsByAffinity)
        {
            yield return keyPairValue.Value;
        }
    }

    /// <summary>
    /// Raises the event only when a handler is attached, with this object as the sender.
    /// </summary>
    private void OnPlanetImprovementCollectionChange(CollectionChangeAction action, object element)
    {
        if (this.PlanetImprovementCollectionChange != null)
        {
            this.PlanetImprovementCollectionChange(this, new CollectionChangeEventArgs(action, element));
        }
    }

    #endregion

    Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.SimulationObject
    {
        get
        {
            return SimulationObject;
        }
    }

    /// <summary>
    /// Cost resolution uses this planet's simulation object, while the stock location is the
    /// containing star system, so a bound system is required.
    /// </summary>
    IGameEntity ICostResolutionContext.StockLocation
    {
        get
        {
            return this.ColonizedStarSystem;
        }
    }

    Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.StockLocationSimulationObject
    {
        get
        {
            return this.ColonizedStarSystem.SimulationObject;
        }
    }
}
