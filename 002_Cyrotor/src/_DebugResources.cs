/*
 * Logs an empire's stocks of the resources named Strategic1 to Strategic8 and Luxury1 to Luxury16
 * on one line. Each value is rounded to an integer and followed by a comma, with " | " between the
 * two groups.
 */
using System.Diagnostics;
using System.Linq;
using System.Text;

using UnityEngine;

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public static class _DebugResources
{
    public static void LogResources(Empire empire)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 1; i <= 8; ++i)
        {
            float value;
            // Names the treasury cannot resolve are skipped without a placeholder, so a position
            // in the output does not identify a resource.
            if (empire.GetAgency<DepartmentOfTheTreasury>()
                      .TryGetResourceStockValue(empire.SimulationObject, string.Format("Strategic{0}", i), out value, false))
            {
                sb.Append(Mathf.RoundToInt(value) + ",");
            }
        }

        sb.Append(" | ");
        for (int i = 1; i <= 16; ++i)
        {
            float value;
            if (empire.GetAgency<DepartmentOfTheTreasury>()
                      .TryGetResourceStockValue(empire.SimulationObject, string.Format("Luxury{0}", i), out value, false))
            {
                sb.Append(Mathf.RoundToInt(value) + ",");
            }
        }

        Game.Log("[Debug] Resources: {0}.", sb.ToString());
    }
}
