using System;
using System.Collections.Generic;

namespace Cyrotor.Collections
{
	/// <summary>
	/// A min-heap: Peek and Remove give the smallest item (by its IComparable order) first.
	/// </summary>
	public class BinaryHeap<T> where T : IComparable<T>
	{
		private readonly List<T> items = new List<T>();

		public int Count
		{
			get { return this.items.Count; }
		}

		/// <summary>
		/// Grows as a list does; a capacity set below Count is raised to Count.
		/// </summary>
		public int Capacity
		{
			get { return this.items.Capacity; }
			set { this.items.Capacity = System.Math.Max(value, this.items.Count); }
		}

		public void Add(T item)
		{
			this.items.Add(item);
			this.SiftUp(this.items.Count - 1);
		}

		/// <summary>
		/// Adds the item unless it is already in the heap; then it is moved to its place again,
		/// for its order may have changed since it was added.
		/// </summary>
		public void AddOnce(T item)
		{
			int index = this.items.IndexOf(item);
			if (index < 0)
			{
				this.Add(item);
				return;
			}

			this.SiftDown(this.SiftUp(index));
		}

		public void Clear()
		{
			this.items.Clear();
		}

		public bool Contains(T item)
		{
			return this.items.IndexOf(item) >= 0;
		}

		public T Peek()
		{
			if (this.items.Count == 0)
			{
				throw new InvalidOperationException("The heap is empty.");
			}

			return this.items[0];
		}

		public T Remove()
		{
			T item = this.Peek();
			int last = this.items.Count - 1;
			this.items[0] = this.items[last];
			this.items.RemoveAt(last);
			if (this.items.Count > 0)
			{
				this.SiftDown(0);
			}

			return item;
		}

		/// <summary>
		/// Sorts the items in place; a sorted array is still a valid heap.
		/// </summary>
		public void Sort()
		{
			this.items.Sort((left, right) => left.CompareTo(right));
		}

		private int SiftUp(int index)
		{
			while (index > 0)
			{
				int parent = (index - 1) / 2;
				if (this.items[index].CompareTo(this.items[parent]) >= 0)
				{
					break;
				}

				this.Swap(index, parent);
				index = parent;
			}

			return index;
		}

		private void SiftDown(int index)
		{
			while (true)
			{
				int smallest = index;
				int left = 2 * index + 1;
				int right = left + 1;
				if (left < this.items.Count && this.items[left].CompareTo(this.items[smallest]) < 0)
				{
					smallest = left;
				}

				if (right < this.items.Count && this.items[right].CompareTo(this.items[smallest]) < 0)
				{
					smallest = right;
				}

				if (smallest == index)
				{
					return;
				}

				this.Swap(index, smallest);
				index = smallest;
			}
		}

		private void Swap(int first, int second)
		{
			T item = this.items[first];
			this.items[first] = this.items[second];
			this.items[second] = item;
		}
	}
}
