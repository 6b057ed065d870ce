/*
 * Holds SimulationProperty entries sorted by ascending property-name handle. The BinarySearch
 * overloads return the match index or the complement of the insertion point; the extension methods
 * in SimulationObjectExtension decode a miss with ~ and pass that position to Unsafe_AddProperty
 * so the order is kept. The BinaryFind overloads return the property itself or null. The IndexOf
 * overloads scan linearly and so do not rely on the order.
 */
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
namespace Cyrotor.Unity.Simulation.Advanced
{
    public class FastList_SortedProperty : FastList<SimulationProperty>
    {
        public FastList_SortedProperty()
            : base(-1)
        {
        }

        /// <summary>
        /// Hides the base indexer with a read-only one that reads the backing array directly, so
        /// elements cannot be replaced through this type's indexer.
        /// </summary>
        public new SimulationProperty this[int index]
        {
            get { return this.Data[index]; }
        }
        /// <summary>
        /// Keyed by the handle of otherName; on handles [3, 8], searching 8 moves left to 1 and
        /// returns 1, while searching 1 moves right to -1 and returns ~0 = -1.
        /// </summary>
        public int BinarySearch(StaticString otherName)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;
            var otherPropertyNameHandle = otherName.Handle;
            while (left <= right)
            {
                middle = (left + right) >> 1;
                var currentPropertyNameHandle = this.Data[middle].InternalPropertyNameHandle;
                if (currentPropertyNameHandle < otherPropertyNameHandle)
                {
                    left = middle + 1;
                }
                else if (currentPropertyNameHandle > otherPropertyNameHandle)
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

        /// <summary>
        /// Same search keyed by a raw handle; CopyFlat and DuplicateFlat use this form with
        /// InternalPropertyNameHandle and descriptor name handles.
        /// </summary>
        public int BinarySearch(int otherHandle)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;

            while (left <= right)
            {
                middle = (left + right) >> 1;
                var currentPropertyNameHandle = this.Data[middle].InternalPropertyNameHandle;
                if (currentPropertyNameHandle < otherHandle)
                {
                    left = middle + 1;
                }
                else if (currentPropertyNameHandle > otherHandle)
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

        /// <summary>
        /// Returns the property whose name handle matches, or null when none does, so callers must
        /// check for null before use.
        /// </summary>
        public SimulationProperty BinaryFind(StaticString otherName)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;
            while (left <= right)
            {
                middle = (left + right) >> 1;
                var currentPropertyNameHandle = this.Data[middle].InternalPropertyNameHandle;
                if (currentPropertyNameHandle < otherName.Handle)
                {
                    left = middle + 1;
                }
                else if (currentPropertyNameHandle > otherName.Handle)
                {
                    right = middle - 1;
                }
                else
                {
                    return this.Data[middle];
                }
            }

            return null;
        }

        /// <summary>
        /// Raw-handle form of BinaryFind, with the same null result on a miss.
        /// </summary>
        public SimulationProperty BinaryFind(int otherHandle)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;
            while (left <= right)
            {
                middle = (left + right) >> 1;
                var currentPropertyNameHandle = this.Data[middle].InternalPropertyNameHandle;
                if (currentPropertyNameHandle < otherHandle)
                {
                    left = middle + 1;
                }
                else if (currentPropertyNameHandle > otherHandle)
                {
                    right = middle - 1;
                }
                else
                {
                    return this.Data[middle];
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by name handle rather than by reference, so a different instance carrying the
        /// same property name yields the same index; returns -1 on no match, including on an empty
        /// list.
        /// </summary>
        public int IndexOf(SimulationProperty element)
        {
            var otherPropertyNameHandle = element.InternalPropertyNameHandle;
            for (var i = 0; i < this.Count; i++)
            {
                if (this.Data[i].InternalPropertyNameHandle == otherPropertyNameHandle)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same scan starting at startingIndex; a start at or past Count returns -1 without reading
        /// any element.
        /// </summary>
        public int IndexOf(SimulationProperty element, int startingIndex)
        {
            var otherPropertyNameHandle = element.InternalPropertyNameHandle;
            for (var i = startingIndex; i < this.Count; i++)
            {
                if (this.Data[i].InternalPropertyNameHandle == otherPropertyNameHandle)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
