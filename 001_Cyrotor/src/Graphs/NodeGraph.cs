/*
 * Builds IndexGraph adjacency lists from node objects by turning each node's Adjacents into
 * positions in Nodes. Neighbors that are not in Nodes are dropped. Node indices match list
 * positions, and lookups use equality, so if a node appears twice, its first position is used.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Graphs
{
    public class NodeGraph<NodeType> : IndexGraph where NodeType : INode<NodeType>
    {
        public NodeGraph() : base()
        {
            this.Nodes = new List<NodeType>();
        }

        public NodeGraph(IEnumerable<NodeType> nodes) : base()
        {
            this.Nodes = new List<NodeType>(nodes);

            for (int i = 0; i < this.Nodes.Count; i++)
            {
                NodeType node = this.Nodes[i];

                // Example: if Nodes is [A, B, C] and A's neighbors are C and some node X not in
                // the list, A's list becomes [2].
                this.Connexions.Add(new List<int>((from adj in node.Adjacents where this.Nodes.Contains(adj) select
                                         this.Nodes.IndexOf(adj))));
            }
        }

        public List<NodeType> Nodes { get; set; }

        public virtual int DataIndex(NodeType node)
        {
            return this.Nodes.IndexOf(node);
        }

        public virtual NodeType Node(int dataIndex)
        {
            if (dataIndex >= 0 && dataIndex < this.Nodes.Count)
            {
                return this.Nodes[dataIndex];
            }

            // Out-of-range indices return the default value, which is null for reference node
            // types.
            return default(NodeType);
        }
    }
}
