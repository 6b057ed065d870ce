namespace Graphs
{
	using System.Collections.Generic;

	/// <summary>
	/// A node that knows its neighbours, from which a graph over a set of nodes is built.
	/// </summary>
	public interface INode<NodeType>
	{
		IEnumerable<NodeType> Adjacents { get; }
	}
}
