/*
 * Base for graph algorithms, which keep the graph and compute results in Execute.
 */
namespace Graphs
{
	public abstract class
		Algorithm
	{
		public readonly IGraph Graph;

		public abstract void
			Execute();

		public
			Algorithm(IGraph graph)
		{
			Graph = graph;
		}
	}
}
