/*
 * Wraps a set of nodes as an index-based graph. The constructor copies the nodes and turns each
 * node's Adjacents into a list of positions in that copy, so algorithms work only with integer
 * indexes and map back through Node and DataIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Graphs
{
    public class AdHocGraph<NodeType> : IGraph where NodeType : INode<NodeType>
    {
        public
                AdHocGraph(IEnumerable<NodeType> nodes)
        {
            Connexions = new List<List<int>>();
            Nodes = new List<NodeType>(nodes);

            for (int I = 0 ; I < Nodes.Count ; I++)
            {
                NodeType n = Nodes[I];
                // Neighbours absent from the node list are dropped. IndexOf returns the first
                // match, so duplicate nodes all map to the earliest position.
                Connexions.Add(new List<int>(n.Adjacents.Where(a => Nodes.Contains(a)).
                                                 Select(a => Nodes.IndexOf(a))));
            }
        }

        protected List<NodeType> Nodes { get; set; }
        protected List<List<int>> Connexions { get; set; }

        #region Implementing IGraph

        public int
            DataIndex(NodeType node)
        {
            return Nodes.IndexOf(node);
        }

        public NodeType
            Node(int dataIndex)
        {
            if (dataIndex >= 0 && dataIndex < Nodes.Count) return Nodes[dataIndex];
            else                                           return default(NodeType);
        }

        public IList<int>
            Adjacents(int index)
        {
            // The stored adjacency list itself is handed out, so changes a caller makes to it
            // alter the graph.
            if (index >= 0 && index < Connexions.Count) return Connexions[index];
            else                                        return null;
        }

        public int NodeCount { get { return Nodes.Count; } }

        #endregion
    }
}
