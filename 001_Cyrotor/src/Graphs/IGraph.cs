namespace Graphs
{
	using System.Collections.Generic;

	/// <summary>
	/// A graph seen through node indices from 0 to NodeCount - 1, each with its adjacent indices.
	/// </summary>
	public interface IGraph
	{
		int NodeCount { get; }

		IList<int> Adjacents(int index);
	}
}
