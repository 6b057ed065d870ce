/*
 * Keeps SimulationObject entries sorted by ascending InternalName handle so that lookups run by
 * binary search rather than by a scan. BinarySearch yields either the match index or the
 * complement of the insertion point, and BinaryAdd and BinaryRemove use it to keep that order. The
 * two BinaryFind overloads run the same search but return the element itself or null. Elements
 * added through the base list methods instead of BinaryAdd are not placed by handle, and the
 * searches here depend on the order.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    using System;
    using Cyrotor.Collections;
    using Cyrotor.Unity.Framework;

    /// <summary>Defines a <see cref="FastList{T}"/> of <see cref="SimulationObject"/>.</summary>
    public class FastList_SimulationObject : FastList<SimulationObject>
    {
        /// <summary>Initializes a new instance of the <see cref="FastList_SimulationObject"/> class.</summary>
        public FastList_SimulationObject()
            : base(-1)
        {
        }

        /// <summary>
        /// Returns the index of an element with the same handle, or the complement of the insertion
        /// point when absent; with handles [2, 5, 9], searching 7 moves left to 2 and then right to
        /// 1, giving ~2 = -3.
        /// </summary>
        public int BinarySearch(StaticString otherName)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;
            var otherHandle = otherName.Handle;
            while (left <= right)
            {
                middle = (left + right) >> 1;
                var currentStaticStringHandle = this.Data[middle].InternalName.Handle;
                if (currentStaticStringHandle < otherHandle)
                {
                    left = middle + 1;
                }
                else if (currentStaticStringHandle > otherHandle)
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
        /// Same search as BinarySearch, but gives back the element, or null when no name handle
        /// matches.
        /// </summary>
        public SimulationObject BinaryFind(StaticString otherName)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;
            while (left <= right)
            {
                middle = (left + right) >> 1;
                var currentStaticStringHandle = this.Data[middle].InternalName.Handle;
                if (currentStaticStringHandle < otherName.Handle)
                {
                    left = middle + 1;
                }
                else if (currentStaticStringHandle > otherName.Handle)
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
        /// Overload keyed by a raw handle, for callers that already hold one instead of a
        /// StaticString.
        /// </summary>
        public SimulationObject BinaryFind(int otherHandle)
        {
            var left = 0;
            var right = this.Count - 1;
            var middle = 0;
            while (left <= right)
            {
                middle = (left + right) >> 1;
                var currentStaticStringHandle = this.Data[middle].InternalName.Handle;
                if (currentStaticStringHandle < otherHandle)
                {
                    left = middle + 1;
                }
                else if (currentStaticStringHandle > otherHandle)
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

        public void BinaryAdd(SimulationObject element)
        {
            // An object without a name has no handle to sort by, so it is not added and nothing
            // reports it.
            if (element.InternalName == null)
            {
                return;
            }
            var index = this.BinarySearch(element.InternalName);
            if (index < 0)
            {
                // On a match the index is kept, so an object whose handle is already present is
                // inserted just before the existing one and duplicates are allowed.
                index = ~index;
            }

            this.Insert(index, element);
        }

        public bool BinaryRemove(SimulationObject element)
        {
            if (element.InternalName == null)
            {
                return false;
            }
            // When several objects share a handle, the entry removed is the one the search lands
            // on, which need not be element itself.
            var index = this.BinarySearch(element.InternalName);
            if (index < 0)
            {
                return false;
            }

            this.RemoveAt(index);

            return true;
        }

    }
}
