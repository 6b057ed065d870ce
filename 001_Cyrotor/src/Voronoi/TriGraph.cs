using Graphs;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Voronoi
{
    /// <summary>
    /// Voronoi diagram utilities.
    /// Basically a triangular multi-graph with utilities releted to Unity and Voronoi diagram.
    /// </summary>
    public class TriGraph : IndexGraph
    {
        #region Constructors
        public TriGraph(VoronoiGraph voronoi) 
        { 
            Voronoi = voronoi; 
        } 
        #endregion

        #region Properties

        /// <summary>
        /// The Voronoi Graph associated with the voronoi diagram.
        /// </summary>
        public VoronoiGraph Voronoi { get; protected set; }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the node position as a Vector2 object, whether it is a 'Corner', 'Cell' or a dummy node.
        /// Dummy nodes position is (0,0)
        /// </summary>
        /// <param name="node"> The node </param>
        /// <returns> The Node's position </returns>
        public Vector2 Position(int node)
        {
            // Node numbering puts cells first, at 0 to Cells.Count-1, and corners after them,
            // offset by Cells.Count. For example, with 10 cells, corner 3 is node 13.
            if (node >= 0)
            {
                if (node < Voronoi.Cells.Count)
                    return Voronoi.Centers[node];
                else if (node < NodeCount)
                    return Voronoi.Corners[node - Voronoi.Cells.Count].position;
            }
            // Negative indices and indices at or beyond NodeCount fall through to (0,0).
            return Vector2.zero;
        }

        /// <summary> 
        /// Gives all node connected to a given node in an IList. 
        /// Node of negative value are excluded!
        /// </summary>
        /// <param name="node"> The given node </param>
        /// <returns> An IList contatining all the other Node's indices </returns>
        public override IList<int> Adjacents(int node)
        {
            // Out-of-range or negative nodes give an empty list. Corner indices are shifted by
            // Cells.Count into the shared numbering, while cell indices are used unchanged.
            List<int> linked = new List<int>();
            if (node >= 0)
            {
                // Is Voronoi Cell?
                if (node < Voronoi.Cells.Count)
                {
                    // Adjacent Cells
                    linked.AddRange(Voronoi.Cells[node].adjacents);
                    // Its corners mapped to triangular subgraph
                    linked.AddRange(Voronoi.Cells[node].corners.Select(k => k + Voronoi.Cells.Count));
                }
                // Is Corner?
                else if (node < NodeCount)
                {
                    // Cell Adjacents
                    linked.AddRange(Voronoi.Corners[node - Voronoi.Cells.Count].cells);
                    // Contacts mapped to triangular subgraph
                    linked.AddRange(Voronoi.Corners[node - Voronoi.Cells.Count].contacts.Select(k => k + Voronoi.Cells.Count));
                }
            }
            return linked;
        }

        /// <summary>
        /// The number of nodes in the triangular multi-graph
        /// </summary>
        public override int NodeCount => Voronoi.Cells.Count + Voronoi.Corners.Count;

        #endregion
    }
}
