using System;
using Cyrotor.Collections;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>Defines a <see cref="FastList{T}"/> of <see cref="FastList_OperandReference.Operand"/>.</summary>
    public class FastList_OperandReference : FastList<FastList_OperandReference.Operand>
    {
        /// <summary>Initializes a new instance of the <see cref="FastList_OperandReference"/> class.</summary>
        public FastList_OperandReference()
            : base(-1) {
        }

        /// <summary>Inserts in a sorted order the <paramref name="element" /> into <see cref="FastList_OperandReference"/>.</summary>
        /// <param name="element">The element.</param>
        public void BinaryInsert(StaticString element) {
            // Entries are sorted by handle in ascending order and each handle appears once. Adding
            // a handle that is already present only raises its count.
            var handle = element.Handle;
            var index = this.BinarySearch(handle);

            if (index < 0) {
                // The complement turns the negative miss result back into the insertion point,
                // which keeps the list sorted.
                index = ~index;
                this.Insert(index, new Operand(handle, 1));
            }
            else {
                // The whole Operand is replaced with the new count; the handle stays the same.
                this.Data[index] = new Operand(handle, this.Data[index].ReferenceCount + 1);
            }
        }

        /// <summary>Removes in a sorted order the <paramref name="element" /> from <see cref="FastList_OperandReference"/>.</summary>
        /// <param name="element">The element.</param>
        public void BinaryRemove(StaticString element) {
            var handle = element.Handle;
            var index = this.BinarySearch(handle);

            // An unknown handle is ignored. An entry is removed only when its last reference goes;
            // for example, a count of 3 becomes 2 and the entry stays.
            if (index >= 0) {
                if (this.Data[index].ReferenceCount == 1) {
                    this.RemoveAt(index);
                }
                else {
                    this.Data[index] = new Operand(handle, this.Data[index].ReferenceCount - 1);
                }
            }
        }

        /// <summary>Determines whether the specified element exist.</summary>
        /// <param name="element">The element.</param>
        /// <returns>true if the specified element exist; otherwise false.</returns>
        public bool BinaryExist(StaticString element) {
            // This uses the same search as BinarySearch but returns a bool instead of an index.
            var handle = element.Handle;

            var left = 0;
            var right = this.Count - 1;
            var middle = 0;

            while (left <= right) {
                middle = (left + right) >> 1;
                var currentStaticStringHandle = this.Data[middle].StaticStringHandle;
                if (currentStaticStringHandle < handle) {
                    left = middle + 1;
                }
                else if (currentStaticStringHandle > handle) {
                    right = middle - 1;
                }
                else {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Searches an operand whose <see cref="Operand.StaticStringHandle">static string handle</see> is equal to <paramref name="otherHandle"/>.</summary>
        /// <param name="otherHandle">A value indicating the static string handle to find.</param>
        /// <returns>Returns the index corresponding to the specified static string handle; otherwise a negative index.</returns>
        private int BinarySearch(int otherHandle) {
            int low = 0;
            int high = this.Count - 1;
            int middle = 0;

            while (low <= high) {
                middle = (low + high) >> 1;
                int currentStaticStringHandle = this.Data[middle].StaticStringHandle;
                if (currentStaticStringHandle < otherHandle) {
                    low = middle + 1;
                }
                else if (currentStaticStringHandle > otherHandle) {
                    high = middle - 1;
                }
                else {
                    return middle;
                }
            }

            // A miss returns the complement of the insertion point, which is always negative. For
            // example, searching handles 2, 5, 9 for 7 ends with low at 2 and returns ~2, which is
            // -3.
            return ~low;
        }

        /// <summary>
        /// StaticStringHandle is the sort key. ReferenceCount is at least 1 for every stored entry.
        /// </summary>
        public struct Operand {
            public int StaticStringHandle;
            public int ReferenceCount;

            public Operand(int handle, int reference) {
                this.StaticStringHandle = handle;
                this.ReferenceCount = reference;
            }
        }
    }
}
