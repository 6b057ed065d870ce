/*
 * Framework tests for the size-capped collections. Each test pushes 0 to 3 into a container
 * limited to 3 and expects the oldest value, 0, to be gone, leaving 1, 2, 3 in order.
 */
using System;
using Cyrotor.Test;

namespace Cyrotor.Collections
{
    public class UnitTests
    {
        [UnitTestMethod(@"Framework")]
        public static void UnitTest_FixedSizedQueue()
        {
            FixedSizedQueue<int> queue = new FixedSizedQueue<int>(3);
            queue.Enqueue(0);
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);
            // ToArray copies the queue from oldest to newest, so array[0] is the front of the
            // queue.
            int[] array = queue.ToArray();
            var content = string.Empty;
            for (int i = 0; i < array.Length; ++i)
            {
                if (!string.IsNullOrEmpty(content))
                {
                    content += ", ";
                }
                content += array[i];
            }

            Assert.AreEqual(3, queue.Count);
            Assert.AreEqual(1, array[0]);
            Assert.AreEqual(2, array[1]);
            Assert.AreEqual(3, array[2]);
        }

        [UnitTestMethod(@"Framework")]
        public static void UnitTest_FixedSizedList()
        {
            FixedSizedList<int> queue = new FixedSizedList<int>(3);
            queue.Add(0);
            queue.Add(1);
            queue.Add(2);
            queue.Add(3);
            var content = string.Empty;
            for (int i = 0; i < queue.Count; ++i)
            {
                if (!string.IsNullOrEmpty(content))
                {
                    content += ", ";
                }
                content += queue[i];
            }

            Assert.AreEqual(3, queue.Count);
            // FixedSizedList evicts from index 0, so the remaining items shift down to indices 0
            // to 2.
            Assert.AreEqual(1, queue[0]);
            Assert.AreEqual(2, queue[1]);
            Assert.AreEqual(3, queue[2]);
        }
    }
}
