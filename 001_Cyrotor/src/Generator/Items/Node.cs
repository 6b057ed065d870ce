using System.Collections.Generic;
using System.Linq;

namespace Generator.Items
{
	/// <summary>
	/// A star system or special node of the generated galaxy, linked to other nodes by their Ids.
	/// </summary>
	public class Node : Item, Graphs.INode<Node>
	{
		private List<Node> neighbours = new List<Node>();

		public Node()
		{
			this.LinkedNodes = new List<int>();
		}

		public Constellation Constellation { get; set; }

		/// <summary>
		/// The shape the node was placed in.
		/// </summary>
		public Shape ParentShape { get; set; }

		/// <summary>
		/// The Ids of the nodes at the other end of this node's links.
		/// </summary>
		public List<int> LinkedNodes { get; private set; }

		public IEnumerable<Node> Adjacents
		{
			get { return this.neighbours; }
		}

		/// <summary>
		/// The nodes found for LinkedNodes at the last UpdateNeighbours.
		/// </summary>
		public List<Node> GetNeighbours()
		{
			return this.neighbours;
		}

		/// <summary>
		/// Looks up the linked Ids in the context; an Id it no longer holds gives null.
		/// </summary>
		public void UpdateNeighbours(Context context)
		{
			this.neighbours = this.LinkedNodes.Select(id => context.GetItem(id) as Node).ToList();
		}
	}
}
