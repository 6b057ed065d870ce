/*
 * Keeps SimulationModifierProvider entries in ascending order so that the position for a new entry
 * can be found by binary search instead of a scan. FindIndexFor compares providers by descriptor
 * priority, then by operation as an integer, then by modifier id, and finally by the ordinal
 * context name. Insert places the provider at the index that search yields and returns that index
 * to the caller.
 */
using System;
using Cyrotor.Collections;

namespace Cyrotor.Unity.Simulation.Advanced
{
    public class FastList_Provider : FastList<SimulationModifierProvider>
    {
        /// <summary>Initializes a new instance of the <see cref="FastList_Provider"/> class.</summary>
        public FastList_Provider()
            : base(-1) {
        }

        /// <summary>Inserts <paramref name="other"/> in the list at the correct location.</summary>
        /// <param name="other">Another <see cref="SimulationModifierProvider"/>.</param>
        /// <returns>The insertion index.</returns>
        public int Insert(SimulationModifierProvider other)
        {
            // A non-negative result means an equal provider is already present; the new one goes
            // at that index and the existing one moves one place right.
            int index = this.FindIndexFor(other);
            if (index < 0)
            {
                // Turns the bitwise complement back into the insertion point, e.g. a miss before
                // index 3 comes back as ~3 = -4 and is turned back into 3.
                index = ~index;
            }

            this.Insert(index, other);

            return index;
        }
        private int FindIndexFor(SimulationModifierProvider other)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;

            while (left <= right)
            {
                middle = (left + right) >> 1;
                var middleItem = this.Data[middle];
                // Middle is compared against other, so a negative result means middle sorts
                // earlier and the search continues in the right half.
                var comparison = middleItem.InternalModifierDescriptor.Priority.CompareTo(other.InternalModifierDescriptor.Priority);
                if (comparison == 0)
                {
                    comparison = ((int)middleItem.InternalModifierDescriptor.Operation).CompareTo((int)other.InternalModifierDescriptor.Operation);
                    if (comparison == 0)
                    {
                        comparison = middleItem.InternalModifierDescriptor.ModifierId.CompareTo(other.InternalModifierDescriptor.ModifierId);
                        if (comparison == 0)
                        {
                            // Last tie-breaker; an ordinal comparison keeps the order independent
                            // of the current culture.
                            comparison = string.Compare(middleItem.InternalDescriptorHolder.InternalContext.InternalNameAsString, other.InternalDescriptorHolder.InternalContext.InternalNameAsString, StringComparison.Ordinal);
                        }
                    }
                }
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

            // ~left is negative even when left is 0, so callers can tell a miss from a hit at
            // index 0.
            return ~left;
        }
    }
}
