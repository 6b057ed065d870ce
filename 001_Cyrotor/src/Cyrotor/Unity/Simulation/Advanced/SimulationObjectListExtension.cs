using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>Searches the children of a <see cref="SimulationObject"/>, which are kept sorted by name.</summary>
    public static class SimulationObjectListExtension
    {
        /// <summary>
        /// Binary search by name, in ordinal order. A miss returns the complement of the index where
        /// an object of that name is to be inserted to keep the order.
        /// </summary>
        public static int BinarySearch_ByVal(this List<SimulationObject> simulationObjects, string name)
        {
            int left = 0;
            int right = simulationObjects.Count - 1;
            while (left <= right)
            {
                int middle = (left + right) >> 1;
                int comparison = string.CompareOrdinal(simulationObjects[middle].InternalNameAsString, name);
                if (comparison < 0)
                {
                    left = middle + 1;
                }
                else if (comparison > 0)
                {
                    right = middle - 1;
                }
                else
                {
                    return middle;
                }
            }
            return ~left;
        }
    }
}
