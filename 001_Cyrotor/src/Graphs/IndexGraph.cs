/*
 * Adjacency-list graph in which node i's neighbor indices are Connexions[i]. Each entry is
 * one-directional, so a two-way link needs an entry in both lists. Adjacents returns the stored
 * list itself, so changes made through it change the graph. Clone copies each list with duplicate
 * entries removed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Graphs
{
    public class IndexGraph : IGraph
    {
        public IndexGraph()
        {   
            this.Connexions = new List<List<int>>();
        }

        public IndexGraph Clone()
        {
            IndexGraph clone = new IndexGraph();

            this.Connexions.ForEach(lc => clone.Connexions.Add(new List<int>(lc.Distinct())));
            return clone;
        }

        public List<List<int>> Connexions { get; set; }

        public virtual IList<int> Adjacents(int index)
        {
            if (index >= 0 && index < this.Connexions.Count)
            {
                return this.Connexions[index];
            }

            // Out-of-range indices yield null rather than throwing.
            return null;
        }

        public virtual int NodeCount
        {
            get
            {
                return this.Connexions.Count;
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, and only from this node's list, so the
        /// reverse entry stays. An out-of-range nodeIndex is ignored.
        /// </summary>
        public virtual void RemoveConnexion(int nodeIndex, int otherNodeIndex)
        {
            if (nodeIndex >= 0 && nodeIndex < NodeCount)
            {
                this.Connexions[nodeIndex].Remove(otherNodeIndex);
            }
        }
    }
}
