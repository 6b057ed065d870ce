/*
 * Holds population waiting at a colonized star system, grouped by affinity, along with a
 * destination system for automated ships. Bind must come before the members that use StarSystem.
 * The destination can start as a saved GUID that is looked up the first time it is read.
 * TransferPopulation moves people between the spaceport and a planet through
 * DepartmentOfTheInterior, and ServerSendPopulation posts an order that carries all current
 * population to the destination. The destination is cleared when it is destroyed or its state
 * becomes Lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Base.Simulation.Game.Orders.DepartmentOfLabour;

public class Spaceport : SimulationObjectWrapper, ICappedPopulationOwner<Population>, INodePositionProvider, IPopulationOwner<Population>
{
    public Spaceport()
    {
        PopulationsByAffinity = new Dictionary<StaticString, Population>();
    }

    /// <summary>
    /// A null dictionary is replaced with an empty one, and a nonzero GUID is kept as a pending
    /// destination until CurrentDestination is first read.
    /// </summary>
    public Spaceport(Dictionary<StaticString, Population> populationsByAffinity, ulong destinationGUID = 0UL)
    {
        PopulationsByAffinity = (populationsByAffinity ?? new Dictionary<StaticString, Population>());
        this.destinationGUID = (GameEntityGUID)destinationGUID;
    }

    public event Action OnPopulationChanged;

    public event Action OnDestinationChanged;

    public ColonizedStarSystem CurrentDestination
    {
        get
        {
            // The lookup runs at most once, because the pending GUID is set to zero whether or not
            // it succeeds; if it fails, the error is logged and the destination stays null.
            if (currentDestination == null && destinationGUID != GameEntityGUID.Zero)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                IGameEntityRepositoryService gameEntityRepositoryService = service;
                ColonizedStarSystem colonizedStarSystem;
                if (!gameEntityRepositoryService.TryGetValue(destinationGUID, out colonizedStarSystem))
                {
                    Diagnostics.LogError("Spaceport on {0} cannot find its destination: ColonizedStarSystem #{1}", new object[]
                    {                        
                        StarSystem.LocalizedName,
                        destinationGUID
                    });
                }

                destinationGUID = GameEntityGUID.Zero;
                currentDestination = colonizedStarSystem;
                if (currentDestination != null)
                {
                    // Subscribing here means a destination loaded from a save is also cleared when
                    // it is lost, just like one chosen through SetDestination.
                    currentDestination.OnStarSystemStateChanged += CurrentDestination_OnStarSystemStateChanged;
                }
            }

            return currentDestination;
        }
        private set
        {
            currentDestination = value;
        }
    }

    public NodePosition NodePosition
    {
        get
        {
            return StarSystem.NodePosition;
        }
    }

    public ColonizedStarSystem StarSystem { get; private set; }

    public Empire Empire
    {
        get
        {
            if (StarSystem != null)
            {
                return StarSystem.Empire;
            }

            return null;
        }
    }

    public Dictionary<StaticString, Population> PopulationsByAffinity { get; private set; }

    public int PopulationCount
    {
        get
        {
            if (PopulationsByAffinity != null)
            {
                return PopulationsByAffinity.Sum((KeyValuePair<StaticString, Population> population) => population.Value.Count);
            }

            return 0;
        }
    }

    public int MaxPopulation
    {
        get
        {
            if (StarSystem != null)
            {
                // Uses the smaller of current capacity and maximum capacity, truncated toward
                // zero; for example, capacity 12.7 with maximum 10 gives 10, and capacity 7.9 with
                // maximum 10 gives 7.
                return (int)Mathf.Min(StarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SpaceportCapacity), StarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SpaceportMaximumCapacity));
            }
            return 0;
        }
    }

    public int BaseMaxPopulation
    {
        get
        {
            if (StarSystem != null)
            {
                return (int)StarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SpaceportMaximumCapacity);
            }
            return 0;
        }
    }

    public bool CanMovePopulation
    {
        get
        {
            return !StarSystem.Node.IsLocked;
        }
    }

    /// <summary>
    /// Subscribing to the empire's interior department lets the spaceport drop a destination that
    /// has been destroyed.
    /// </summary>
    public void Bind(ColonizedStarSystem starSystem)
    {
        StarSystem = starSystem;
        departmentOfTheInterior = StarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        departmentOfTheInterior.ColonizedStarSystemCollectionChange += DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
    }

    /// <summary>
    /// Each population is loaded with a null argument, which matches how AddPopulation creates them
    /// with no owner.
    /// </summary>
    public void Load()
    {
        foreach (KeyValuePair<StaticString, Population> affinityEntry in PopulationsByAffinity)
        {
            affinityEntry.Value.Load(null);
        }
    }

    /// <summary>
    /// Conditions are checked in order and the first failure sets the flag; a missing star system
    /// or simulation object returns false with a null flag.
    /// </summary>
    public bool CanCreateAutomatedShip(out StaticString failureFlag)
    {
        failureFlag = null;
        if (StarSystem == null || StarSystem.SimulationObject == null)
        {
            return false;
        }

        if (StarSystem.Node.IsLocked)
        {
            failureFlag = FailureFlags.SystemIsBeingFrozen;
            return false;
        }

        if (StarSystem.IsUnderSiege)
        {
            failureFlag = FailureFlags.SpaceportUnderSege;
            return false;
        }

        if (StarSystem.IsBeingBlockaded)
        {
            failureFlag = FailureFlags.SpaceportUnderBlockade;
            return false;
        }

        if (CurrentDestination == null)
        {
            failureFlag = FailureFlags.SpaceportNoDestination;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null when the affinity has no entry.
    /// </summary>
    public Population GetPopulationByAffinity(StaticString affinity)
    {
        Population result;
        PopulationsByAffinity.TryGetValue(affinity, out result);
        return result;
    }

    public int GetPopulationCountByAffinity(StaticString affinity)
    {
        Population population;
        if (PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count;
        }

        return 0;
    }

    public bool IsAvailable()
    {
        return MaxPopulation > 0 && !(StarSystem is ExploitedStarSystem);
    }

    /// <summary>
    /// A positive count moves people from the planet into the spaceport, clamped to free room here;
    /// for example, max 10 with 8 present turns a request of 5 into 2. A negative count moves
    /// people out, and the signed amount actually applied is returned.
    /// </summary>
    public int TransferPopulation(StaticString affinity, int populationToTransferCount, ColonizedPlanet planet)
    {
        if (populationToTransferCount == 0)
        {
            return 0;
        }

        if (populationToTransferCount > 0)
        {
            populationToTransferCount = Mathf.Min(populationToTransferCount, MaxPopulation - PopulationCount);
        }
        else
        {
            // Clamped to free room on the planet and to the people of that affinity present here.
            // For example, planet room 2 with a request of -5 moves -2.
            populationToTransferCount = -Mathf.Min(-populationToTransferCount, Mathf.Min(planet.MaxPopulation - planet.PopulationCount, GetPopulationCountByAffinity(affinity)));
        }

        Population population;
        if (!PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            // A missing affinity gets an empty entry without raising OnPopulationChanged; if the
            // clamped amount is 0, that entry is removed again below.
            population = AddPopulation(affinity, 0, true);
        }

        int newPopulationCount = populationToTransferCount + population.Count;
        // An entry that reaches zero is removed and disposed instead of being kept at zero.
        if (newPopulationCount != 0)
        {
            population.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, newPopulationCount);
            population.Refresh(false);
        }
        else
        {
            PopulationsByAffinity.Remove(population.Affinity);
            population.Dispose();
        }

        DepartmentOfTheInterior empireInterior = StarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        // The planet side is given the opposite sign, so the two sides always net to zero.
        empireInterior.TransferPopulationOnStarSystem(StarSystem, affinity, -populationToTransferCount, planet, false);
        if (OnPopulationChanged != null)
        {
            OnPopulationChanged();
        }

        return populationToTransferCount;
    }

    /// <summary>
    /// Creates the affinity entry from the PopulationDefinition database when it is missing, and
    /// returns null, with a warning, when no definition has that name. Passing silent as true
    /// suppresses the change event.
    /// </summary>
    public PopulationPlanet AddPopulation(StaticString affinity, int count, bool silent)
    {
        Population population;
        if (!PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
            Game.AssertNotNull(database);
            PopulationDefinition populationDefinition = null;
            if (database.TryGetValue(affinity, out populationDefinition))
            {
                population = new PopulationPlanet(null, populationDefinition, false);
                PopulationsByAffinity.Add(affinity, population);
            }
            else
            {
                Game.LogWarning("Could not retrieve PopulationDefinition '{0}' in database", new object[]
                {
                    affinity
                });
                return null;
            }
        }

        PopulationPlanet populationPlanet = population as PopulationPlanet;
        populationPlanet.AddPopulation(count);
        if (!silent && OnPopulationChanged != null)
        {
            OnPopulationChanged();
        }

        return populationPlanet;
    }

    /// <summary>
    /// Removing at least as many as present drops and disposes the whole entry; an unknown affinity
    /// is ignored, and this method raises no change event.
    /// </summary>
    public void RemovePopulation(StaticString affinity, int count)
    {
        Population population;
        if (!PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            return;
        }

        if (population.Count <= count)
        {
            PopulationsByAffinity.Remove(affinity);
            population.Dispose();
            return;
        }

        PopulationPlanet populationPlanet = population as PopulationPlanet;
        populationPlanet.RemovePopulation(count);
    }

    /// <summary>
    /// Reading CurrentDestination first resolves any pending GUID, so the comparison and
    /// unsubscribe apply to the loaded destination. OnDestinationChanged fires even when the
    /// destination is unchanged.
    /// </summary>
    public void SetDestination(ColonizedStarSystem starSystem)
    {
        if (starSystem != CurrentDestination)
        {
            if (CurrentDestination != null)
            {
                CurrentDestination.OnStarSystemStateChanged -= CurrentDestination_OnStarSystemStateChanged;
            }

            CurrentDestination = starSystem;
            if (CurrentDestination != null)
            {
                CurrentDestination.OnStarSystemStateChanged += CurrentDestination_OnStarSystemStateChanged;
            }
        }

        if (OnDestinationChanged != null)
        {
            OnDestinationChanged();
        }
    }

    /// <summary>
    /// Each affinity is sent at its full count; this method does not remove population here, and
    /// OnAutomatedShipSent only raises the change event.
    /// </summary>
    public void ServerSendPopulation(PlayerController serverPlayerController)
    {
        if (!CanCreateAutomatedShip() || PopulationCount <= 0)
        {
            return;
        }

        var transitingPopulations = new List<TransitingPopulation>();
        foreach (var affinityEntry in PopulationsByAffinity)
        {
            transitingPopulations.Add(new TransitingPopulation(affinityEntry.Key, affinityEntry.Value.Count, false));
        }

        var order = new OrderSendAutomatedShip(StarSystem.Empire.Index, StarSystem.GUID, CurrentDestination.GUID, transitingPopulations.ToArray(), OrderSendAutomatedShip.AutomatedShipCostType.SpaceportPopulation);
        serverPlayerController.PostOrder(order);
    }

    public void OnAutomatedShipSent()
    {
        if (OnPopulationChanged != null)
        {
            OnPopulationChanged();
        }
    }

    /// <summary>
    /// StarSystem is cleared first. A set destination is then cleared through SetDestination, which
    /// also unsubscribes and raises OnDestinationChanged.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        StarSystem = null;
        if (currentDestination != null)
        {
            SetDestination(null);
        }

        if (PopulationsByAffinity != null)
        {
            foreach (KeyValuePair<StaticString, Population> affinityEntry in PopulationsByAffinity)
            {
                affinityEntry.Value.Dispose();
            }

            PopulationsByAffinity.Clear();
            PopulationsByAffinity = null;
        }

        if (departmentOfTheInterior != null)
        {
            departmentOfTheInterior.ColonizedStarSystemCollectionChange -= DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            departmentOfTheInterior = null;
        }

        base.Dispose(disposing);
    }

    private bool CanCreateAutomatedShip()
    {
        StaticString staticString;
        return CanCreateAutomatedShip(out staticString);
    }

    private IEnumerable<Population> GetPopulations()
    {
        foreach (KeyValuePair<StaticString, Population> affinityEntry in PopulationsByAffinity)
        {
            yield return affinityEntry.Value;
        }

        yield break;
    }

    /// <summary>
    /// Any change to the empire's system collection triggers the check, whatever the action.
    /// </summary>
    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (CurrentDestination != null && CurrentDestination.Destroyed)
        {
            SetDestination(null);
        }
    }

    private void CurrentDestination_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        if (CurrentDestination.State == StarSystemState.Lost)
        {
            SetDestination(null);
        }
    }

    /// <summary>
    /// Only used until CurrentDestination is first read; after that it is zero.
    /// </summary>
    private GameEntityGUID destinationGUID;

    private ColonizedStarSystem currentDestination;

    private DepartmentOfTheInterior departmentOfTheInterior;
}
