using System.Collections.Generic;

namespace Cyrotor.Utilities
{
	/// <summary>
	/// Tells a <see cref="TopologicalSortedList{T, TIndex}"/> the key of an item and the keys of the
	/// items that must come before it.
	/// </summary>
	public abstract class TopologicalMapper<T, TIndex>
	{
		public abstract IEnumerable<TIndex> GetDependencies(T t);

		public abstract TIndex GetIndex(T t);
	}
}
