using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Generator.Items;

namespace Generator
{
	/// <summary>
	/// Constellation is a group of stars heavily connected between each others
	/// </summary>
	public class Constellation : MonoBehaviour
	{
		#region attributes
		public int Id { get; set; }
		public string Name;														     /// Readable name of the constellation
		public string Bonus;														 /// Represent a future bonus in the gameplay sense
		public List<Constellation> MustConnectWith { get; protected set; }			 /// This constellation must be fully connected to this list
		public bool Temporary;														 /// During field sampling, some constellation will initially be isolated. They must be temporary.
		protected List<Node> nodes = new List<Node>();								 /// Nodes that are acquired by this constellation

		public Shape AssociatedShape;												 /// If this is not null, constellation controller must isolate nodes of this constellation from other constellations
		public IEnumerable<Node> Nodes { get { return nodes; } }
		#endregion

		#region methods

		/// <summary>
		/// Acquire the node, set this as its constellation and remove it from its previous constellation if necessary
		/// </summary>
		/// <param name="node"></param>
		public void Acquire(Node node)
		{
			// The Contains check keeps the list free of duplicates when the same node is acquired
			// twice.
			if (!nodes.Contains(node))
			{
				nodes.Add(node);
			}

			// Detaching from the previous owner first keeps a node listed in at most one
			// constellation.
			if (node.Constellation != this)
			{
				if (node.Constellation != null)
				{
					node.Constellation.Remove(node);
				}

				node.Constellation = this;
			}
			// Impact render hierarchy
			node.transform.SetParent(this.transform, true);
		}

		/// <summary>
		/// Remove the node from this constellation if it belongs to it.
		/// </summary>
		/// <param name="node"></param>
		public void Remove(Node node)
		{
			// Removing a node this constellation does not hold has no effect.
			if (nodes.Contains(node))
			{
				nodes.Remove(node);
			}
		}


		#endregion
		#region mono-behaviour
		/// <summary>
		/// MustConnectWith stays null until Awake has run.
		/// </summary>
		protected virtual void Awake()
		{
			MustConnectWith = new List<Constellation>();
		}

		protected virtual void OnDestroy()
		{

		}

		#endregion
	}
}
