/*
 * Implements a diplomatic term effect that moves a fixed number of movable population from the
 * choosing empire's colonized systems to the other empire's systems. CheckParameter tests
 * feasibility without side effects. Neither empire may have motherships, both need systems, and
 * enough movable population must sit in source systems that can path to a visible colony of the
 * receiver. ApplyEffect repeats the eligibility filters when the sender has a server controller.
 * It drains sources from the most populous downward, sends each to its nearest reachable colony,
 * and posts one automated-ship order per source until the requested count is met.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Base.Simulation.Game.Orders.DepartmentOfLabour;

/// <summary>
/// PopulationCount comes from an XML attribute of the term definition. It is both the threshold
/// tested in CheckParameter and the total that ApplyEffect tries to send.
/// </summary>
public class ContextualDiplomaticTermDynamicEffect_PopulationMigration : ContextualDiplomaticTermSubDynamicEffect
{
    // Fields
    private StaticString effectDescription = (StaticString)"%ContextualDiplomacyPopulationMigrationDynamicEffectTitle";

    // Properties
    [XmlAttribute]
    public int PopulationCount { get; set; }

    // Methods
    public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
    {
        // A mothership on either side rejects the term, matching the two early returns in
        // ApplyEffect.
        if (empireWithChoice.HasMotherships || otherEmpire.HasMotherships)
        {
            return false;
        }

        // empireWithPopulationToSend holds otherEmpire, whose systems serve as destinations below.
        // empireWithPopulationForMitigation holds empireWithChoice, whose systems and population
        // are the sources.
        Empire empireWithPopulationToSend = otherEmpire;
        Empire empireWithPopulationForMitigation = empireWithChoice;

        DepartmentOfTheInterior importingPopulationDepartment = empireWithPopulationToSend.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(importingPopulationDepartment);
        DepartmentOfTheInterior exportingPopulationDepartment = empireWithPopulationForMitigation.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(exportingPopulationDepartment);

        // Without a system on either side there is no source or no destination, so the term is
        // unavailable.
        if (importingPopulationDepartment.ColonizedStarSystems.Count == 0 || exportingPopulationDepartment.ColonizedStarSystems.Count == 0)
        {
            return false;
        }

        //  Check if the contextual empire has the required number of population to offer
        if (exportingPopulationDepartment.PopulationCount < PopulationCount)
        {
            // This is a quick reject on the empire-wide total before the costlier per-system
            // pathfinding pass.
            return false;
        }

        //  Check potential destinations
        PathfindingData pathfindingData = new PathfindingData(empireWithPopulationForMitigation);
        // The pathfinding data is built for empireWithChoice with the IgnoreCloseBorder flag, as
        // in ApplyEffect, so both methods test reachability the same way.
        PathfindingRequestSettings pathfindingSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder);
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);

        // Sums the movable population of every source system that can reach at least one eligible
        // destination; each source is counted at most once.
        int availableMigrants = 0;

        for (int sourceIndex = 0; sourceIndex < exportingPopulationDepartment.ColonizedStarSystems.Count; sourceIndex++)
        {
            ColonizedStarSystem sourceSystem = exportingPopulationDepartment.ColonizedStarSystems[sourceIndex];

            // The inner loop only looks for one qualifying destination. Which one does not matter
            // here, since ApplyEffect picks the nearest itself.
            for (int destinationIndex = 0; destinationIndex < importingPopulationDepartment.ColonizedStarSystems.Count; destinationIndex++)
            {
                ColonizedStarSystem destinationSystem = importingPopulationDepartment.ColonizedStarSystems[destinationIndex];

                // Destinations must be at least partially visible to the sending empire and in the
                // Colony state, the same filters ApplyEffect applies.
                if (destinationSystem.Node.Visibility[empireWithPopulationForMitigation] < EntityVisibility.Layer.Partial)
                {
                    continue;
                }

                if (destinationSystem.State != StarSystemState.Colony)
                {
                    continue;
                }

                if (!pathfindingService.CanFindValidPath(pathfindingData, sourceSystem.NodePosition, destinationSystem.NodePosition, pathfindingSettings))
                {
                    continue;
                }

                foreach (KeyValuePair<StaticString, Population> keyValuePair in sourceSystem.PopulationsByAffinity)
                {
                    Population population = keyValuePair.Value;

                    // Every population whose definition is not unmovable counts; empty ones add
                    // zero.
                    if (!population.PopulationDefinition.IsUnmovable)
                    {
                        availableMigrants += population.Count;
                    }
                }

                // Stop after the first reachable destination so the source's population is added
                // once, not once per destination. Example: a source with 6 movable pops and three
                // reachable destinations adds 6, not 18.
                break;
            }
        }

        // Example: PopulationCount 10 with reachable sources holding 4 and 5 movable pops gives 9,
        // so the term is rejected even if the empire total is higher.
        if (availableMigrants < PopulationCount)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The effect takes no real parameter. A single null entry marks the term as available, and an
    /// empty list leaves it out.
    /// </summary>
    public override void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters)
    {
        if (CheckParameter(empireWithChoice, otherEmpire, null))
        {
            parameters.Add(null);
        }
    }

    public override void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions)
    {
        // Delegates to GetLocalizedTitle so the description line and the title show the same text.
        effectDescriptions.Add(this.GetLocalizedTitle(empireWithChoice, otherEmpire, parameter, context));
    }

    public override void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter)
    {
        // The mothership rules are checked again at apply time; a failure is logged and nothing is
        // sent.
        if (empireWithChoice.HasMotherships)
        {
            Game.LogError("{0} cannot send population.", empireWithChoice);
            return;
        }

        if (otherEmpire.HasMotherships)
        {
            Game.LogError("{0} cannot receive population.", otherEmpire);
            return;
        }


        Empire empireWithPopulationToSend = empireWithChoice;

        // Orders are posted through the sender's server player controller; without one, the method
        // returns silently.
        if (empireWithPopulationToSend.PlayerControllers.Server == null)
        {
            return;
        }

        DepartmentOfTheInterior sourceDepartment = empireWithPopulationToSend.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(sourceDepartment);

        if (sourceDepartment.ColonizedStarSystems.Count == 0)
        {
            Game.LogError("{0} has no systems.", empireWithPopulationToSend);
            return;
        }

        // Sources are the sender's non-null systems with any population; unmovable pops are
        // filtered out later, per system.
        var sourceSystems = new List<ColonizedStarSystem>();

        for (int systemIndex = 0; systemIndex < sourceDepartment.ColonizedStarSystems.Count; systemIndex++)
        {
            ColonizedStarSystem system = sourceDepartment.ColonizedStarSystems[systemIndex];

            if (system != null && system.PopulationCount > 0)
            {
                sourceSystems.Add(system);
            }
        }

        Game.Assert(sourceSystems.Count > 0, "No valid origins found");

        // The most populous systems are drained first, and each source that gets processed posts
        // one order.
        sourceSystems.Sort(SortSystemsWithHighestPopulationFirst);


        Empire empireWithPopulationForMitigation = otherEmpire;
        DepartmentOfTheInterior destinationDepartment = empireWithPopulationForMitigation.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(destinationDepartment);

        if (destinationDepartment.ColonizedStarSystems.Count == 0)
        {
            Game.LogError("{0} has no systems.", empireWithPopulationForMitigation);
            return;
        }

        // Receiving candidates are non-null, at least partially visible to the sender, and in the
        // Colony state; reachability is tested later, per source.
        var destinationSystems = new List<ColonizedStarSystem>();

        for (int systemIndex = 0; systemIndex < destinationDepartment.ColonizedStarSystems.Count; systemIndex++)
        {
            ColonizedStarSystem system = destinationDepartment.ColonizedStarSystems[systemIndex];
            if (system == null)
            {
                continue;
            }

            if (system.Node.Visibility[empireWithPopulationToSend] < EntityVisibility.Layer.Partial)
            {
                continue;
            }

            if (system.State != StarSystemState.Colony)
            {
                continue;
            }

            destinationSystems.Add(system);
        }

        Game.Assert(destinationSystems.Count > 0, "No valid destinations found");

        //  Check potential destinations
        PathfindingData pathfindingData = new PathfindingData(empireWithPopulationToSend);
        PathfindingRequestSettings pathfindingSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder);
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);

        // Counts down as pops are assigned; once it reaches zero, no further sources are visited.
        int remainingPopulationToSend = this.PopulationCount;
        List<TransitingPopulation> transitingPopulations = new List<TransitingPopulation>();

        for (int sourceIndex = 0; sourceIndex < sourceSystems.Count; sourceIndex++)
        {
            ColonizedStarSystem sourceSystem = sourceSystems[sourceIndex];
            // Each source goes to its own nearest reachable destination, so pops from different
            // sources may land in different systems; sources with no reachable destination are
            // skipped.
            ColonizedStarSystem destinationSystem = GetClosestReachableSystem(sourceSystem, destinationSystems, pathfindingService, pathfindingData, pathfindingSettings);

            if (destinationSystem == null)
            {
                continue;
            }

            // The list is reused for every source and is copied into the order with ToArray before
            // the next Clear.
            transitingPopulations.Clear();
            foreach(KeyValuePair<StaticString, Population> populationEntries in sourceSystem.PopulationsByAffinity)
            {
                if (populationEntries.Value.Count <= 0)
                {
                    continue;
                }

                if (populationEntries.Value.PopulationDefinition.IsUnmovable)
                {
                    continue;
                }

                // The last population taken is capped at what remains. Example: PopulationCount 5
                // with pops of 3 and 4 — the first yields 3 (2 remaining), the second is capped at
                // 2, and remaining becomes 0.
                if (populationEntries.Value.Count >= remainingPopulationToSend)
                {
                    transitingPopulations.Add(new TransitingPopulation(populationEntries.Key, remainingPopulationToSend, false));
                    remainingPopulationToSend = 0;
                    break;
                }
                else
                {
                    transitingPopulations.Add(new TransitingPopulation(populationEntries.Key, populationEntries.Value.Count, false));
                    remainingPopulationToSend -= populationEntries.Value.Count;
                }
            }

            // One automated-ship order per source carries the collected populations from that
            // source to its chosen destination, using the SystemPopulation cost type.
            OrderSendAutomatedShip order = new OrderSendAutomatedShip(
                empireWithPopulationToSend.Index, 
                sourceSystem.GUID, 
                destinationSystem.GUID, 
                transitingPopulations.ToArray(), 
                OrderSendAutomatedShip.AutomatedShipCostType.SystemPopulation
                );
            empireWithPopulationToSend.PlayerControllers.Server.PostOrder(order);

            // If the sources run out first, the loop ends with fewer pops sent than
            // PopulationCount.
            if (remainingPopulationToSend <= 0)
            {
                break;
            }

            continue;
        }
    }

    public override string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context)
    {
        // The localized title serves as a format string, with the highlighted PopulationCount as
        // its single argument.
        return string.Format(AgeLocalizer.Instance.LocalizeString((string)this.effectDescription), Gui.HighlightText((this.PopulationCount).ToString()));
    }
    /// <summary>
    /// Comparison for List.Sort that negates CompareTo to sort in descending order. Example:
    /// populations 8 and 3 compare as 1, which is negated to -1, so the 8-pop system sorts first.
    /// </summary>
    private int SortSystemsWithHighestPopulationFirst(ColonizedStarSystem system1, ColonizedStarSystem system2)
    {
        return -system1.PopulationCount.CompareTo(system2.PopulationCount);
    }

    /// <summary>
    /// Returns the reachable destination with the smallest node distance from origin, or null when
    /// none has a valid path. Ties keep the earlier list entry, because the test is strictly
    /// less-than.
    /// </summary>
    private ColonizedStarSystem GetClosestReachableSystem(
            ColonizedStarSystem origin, 
            List<ColonizedStarSystem> destinations, 
            IPathfindingService pathFindingService, 
            PathfindingData pathfindingData,
            PathfindingRequestSettings pathFindingSettings)
    {
        ColonizedStarSystem result = null;
        float minDistance = float.MaxValue;

        for (int destinationIndex = 0; destinationIndex < destinations.Count; destinationIndex++)
        {
            ColonizedStarSystem destinationSystem = destinations[destinationIndex];
            if(!pathFindingService.CanFindValidPath(pathfindingData, origin.NodePosition, destinationSystem.NodePosition, pathFindingSettings))
            {
                continue;
            }

            float distance = destinationSystem.Node.GetDistance(origin.Node);
            if(distance < minDistance)
            {
                minDistance = distance;
                result = destinationSystem;
            }
        }


        return result;
    }
}
