/*
 * Debug helpers for one empire. One queues a planet colonization order at the home system through
 * the client player controller. The other logs the automatic outpost and colony improvements of
 * each faction trait.
 */
using System;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public static class _DebugColonization
{
    public static void OrderQueueColonizeConstructible(Empire empire)
    {
        var homeColonizedSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
        Game.AssertNotNull(homeColonizedSystem);

        var industryConstructibleElements = Databases.GetDatabase<IndustryConstructibleElement>(false);
        var planetColonizationConstructible = industryConstructibleElements.GetValue("PlanetColonization");
        Game.Assert(planetColonizationConstructible != null, "planetColonizationConstructible");

        // The order targets Planets[1], the second planet of the home system's node, so that node
        // needs at least two planets.
        var orderQueuePlanetColonizationConstruction = new OrderQueuePlanetColonizationConstruction(
            empire.Index,
            homeColonizedSystem.GUID,
            planetColonizationConstructible.Name,
            homeColonizedSystem.Node.Planets[1].GUID);
        Game.Assert(empire.PlayerControllers.Client != null, "empire.PlayerControllers.Client");
        empire.PlayerControllers.Client.PostOrder(orderQueuePlanetColonizationConstruction);
    }

    public static void LogAutoImprovements(Empire empire)
    {
        // The text starts with the affinity name. Traits whose lists are null or empty add no
        // line, and improvement names are comma-separated.
        var sb = new StringBuilder(empire.Faction.Affinity.Name + "\n");
        foreach (FactionTrait trait in empire.Faction.EnumerableTraits())
        {
            if (trait.OutpostImprovements != null && trait.OutpostImprovements.Length > 0)
            {
                sb.AppendLine("OutpostImprovements: " + string.Join(",", trait.OutpostImprovements.Select(ci => ci.Name.ToString()).ToArray()));
            }
            if (trait.ColonyImprovements != null && trait.ColonyImprovements.Length > 0)
            {
                sb.AppendLine("ColonyImprovements: " + string.Join(",", trait.ColonyImprovements.Select(ci => ci.Name.ToString()).ToArray()));
            }
        }
        Game.Log("[Colonization] (LogAutoImprovements) " + sb);
    }
}
