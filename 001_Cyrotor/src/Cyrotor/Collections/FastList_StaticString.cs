/*
 * Keeps StaticString items sorted by ascending Handle so lookups can binary-search on the integer
 * handle. BinaryInsert and BinaryRemove find their slot through BinarySearch, so the order holds
 * only while every insertion goes through BinaryInsert. IndexOf scans linearly and does not depend
 * on order.
 */
using System;

namespace Cyrotor.Collections
{
    public class FastList_StaticString : FastList<StaticString>
    {
        public FastList_StaticString()
            : base(-1)
        {
        }

        /// <summary>
        /// Binary search on Handle over a list sorted ascending. For handles [2, 5, 9] and a target
        /// of 6, the loop ends with left = 2 and returns ~2 = -3.
        /// </summary>
        public int BinarySearch(StaticString otherName)
        {
            int left = 0;
            int right = this.Count-1;
            int index = 0;
            int otherHandle = otherName.Handle; 
            while (left <= right)
            {
                index = (left + right) >> 1;
                int handle = Data[index].Handle;
                if (handle < otherHandle) left = index + 1; 
                else if (handle > otherHandle) right = index - 1; 
                else return index; 
            }
            // When the handle is not found, this is the complement of the insertion point; it is
            // always negative, and ~ turns it back into the index.
            return ~left; 
        }

        public int BinarySearch(int otherHandle)
        {
            int left = 0;
            int right = this.Count - 1;
            int index = 0;
            while (left <= right)
            {
                index = (left + right) >> 1;
                int handle = Data[index].Handle;
                if (handle < otherHandle) left = index + 1;
                else if (handle > otherHandle) right = index - 1;
                else return index;
            }
            return ~left;
        }

        public void BinaryInsert(StaticString element)
        {
            int index = this.BinarySearch(element);
            // If an equal handle is already present, the list is left unchanged, so handles stay
            // unique.
            if(index < 0)
            {
                index = ~index;
                this.Insert(index, element);
            }
        }

        public void BinaryRemove(StaticString element)
        {
            int index = this.BinarySearch(element);
            if (index >= 0)
            {
                this.RemoveAt(index);
            }
        }

        public int IndexOf(StaticString element)
        {
            int elementHandle = element.Handle;
            for (int i = 0; i < Count; ++i)
            {
                if (Data[i].Handle == elementHandle)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
