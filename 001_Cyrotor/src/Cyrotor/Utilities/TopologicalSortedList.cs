using System;
using System.Collections.Generic;

namespace Cyrotor.Utilities
{
	/// <summary>
	/// A list that sorts its items so that each comes after the items it depends on, and otherwise
	/// keeps the order in which they were added. A dependency on a key that no item has is ignored;
	/// a cycle cannot be sorted and throws.
	/// </summary>
	public class TopologicalSortedList<T, TIndex> : List<T>
	{
		public void Sort<TMapper>() where TMapper : TopologicalMapper<T, TIndex>, new()
		{
			TMapper mapper = new TMapper();
			Dictionary<TIndex, int> indexes = new Dictionary<TIndex, int>();
			for (int i = 0; i < this.Count; i++)
			{
				indexes[mapper.GetIndex(this[i])] = i;
			}

			// 0: not visited, 1: being visited (on the path), 2: placed.
			int[] states = new int[this.Count];
			List<T> sorted = new List<T>(this.Count);
			for (int i = 0; i < this.Count; i++)
			{
				this.Visit(i, mapper, indexes, states, sorted);
			}

			this.Clear();
			this.AddRange(sorted);
		}

		private void Visit(int i, TopologicalMapper<T, TIndex> mapper, Dictionary<TIndex, int> indexes, int[] states, List<T> sorted)
		{
			if (states[i] == 2)
			{
				return;
			}

			if (states[i] == 1)
			{
				throw new InvalidOperationException(string.Format("Cyclic dependency on '{0}'.", mapper.GetIndex(this[i])));
			}

			states[i] = 1;
			foreach (TIndex dependency in mapper.GetDependencies(this[i]))
			{
				int index;
				if (indexes.TryGetValue(dependency, out index))
				{
					this.Visit(index, mapper, indexes, states, sorted);
				}
			}

			states[i] = 2;
			sorted.Add(this[i]);
		}
	}
}
