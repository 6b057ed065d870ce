/*
 * Debug helpers that give a colonized star system an automatic supervisor and run its construction
 * and full-population passes, logging each result. All three throw on a null system, and the two
 * process methods do nothing when no supervisor is attached.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;

public static class _DebugSystemSupervisor
{
    public static void InstanciateSupervisorIFN(ColonizedStarSystem system, StaticString definitionName)
    {
        if (system == null)
            throw new ArgumentNullException("system");

        // The current supervisor is kept only when it already uses the requested definition.
        // Otherwise it is unbound first, and if the name is not in the database the system is left
        // with no supervisor.
        if (system.Supervisor == null || system.Supervisor.Definition.Name != definitionName)
        {
            if (system.Supervisor != null)
            {
                system.Supervisor.Unbind();
                system.Supervisor = null;
            }

            IDatabase<SystemSupervisorDefinition> db = Databases.GetDatabase<SystemSupervisorDefinition>(false);
            SystemSupervisorDefinition definition = null;
            if (!db.TryGetValue(definitionName, out definition))
                return;

            system.Supervisor = new SystemSupervisor(definition);
            system.Supervisor.Bind(system);
        }
    }

    public static void ProcessConstructions(ColonizedStarSystem system)
    {
        if (system == null)
            throw new ArgumentNullException("system");

        if (system.Supervisor == null)
            return;

        SystemSupervisor.Result result = system.Supervisor.ProcessConstruction();
        Game.Log("[Auto] Constructions => " + result, new object[] { });
    }

    public static void ProcessPopulationFull(ColonizedStarSystem system)
    {
        if (system == null)
            throw new ArgumentNullException("system");

        if (system.Supervisor == null)
            return;

        SystemSupervisor.Result result = system.Supervisor.ProcessPopulationFull();
        Game.Log("[Auto] PopulationFull => " + result, new object[] { });
    }
}
