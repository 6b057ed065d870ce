/*
 * In-game tests for Cyrotor.Collections.BinaryHeap<T>, which is spelled with its full name because
 * this test class is also called BinaryHeap. They check Count and Capacity growth and Peek and
 * Remove order. They also check that calling AddOnce on an element already in the heap, after its
 * Score changed, moves it to its new place without adding a duplicate. The last three tests assert
 * nothing; they only run AddOnce and Contains in loops.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Test;

namespace Cyrotor.Collections.Tests
{
    /// <summary>
    /// In-game tests for Cyrotor.Collections.BinaryHeap. They expect Peek and Remove to yield the
    /// smallest value first.
    /// </summary>
    class BinaryHeap
    {
        /// <summary>
        /// Orders by Score alone; Score is a public mutable field, so a test can change an
        /// element's priority while the element is still in the heap.
        /// </summary>
        class Element:IComparable<Element>
        {
            public Element(float score)
            {
                Score = score;
            }
            public float Score;
            public int CompareTo(Element other)
            {
                return Score.CompareTo(other.Score);
            }
        }
        [UnitTestMethod(@"Framework/Binary Heap")]
        static void UnitTest_BinaryHeap_Capacity()
        {
            Cyrotor.Collections.BinaryHeap<float> heap = new Cyrotor.Collections.BinaryHeap<float>();
            heap.Add(5);
            heap.Add(8);
            heap.Add(3);
            heap.Add(7);
            heap.Add(1);
            heap.Add(9);
            Assert.AreEqual(6, heap.Count);
            // Six adds are expected to leave Capacity at 8, and setting Capacity to 4, below
            // Count, is expected to stop at Count, which is 6.
            Assert.AreEqual(8, heap.Capacity);
            heap.Capacity = 4;
            Assert.AreEqual(6, heap.Count);
            Assert.AreEqual(6, heap.Capacity);
        }
        [UnitTestMethod(@"Framework/Binary Heap")]
        static void UnitTest_BinaryHeap()
        {
            Cyrotor.Collections.BinaryHeap<float> heap = new Cyrotor.Collections.BinaryHeap<float>();
            heap.Add(5);
            heap.Add(8);
            heap.Add(3);
            heap.Add(7);
            heap.Add(1);
            heap.Add(9);
            Assert.AreEqual(1f, heap.Peek());
            heap.Remove();
            // After 1 is removed, the next smallest value, 3, must reach the top.
            Assert.AreEqual(3f, heap.Peek());
        }

        [UnitTestMethod(@"Framework/Binary Heap")]
        static void UnitTest_BinaryHeap_AddOnce_Up()
        {
            Cyrotor.Collections.BinaryHeap<Element> heap = new Cyrotor.Collections.BinaryHeap<Element>();
            Element[] newElements = new Element[] {
                new Element(1), new Element(5), new Element(3), new Element(7), new Element(9), new Element(8)
            };
            for (int i = 0; i < newElements.Length; ++i)
            {
                heap.Add(newElements[i]);
            }
            Assert.AreEqual(1f, heap.Peek().Score);
            // Dropping the score of the element holding 7 to 0 requires AddOnce to move it up to
            // the root; the six removals that follow show it was not added twice.
            newElements[3].Score = 0;
            heap.AddOnce(newElements[3]);
            Assert.AreEqual(0f, heap.Remove().Score);
            Assert.AreEqual(1f, heap.Remove().Score);
            Assert.AreEqual(3f, heap.Remove().Score);
            Assert.AreEqual(5f, heap.Remove().Score);
            Assert.AreEqual(8f, heap.Remove().Score);
            Assert.AreEqual(9f, heap.Remove().Score);
        }
        [UnitTestMethod(@"Framework/Binary Heap")]
        static void UnitTest_BinaryHeap_AddOnce_Down()
        {
            Cyrotor.Collections.BinaryHeap<Element> heap = new Cyrotor.Collections.BinaryHeap<Element>();
            Element[] newElements = new Element[] {
                new Element(1), new Element(5), new Element(3), new Element(7), new Element(9), new Element(8)
            };
            for (int i = 0; i < newElements.Length; ++i)
            {
                heap.Add(newElements[i]);
            }
            Assert.AreEqual(1f, heap.Peek().Score);
            // Raising the root's score from 1 to 6 requires AddOnce to move it down, between 5 and
            // 7.
            newElements[0].Score = 6;
            heap.AddOnce(newElements[0]);
            Assert.AreEqual(3f, heap.Remove().Score);
            Assert.AreEqual(5f, heap.Remove().Score);
            Assert.AreEqual(6f, heap.Remove().Score);
            Assert.AreEqual(7f, heap.Remove().Score);
            Assert.AreEqual(8f, heap.Remove().Score);
            Assert.AreEqual(9f, heap.Remove().Score);
        }
        [UnitTestMethod(@"Framework/Binary Heap")]
        static void UnitTest_BinaryHeap_AddOnce_Performances()
        {
            Cyrotor.Collections.BinaryHeap<float> heap = new Cyrotor.Collections.BinaryHeap<float>();
            // Re-adds the values 0 to 99 a hundred times, so almost every AddOnce call finds its
            // value already present.
            for(int i = 0; i < 100; ++i)
            {
                for(int c = 0; c < 100; ++c)
                {
                    heap.AddOnce(c);
                }
            }
        }
        [UnitTestMethod(@"Framework/Binary Heap")]
        static void UnitTest_BinaryHeap_Contains_Performances()
        {
            Cyrotor.Collections.BinaryHeap<float> heap = new Cyrotor.Collections.BinaryHeap<float>();
            for (int c = 0; c < 100; ++c)
            {
                heap.AddOnce(c);
            }
            for (int i = 0; i < 100; ++i)
            {
                // 100 is never stored, so each Contains call searches for a missing value.
                heap.Contains(100);
            }
        }
        [UnitTestMethod(@"Framework/Binary Heap")]
        static void UnitTest_BinaryHeap_ContainsAfterSort_Performances()
        {
            Cyrotor.Collections.BinaryHeap<float> heap = new Cyrotor.Collections.BinaryHeap<float>();
            for (int c = 0; c < 100; ++c)
            {
                heap.AddOnce(c);
            }
            // Runs the same lookups as the previous test but after Sort, so the two can be
            // compared.
            heap.Sort();
            for (int i = 0; i < 100; ++i)
            {
                heap.Contains(100);
            }
        }
    }
}
